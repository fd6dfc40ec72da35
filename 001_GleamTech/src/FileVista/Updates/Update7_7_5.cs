/*
 * Replaces the IsOldType flag on public links with a UrlVersion number, adds two public link limit
 * settings at 0, and records schema 7.7.5.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update7_7_5
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // The column is added in its own command so it already exists when the next
                    // batch, which writes to it, is sent.
                    command.CommandText = @"
                        ALTER TABLE [PublicLink] ADD [UrlVersion] [int] NULL;
                    ";
                    command.ExecuteNonQuery();

                    // IsOldType 1 maps to UrlVersion 1 and 0 to 2; a row with any other IsOldType,
                    // such as NULL, keeps a NULL UrlVersion once the old column is dropped.
                    command.CommandText = @"
                        UPDATE [PublicLink] SET [UrlVersion] = 1 WHERE [IsOldType] = 1;
                        UPDATE [PublicLink] SET [UrlVersion] = 2 WHERE [IsOldType] = 0;
                        ALTER TABLE [PublicLink] DROP COLUMN [IsOldType];

                        INSERT INTO [Setting] ([Name], [Value]) VALUES('MaximumPublicLinkAge', '0');
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('MaximumPublicLinkHits', '0');

                        UPDATE [Setting] SET [Value] = '7.7.5' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
