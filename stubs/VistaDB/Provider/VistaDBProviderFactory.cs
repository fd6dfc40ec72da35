// Stand-in (stubs/VistaDB) for VistaDB's ADO.NET provider factory. Registered under the invariant
// names System.Data.VistaDB and System.Data.SqlClient: a connection string with an Initial Catalog
// stands for SQL Server, any other names a VistaDB file (see VistaDBConnection).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public sealed class VistaDBProviderFactory : DbProviderFactory
    {
        public static readonly VistaDBProviderFactory Instance = new VistaDBProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new VistaDBConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new VistaDBCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
    }
}
