/*
 * Renames the AdministratorsGroup setting to AdministratorsGroupId, rewrites seven on/off settings
 * from 1 and 0 to True and False, and records schema 7.3.6. The connection settings come from
 * Update7_2_0.LoadConfiguration, Update4_0.OpenConnection opens the connection, and all statements
 * go in one command.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using System.Data.Common;

    public static class Update7_3_6
    {
        public static void Execute()
        {
            var fileVistaConfiguration = Update7_2_0.LoadConfiguration();

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // The CASE maps only '1' to 'True'; '0' and every other value, including one
                    // already reading 'True', become 'False', so these statements expect the
                    // numeric form and give a different result if run again.
                    command.CommandText = @"
                        UPDATE [Setting] SET [Name] = 'AdministratorsGroupId' Where [Name] = 'AdministratorsGroup';

                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'ShowFileExtensions';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'ShowSystemTypeDescriptions';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'ShowHiddenFilesAndFolders';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'ShowSystemFilesAndFolders';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'DownloadOnDoubleClick';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'SendEmailNotifications';
                        UPDATE [Setting] SET [Value] = CASE [Value] WHEN '1' THEN 'True' ELSE 'False' END Where [Name] = 'SmtpUseSsl';

                        UPDATE [Setting] SET [Value] = '7.3.6' Where [Name] = 'DbSchemaVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
