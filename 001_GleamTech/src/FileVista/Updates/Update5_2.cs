/*
 * Renames the DefaultUploadMethod setting to UploadMethods with a fixed, ordered list of methods
 * and stamps the database as 5.2. It then rewrites the application settings file so it carries an
 * empty DatabaseVersion entry and no ApplicationVersion entry.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update5_2
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        UPDATE [Setting] SET [Name] = 'UploadMethods', [Value] = 'Html5,Silverlight,Flash,Html4' WHERE [Name] = 'DefaultUploadMethod';
                        UPDATE [Setting] SET [Value] = '5.2' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }

            // The settings file is changed only after the SQL batch has run, so a batch that
            // throws leaves the file as it was.
            applicationSettings.Add("DatabaseVersion", string.Empty);
            applicationSettings.Remove("ApplicationVersion");

            Update3_0.SaveAppSettings(applicationSettings);
        }
    }
}
