// Stand-in (stubs/VistaDB) for VistaDB's connection, and for a SQL Server connection: it opens a
// SQLite file through Mono.Data.Sqlite.
// - "Data Source=<file>; Open Mode=..." (VistaDB) opens that file, which must exist (CREATE DATABASE
//   makes it); |DataDirectory| is resolved as in ResolvePath. Open Mode is not acted on.
// - "Data Source=<server>; Initial Catalog=X; ..." (SQL Server) opens, or makes, the file X.sqlite in
//   the data directory; the server name and credentials are not used.
// Foreign keys are enforced, as both databases do. Text columns compare case-insensitively unless
// the VistaDB file was created CASE SENSITIVE TRUE (kept as PRAGMA user_version = 1).
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public sealed class VistaDBConnection : DbConnection
    {
        private const string DataDirectoryVariable = "|DataDirectory|";

        private SqliteConnection connection;

        static VistaDBConnection()
        {
            SqliteFunction.RegisterFunction(typeof(TSqlAdd));
        }

        public VistaDBConnection()
        {
        }

        public VistaDBConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => connection?.Database ?? string.Empty;

        public override string DataSource => connection?.DataSource ?? string.Empty;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => connection?.State ?? ConnectionState.Closed;

        internal bool CaseInsensitive { get; private set; }

        internal SqliteConnection Inner
        {
            get
            {
                if (connection == null)
                    throw new InvalidOperationException("The connection is not open.");
                return connection;
            }
        }

        public override void Open()
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object catalog;
            var isSqlServer = settings.TryGetValue("Initial Catalog", out catalog);
            string file;
            if (isSqlServer)
            {
                Directory.CreateDirectory(ResolvePath(DataDirectoryVariable));
                file = Path.Combine(ResolvePath(DataDirectoryVariable), catalog + ".sqlite");
            }
            else
                file = ResolvePath((string)settings["Data Source"]);

            var sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, FailIfMissing = !isSqlServer }.ToString());
            sqlite.Open();
            using (var command = sqlite.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
                command.CommandText = "PRAGMA user_version";
                CaseInsensitive = isSqlServer || Convert.ToInt64(command.ExecuteScalar()) != 1;
            }

            connection = sqlite;
        }

        public override void Close()
        {
            connection?.Dispose();
            connection = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new VistaDBCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// |DataDirectory| stands for the application domain's "DataDirectory" (App_Data in a web
        /// application), else for App_Data under the application's base directory. Back slashes
        /// become the system's separator, since SQLite opens the path natively.
        /// </summary>
        internal static string ResolvePath(string path)
        {
            if (path.StartsWith(DataDirectoryVariable, StringComparison.OrdinalIgnoreCase))
                path = Path.Combine(
                    AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"),
                    path.Substring(DataDirectoryVariable.Length).TrimStart('\\', '/'));
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
