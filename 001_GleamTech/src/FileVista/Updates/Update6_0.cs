/*
 * Adds a ViewLayout setting with the value LargeIcons and stamps the database as 6.0, both in one
 * command.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_0
    {
        public static void Execute()
        {
            // The Provider and ConnectionString entries from the settings file choose the database
            // and connect to it.
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('ViewLayout', 'LargeIcons');

                        UPDATE [Setting] SET [Value] = '6.0' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
