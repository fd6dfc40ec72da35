/*
 * Remaps flag bits in access control entries and in the LogEvents setting. It also renames
 * TemporaryFolder to TemporaryFilesLocation, adds DownloadOnDoubleClick as 0 and stamps 6.6, all
 * in one batch.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_6
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        UPDATE [AccessControlEntry] SET [AllowedPermissions] = ([AllowedPermissions] & ~8192) | 16384 Where ([AllowedPermissions] & 8192) = 8192;
                        UPDATE [AccessControlEntry] SET [DeniedPermissions] = ([DeniedPermissions] & ~8192) | 16384 Where ([DeniedPermissions] & 8192) = 8192;
                        UPDATE [AccessControlEntry] SET [AllowedPermissions] = [AllowedPermissions] | 8192  Where ([AllowedPermissions] & 128) = 128;
                        UPDATE [AccessControlEntry] SET [DeniedPermissions] = [DeniedPermissions] | 8192  Where ([DeniedPermissions] & 128) = 128;

                        UPDATE [AccessControlEntry] SET [AllowedNotifications] = [AllowedNotifications] | 2048  Where ([AllowedNotifications] & 1024) = 1024;
                        UPDATE [AccessControlEntry] SET [DeniedNotifications] = [DeniedNotifications] | 2048  Where ([DeniedNotifications] & 1024) = 1024;

                        UPDATE [Setting] SET [Value] = [Value] | 16384  Where [Name] = 'LogEvents' AND ([Value] & 4096) = 4096;
                        UPDATE [Setting] SET [Name] = 'TemporaryFilesLocation' Where [Name] = 'TemporaryFolder';
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('DownloadOnDoubleClick', '0');

                        UPDATE [Setting] SET [Value] = '6.6' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
