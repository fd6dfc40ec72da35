/*
 * Only advances DbSchemaVersion to 9.0.0 through the connection settings read by
 * Update7_2_0.LoadConfiguration.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update9_0_0
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // Like the other version-only updates, this statement changes nothing if the
                    // DbSchemaVersion row is absent.
                    command.CommandText = @"
                        UPDATE [Setting] SET [Value] = '9.0.0' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
