// Stand-in (stubs/VistaDB) for VistaDB's command. It runs the command text on SQLite after
// SqlTranslator has rewritten the VistaDB / T-SQL constructs that FileVista sends, and it runs
// "CREATE DATABASE '<file>', ..., CASE SENSITIVE TRUE|FALSE" itself: it makes the SQLite file (and
// its folder) without an open connection. PAGE SIZE and LCID are not acted on.
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public sealed class VistaDBCommand : DbCommand
    {
        private static readonly Regex CreateDatabaseRegex = new Regex(@"^\s*CREATE\s+DATABASE\s+'((?:[^']|'')*)'(.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly SqliteCommand command = new SqliteCommand();
        private VistaDBConnection connection;

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get => command.CommandTimeout;
            set => command.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => command.CommandType;
            set => command.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get => command.UpdatedRowSource;
            set => command.UpdatedRowSource = value;
        }

        protected override DbConnection DbConnection
        {
            get => connection;
            set => connection = (VistaDBConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => command.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => command.Transaction;
            set => command.Transaction = (SqliteTransaction)value;
        }

        public override void Cancel()
        {
            command.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return command.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            var createDatabase = CreateDatabaseRegex.Match(CommandText);
            if (!createDatabase.Success)
                return Translated().ExecuteNonQuery();

            var file = VistaDBConnection.ResolvePath(createDatabase.Groups[1].Value.Replace("''", "'"));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (var sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString()))
            using (var pragma = sqlite.CreateCommand())
            {
                sqlite.Open();
                var caseSensitive = Regex.IsMatch(createDatabase.Groups[2].Value, @"\bCASE\s+SENSITIVE\s+TRUE\b", RegexOptions.IgnoreCase);
                pragma.CommandText = "PRAGMA user_version = " + (caseSensitive ? 1 : 0);
                pragma.ExecuteNonQuery();
            }

            return 0;
        }

        /// <summary>
        /// The first column of the first row, with numbers typed as in VistaDBDataReader (COUNT is
        /// an Int32).
        /// </summary>
        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new VistaDBDataReader(Translated().ExecuteReader(behavior));
        }

        /// <summary>
        /// The command with the batch in SQLite. A batch that changes a table's schema runs statement by
        /// statement, each made from the schema that the ones before it leave, and the last is left to
        /// run as asked (";" when it was a change that made itself).
        /// </summary>
        private SqliteCommand Translated()
        {
            command.Connection = connection.Inner;
            bool stepwise;
            var statements = SqlTranslator.Translate(CommandText, connection.CaseInsensitive, out stepwise);
            if (stepwise)
            {
                for (var i = 0; i < statements.Count - 1; i++)
                {
                    command.CommandText = statements[i](connection.Inner);
                    if (command.CommandText.Length > 0)
                        command.ExecuteNonQuery();
                }

                statements.RemoveRange(0, statements.Count - 1);
            }

            command.CommandText = string.Join(";\n", statements.Select(statement => statement(connection.Inner))) + ";";
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                command.Dispose();
            base.Dispose(disposing);
        }
    }
}
