/*
 * Upgrades an existing installation's database and app settings. It inserts two configuration
 * rows, adds a PasswordModifiedTime column to the User table, fills that column with the current
 * time, and then stores a new random ApplicationKey. The Access branch adds the column as NOT NULL
 * directly. The other branch adds it as nullable, fills it, and only then makes it NOT NULL, so
 * the fill must come before that change.
 */
using System;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.Text;

namespace GleamTech.FileVista.Updates
{
    public static class Update3_2
    {
        public static void Execute()
        {
            NameValueCollection appSettings = Update3_0.LoadAppSettings();

            string connectionString = appSettings["ConnectionString"];

            // The flag is kept because it later chooses the SQL dialect, and only Access
            // connection strings are resolved first.
            bool isAccessDbConnectionString = Update3_0.IsAccessDbConnectionString(connectionString);
            if (isAccessDbConnectionString)
                connectionString = Update3_0.ResolveAccessDbConnectionString(connectionString);

            using (var connection = Update3_0.CreateConnection(connectionString))
            {
                var command = connection.CreateCommand();

                command.CommandText = "INSERT INTO [Configuration] ([Key], [Value]) VALUES (?, ?)";
                // OLE DB binds the ? markers by position, so these parameters must be added in the
                // same order as the columns in the VALUES list.
                var paramKey = command.Parameters.Add("@Key", OleDbType.VarWChar, 50);
                var paramValue = command.Parameters.Add("@Value", OleDbType.VarWChar, 255);

                // One command is reused for both inserts, and only the two parameter values change
                // between runs.
                paramKey.Value = "MaximumPasswordAge";
                paramValue.Value = "90";
                command.ExecuteNonQuery();

                paramKey.Value = "MaximumInvalidLoginAttempts";
                paramValue.Value = "5";
                command.ExecuteNonQuery();

                // A fresh command is created so the two insert parameters are not carried into the
                // ALTER statement.
                command = connection.CreateCommand();

                if (isAccessDbConnectionString)
                    command.CommandText = "ALTER TABLE [User] ADD COLUMN [PasswordModifiedTime] datetime NOT NULL";
                else
                    command.CommandText = "ALTER TABLE [User] ADD [PasswordModifiedTime] [smalldatetime] NULL";
                command.ExecuteNonQuery();

                command = connection.CreateCommand();
                command.CommandText = "UPDATE [User] SET [PasswordModifiedTime] = ?";
                // Every existing user gets the same timestamp, which is taken once from the local
                // clock.
                command.Parameters.Add("@PasswordModifiedTime", OleDbType.Date).Value = DateTime.Now;
                command.ExecuteNonQuery();

                if (!isAccessDbConnectionString)
                {
                    command = connection.CreateCommand();
                    command.CommandText = "ALTER TABLE [User] ALTER COLUMN [PasswordModifiedTime] [smalldatetime] NOT NULL";
                    command.ExecuteNonQuery();
                }
            }

            // Create an application key
            string applicationKey = CreateApplicationKey();
            // An existing key is overwritten and a missing one is added, so each run of this
            // update stores a newly generated key.
            if (appSettings["ApplicationKey"] != null)
                appSettings["ApplicationKey"] = applicationKey;
            else
                appSettings.Add("ApplicationKey", applicationKey);

            Update3_0.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Turns 32 random bytes into 64 hex characters, then uppercases them; for example, the
        /// byte 0x0A becomes "0a" and then "0A".
        /// </summary>
        public static string CreateApplicationKey()
        {
            var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            var bytes = new byte[32];
            rng.GetBytes(bytes);
            return ToHexString(bytes).ToUpperInvariant();
        }

        private static string ToHexString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return string.Empty;

            // The capacity is two characters per byte, which is exactly the output length.
            var build = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                build.AppendFormat("{0:x2}", b);
            return build.ToString();
        }
    }
}
