/*
 * Adds a CheckboxSelectionEnabled setting and advances DbSchemaVersion to 7.9.1 in one command
 * against the configured database.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update7_9_1
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // The new setting is stored as the text False, the same True/False form
                    // Update7_3_6 gave the older boolean settings.
                    command.CommandText = @"
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('CheckboxSelectionEnabled', 'False');

                        UPDATE [Setting] SET [Value] = '7.9.1' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
