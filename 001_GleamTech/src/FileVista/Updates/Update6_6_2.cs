/*
 * Adds the DisablePreviewerPrinting and DisablePreviewerTextSelection settings, both 0, and stamps
 * the database as 6.6.2 in one command.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_6_2
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                // Update7_1_5 reads DisablePreviewerPrinting to decide a permission bit and then
                // deletes both rows, so these values matter only until that update runs.
                command.CommandText = @"
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('DisablePreviewerPrinting', '0');
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('DisablePreviewerTextSelection', '0');

                        UPDATE [Setting] SET [Value] = '6.6.2' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
