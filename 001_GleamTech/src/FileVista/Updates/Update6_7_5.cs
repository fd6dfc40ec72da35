/*
 * Applies the nvarchar(500) NOT NULL definition to RootFolder.Location again and stamps the
 * database as 6.7.5. Both steps run in one batch over the connection built from the application
 * settings.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_7_5
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var commandForRead = connection.CreateCommand())
            {
                commandForRead.CommandText = @"
                        ALTER TABLE [RootFolder] ALTER COLUMN [Location] [nvarchar] (500) NOT NULL;

                        UPDATE [Setting] SET [Value] = '6.7.5' Where [Name] = 'DatabaseVersion';
                    ";
                commandForRead.ExecuteNonQuery();
            }
        }
    }
}
