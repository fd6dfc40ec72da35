/*
 * Adds an ApplicationTitle setting with a fixed default value and advances DbSchemaVersion to
 * 8.0.0 in one command against the configured database.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update8_0_0
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // The setting is inserted before the version row is updated, and both
                    // statements run in a single ExecuteNonQuery call.
                    command.CommandText = @"
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('ApplicationTitle', 'FileVista');

                        UPDATE [Setting] SET [Value] = '8.0.0' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
