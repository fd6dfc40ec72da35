/*
 * Moves permission bit 16384 to bit 1073741824 in access control entries. Then, unless previewer
 * printing was disabled, it sets 16384 again on every entry that has 8192. Finally it removes both
 * previewer settings and stamps 7.1.5. The move must run first so that the old 16384 values are
 * out of the way before the bit is reassigned.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update7_1_5
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        UPDATE [AccessControlEntry] SET [AllowedPermissions] = ([AllowedPermissions] & ~16384) | 1073741824 Where ([AllowedPermissions] & 16384) = 16384;
                        UPDATE [AccessControlEntry] SET [DeniedPermissions] = ([DeniedPermissions] & ~16384) | 1073741824 Where ([DeniedPermissions] & 16384) = 16384;
                    ";
                command.ExecuteNonQuery();

                command.CommandText = @"
                        SELECT [Value] FROM [Setting] Where [Name] = 'DisablePreviewerPrinting'
                    ";
                // When the row is missing, ExecuteScalar returns null, which is not "1", so the
                // bit is granted in that case too.
                var disablePreviewerPrinting = (string)command.ExecuteScalar();

                if (disablePreviewerPrinting != "1")
                {
                    // For example, 24576 (16384 + 8192) became 1073750016 in the first step and
                    // now becomes 1073766400.
                    command.CommandText = @"
                            UPDATE [AccessControlEntry] SET [AllowedPermissions] = [AllowedPermissions] | 16384  Where ([AllowedPermissions] & 8192) = 8192;
                            UPDATE [AccessControlEntry] SET [DeniedPermissions] = [DeniedPermissions] | 16384  Where ([DeniedPermissions] & 8192) = 8192;
                        ";
                    command.ExecuteNonQuery();
                }

                // The settings are deleted only after DisablePreviewerPrinting has been read
                // above.
                command.CommandText = @"
                        DELETE FROM [Setting] WHERE [Name] = 'DisablePreviewerPrinting';
                        DELETE FROM [Setting] WHERE [Name] = 'DisablePreviewerTextSelection';

                        UPDATE [Setting] SET [Value] = '7.1.5' Where [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
