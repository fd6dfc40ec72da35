/*
 * Rewrites stored paths and settings for version 6.1 in a single batch. Forward slashes in access
 * control and public link paths become backslashes, and colons in root folder names become
 * hyphens. The size-unit setting is folded into the size setting, and a chunked-transfer threshold
 * setting is added with an empty value.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_1
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        UPDATE [AccessControlList] SET [Path] = REPLACE([Path], '/', '\');
                        UPDATE [PublicLink] SET [Path] = REPLACE([Path], '/', '\');

                        UPDATE [RootFolder] SET [Name] = REPLACE([Name], ':', '-');

                        UPDATE [Setting] 
                            SET [Value] = [Value] + (SELECT [Value] FROM [Setting] WHERE [Name] = 'MaxZipFileSizeUnit')
                        WHERE [Name] = 'MaxZipFileSize';
                        DELETE FROM [Setting] WHERE [Name] = 'MaxZipFileSizeUnit';
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('DownloadWithChunkedTransferThreshold', '');

                        UPDATE [Setting] SET [Value] = '6.1' WHERE [Name] = 'DatabaseVersion';
                    ";
                command.ExecuteNonQuery();
            }
        }
    }
}
