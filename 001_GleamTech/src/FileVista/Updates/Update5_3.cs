/*
 * Moves user and public link passwords from binary hash and salt columns into a single text
 * column. Each table is read into an in-memory map of Id to new value. One parameterized update
 * per row then writes that value into a temporary Password2 column. A final batch drops the old
 * columns and renames Password2 to Password. The steps depend on this order: Password2 must exist
 * before the updates, and the old columns are dropped only after the rows have been copied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using GleamTech.Cryptography;

namespace GleamTech.FileVista.Updates
{
    public static class Update5_3
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var commandForRead = connection.CreateCommand())
            using (var commandForUpdate = connection.CreateCommand())
            {
                // Adding the column in its own batch lets the UPDATE statements, which are
                // compiled separately later, refer to it.
                commandForRead.CommandText = @"
                        ALTER TABLE [User] ADD [Password2] [varchar] (64) NULL;
                        ALTER TABLE [PublicLink] ADD [Password2] [varchar] (64) NULL;
                    ";
                commandForRead.ExecuteNonQuery();

                // Rows are gathered in full before any update runs, so the reader is closed before
                // the same connection executes other commands.
                var passwordsToMigrate = new Dictionary<int, string>();
                commandForRead.CommandText = @"
                        SELECT [Id],
                               [Password],
                               [PasswordSalt]
                        FROM   [User]
                    ";
                using (var reader = commandForRead.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        // Only rows that have both a hash and a salt get a combined value; rows
                        // missing either part are recorded with a null value.
                        if (!reader.IsDBNull(1) && !reader.IsDBNull(2))
                        {
                            var hashedPassword = (byte[])reader.GetValue(1);
                            var passwordSalt = Convert.ToBase64String((byte[])reader.GetValue(2));

                            // The new value is the hash as hex text followed by the salt as
                            // Base64; salt bytes 1, 2, 3, for example, append "AQID".
                            var hashedPasswordHex = CryptoManager.ToHex(hashedPassword, true);

                            passwordsToMigrate.Add(id, hashedPasswordHex + passwordSalt);
                        }
                        else
                            passwordsToMigrate.Add(id, null);
                    }
                }

                commandForUpdate.CommandText = @"
                        UPDATE [User]
                        SET    [Password2] = @NewPassword
                        WHERE  [Id] = @Id
                    ";

                // Both parameters are created once and reused: only their values change per row,
                // and the PublicLink update below uses the same names.
                Update4_0.AddParameter(commandForUpdate, "@NewPassword", null, DbType.String, 64);
                Update4_0.AddParameter(commandForUpdate, "@Id", null, DbType.Int32);

                foreach (var passwordToMigrate in passwordsToMigrate)
                {
                    commandForUpdate.Parameters["@NewPassword"].Value = passwordToMigrate.Value ?? "null";
                    commandForUpdate.Parameters["@Id"].Value = passwordToMigrate.Key;
                    commandForUpdate.ExecuteNonQuery();
                }

                // A fresh map keeps user ids from mixing with public link ids in the second pass.
                passwordsToMigrate = new Dictionary<int, string>();
                commandForRead.CommandText = @"
                        SELECT [Id],
                               [Password],
                               [PasswordSalt]
                        FROM   [PublicLink]
                    ";
                using (var reader = commandForRead.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        if (!reader.IsDBNull(1) && !reader.IsDBNull(2))
                        {
                            var hashedPassword = (byte[])reader.GetValue(1);
                            var passwordSalt = Convert.ToBase64String((byte[])reader.GetValue(2));

                            var hashedPasswordHex = CryptoManager.ToHex(hashedPassword, true);

                            passwordsToMigrate.Add(id, hashedPasswordHex + passwordSalt);
                        }
                        else
                            passwordsToMigrate.Add(id, null);
                    }
                }

                commandForUpdate.CommandText = @"
                        UPDATE [PublicLink]
                        SET    [Password2] = @NewPassword
                        WHERE  [Id] = @Id
                    ";

                foreach (var passwordToMigrate in passwordsToMigrate)
                {
                    // Public links without a stored password get a database NULL in Password2, and
                    // that column stays nullable after the rename.
                    commandForUpdate.Parameters["@NewPassword"].Value = passwordToMigrate.Value ?? (object)System.DBNull.Value;
                    commandForUpdate.Parameters["@Id"].Value = passwordToMigrate.Key;
                    commandForUpdate.ExecuteNonQuery();
                }

                // SignUpCode is dropped and re-added as varchar(32) NULL, so its old values are
                // not kept. Only the User column is tightened to NOT NULL after the rename.
                commandForRead.CommandText = @"
                        ALTER TABLE [User] DROP COLUMN [Password];
                        ALTER TABLE [User] DROP COLUMN [PasswordSalt];
                        ALTER TABLE [User] DROP COLUMN [SignUpCode];
                        ALTER TABLE [User] ADD [SignUpCode] [varchar] (32) NULL;

                        ALTER TABLE [PublicLink] DROP COLUMN [Password];
                        ALTER TABLE [PublicLink] DROP COLUMN [PasswordSalt];

                        EXEC SP_RENAME '[User].Password2', 'Password', 'COLUMN';
                        ALTER TABLE [User] ALTER COLUMN [Password] [varchar] (64) NOT NULL;
                        EXEC SP_RENAME 'PublicLink.Password2', 'Password', 'COLUMN';

                        UPDATE [Setting] SET [Value] = '5.3' Where [Name] = 'DatabaseVersion';
                    ";
                commandForRead.ExecuteNonQuery();
            }
        }
    }
}
