/*
 * Adds an ExcludedExtensionsForPreview setting with an empty value and stamps the database as
 * 6.6.4. Both steps run as one batch over the connection opened from the settings file's provider
 * and connection string.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_6_4
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('ExcludedExtensionsForPreview', '');

                        UPDATE [Setting] SET [Value] = '6.6.4' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
