// Stand-in (stubs/VistaDB) for VistaDB's DDA object: it opens database files (SQLite files here) and
// packs them (SQLite's VACUUM). File names may start with |DataDirectory|.
using System;
using System.Data.Common;
using VistaDB.Provider;

namespace VistaDB.DDA
{
    public sealed class VistaDBDDA : IDisposable
    {
        internal VistaDBDDA()
        {
        }

        public VistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode openMode, string encryptionPhrase)
        {
            return new VistaDBDatabase(Open(fileName));
        }

        public void PackDatabase(string fileName)
        {
            using (var connection = Open(fileName))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
        }

        private static VistaDBConnection Open(string fileName)
        {
            var connection = new VistaDBConnection(new DbConnectionStringBuilder { { "Data Source", fileName } }.ConnectionString);
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
        }
    }
}
