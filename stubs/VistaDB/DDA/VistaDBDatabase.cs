// Stand-in (stubs/VistaDB) for an open VistaDB database of the DDA API.
using System;
using VistaDB.Provider;

namespace VistaDB.DDA
{
    /// <summary>
    /// Shares its connection with every table it opens; Dispose closes it.
    /// </summary>
    public sealed class VistaDBDatabase : IDisposable
    {
        private readonly VistaDBConnection connection;

        internal VistaDBDatabase(VistaDBConnection connection)
        {
            this.connection = connection;
        }

        public VistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly)
        {
            return new VistaDBTable(connection, tableName);
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
