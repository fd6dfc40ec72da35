/*
 * Moves the stored database and app settings to version 4.1. The settings are loaded first because
 * their Provider and ConnectionString values open the connection. The schema changes then run on
 * one reused command, a BaseUrl configuration entry is inserted and ApplicationVersion is set.
 * After the connection is disposed, a RecoveryMode setting of "0" is added and the settings are
 * saved.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update4_1
    {
        public static void Execute()
        {
            var appSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(appSettings["Provider"], appSettings["ConnectionString"]))
            {
                using (var command = connection.CreateCommand())
                {
                    // DirectLink is added as nullable so that existing rows can take a copy of
                    // Download before NOT NULL is applied.
                    command.CommandText = "ALTER TABLE [AccessControl] ADD [DirectLink] [bit] NULL";
                    command.ExecuteNonQuery();

                    command.CommandText = "UPDATE [AccessControl] SET [DirectLink] = [Download]";
                    command.ExecuteNonQuery();
                    
                    command.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [DirectLink] [bit] NOT NULL";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE [Group] ADD [MaximumMembers] [int] NULL";
                    command.ExecuteNonQuery();
                }

                Update4_0.InsertConfiguration(connection, new Dictionary<string, string>
                {
                    {"BaseUrl", ""}
                });

                Update4_0.UpdateConfiguration(connection, new Dictionary<string, string>
                {
                    {"ApplicationVersion", "4.1"}
                });
            }

            appSettings.Add("RecoveryMode", "0");
            Update3_0.SaveAppSettings(appSettings);
        }
    }    
}
