/*
 * Widens AllowedFileTypes and DeniedFileTypes on access control entries to nullable nvarchar(500)
 * and stamps the database as 7.0.8 in a single batch.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update7_0_8
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                // Both columns stay nullable, so entries with no file type list keep NULL.
                command.CommandText = @"
                        ALTER TABLE [AccessControlEntry] ALTER COLUMN [AllowedFileTypes] [nvarchar] (500) NULL;
                        ALTER TABLE [AccessControlEntry] ALTER COLUMN [DeniedFileTypes] [nvarchar] (500) NULL;

                        UPDATE [Setting] SET [Value] = '7.0.8' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
