/*
 * Only advances the DbSchemaVersion setting to 7.9.0, using the connection described by the
 * configuration; no table or other setting changes.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update7_9_0
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // If no row is named DbSchemaVersion, the update matches nothing and raises no
                    // error.
                    command.CommandText = @"
                        UPDATE [Setting] SET [Value] = '7.9.0' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
