/*
 * Replaces the Culture column and the DefaultCulture setting, both of which hold numeric culture
 * ids, with separate display and format culture names. The global setting is migrated first: its
 * id is read, resolved through CultureInfo and written back as a two-letter language code plus a
 * full culture name. Each user's id is then resolved the same way into new DisplayCulture and
 * FormatCulture columns. Culture is dropped only after that. The read command also runs the schema
 * batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_3
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var commandForRead = connection.CreateCommand())
            using (var commandForUpdate = connection.CreateCommand())
            {
                // The rename must come before the SELECT below, which looks up the row by the name
                // DisplayCulture.
                commandForRead.CommandText = @"
                        UPDATE [Setting] SET [Name] = 'DisplayCulture' WHERE [Name] = 'DefaultCulture';
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('FormatCulture', '');

                        ALTER TABLE [User] ADD [DisplayCulture] [nvarchar] (16) NULL;
                        ALTER TABLE [User] ADD [FormatCulture] [nvarchar] (16) NULL;
                    ";
                commandForRead.ExecuteNonQuery();

                commandForRead.CommandText = @"
                        SELECT [Value]
                        FROM   [Setting]
                        WHERE  [Name] = 'DisplayCulture'
                    ";
                int cultureId;
                using (var reader = commandForRead.ExecuteReader())
                {
                    reader.Read();
                    // A value that isn't an integer leaves cultureId at 0.
                    int.TryParse(reader.GetString(0), out cultureId);
                }

                commandForUpdate.CommandText = @"
                        UPDATE [Setting]
                        SET    [Value] = @Value
                        WHERE  [Name] = @Name
                    ";
                // The command starts with no parameters here; the Clear matters at the second use
                // below, where the same command gets a new set of parameters.
                commandForUpdate.Parameters.Clear();
                Update4_0.AddParameter(commandForUpdate, "@Value", null, DbType.String, 255);
                Update4_0.AddParameter(commandForUpdate, "@Name", null, DbType.String, 50);

                var displayCulture = string.Empty;
                var formatCulture = string.Empty;

                // If the id doesn't resolve, both settings are written as empty strings. For
                // example, id 1033 resolves to en-US, which gives a display culture of en and a
                // format culture of en-US.
                try
                {
                    var cultureInfo = CultureInfo.GetCultureInfo(cultureId);
                    displayCulture = cultureInfo.TwoLetterISOLanguageName;
                    formatCulture = cultureInfo.Name;
                }
                catch
                {
                    //ignored
                }

                commandForUpdate.Parameters["@Name"].Value = "DisplayCulture";
                commandForUpdate.Parameters["@Value"].Value = displayCulture;
                commandForUpdate.ExecuteNonQuery();

                commandForUpdate.Parameters["@Name"].Value = "FormatCulture";
                commandForUpdate.Parameters["@Value"].Value = formatCulture;
                commandForUpdate.ExecuteNonQuery();

                // Users whose Culture is NULL aren't added, so their new columns stay NULL.
                var culturesToMigrate = new Dictionary<int, int>();
                commandForRead.CommandText = @"
                        SELECT [Id], 
                               [Culture]
                        FROM   [User]
                    ";
                // The reader is drained before any update, so it is closed before the update
                // command runs on the same connection.
                using (var reader = commandForRead.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        if (!reader.IsDBNull(1))
                        {
                            var culture = reader.GetInt32(1);
                            culturesToMigrate.Add(id, culture);
                        }
                    }
                }

                commandForUpdate.CommandText = @"
                        UPDATE [User]
                        SET    [DisplayCulture] = @DisplayCulture, [FormatCulture] = @FormatCulture
                        WHERE  [Id] = @Id
                    ";
                commandForUpdate.Parameters.Clear();
                Update4_0.AddParameter(commandForUpdate, "@DisplayCulture", null, DbType.String, 16);
                Update4_0.AddParameter(commandForUpdate, "@FormatCulture", null, DbType.String, 16);
                Update4_0.AddParameter(commandForUpdate, "@Id", null, DbType.Int32);

                // An id that CultureInfo can't resolve skips that user and leaves both new columns
                // NULL.
                foreach (var cultureToMigrate in culturesToMigrate)
                {
                    CultureInfo cultureInfo;
                    try
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(cultureToMigrate.Value);
                    }
                    catch
                    {
                        continue;
                    }

                    commandForUpdate.Parameters["@DisplayCulture"].Value = cultureInfo.TwoLetterISOLanguageName;
                    commandForUpdate.Parameters["@FormatCulture"].Value = cultureInfo.Name;
                    commandForUpdate.Parameters["@Id"].Value = cultureToMigrate.Key;
                    commandForUpdate.ExecuteNonQuery();
                }

                // Culture is dropped only after every resolvable value has been copied. The same
                // batch renames MaxZipFileSize to MaxSizeToCompress.
                commandForRead.CommandText = @"
                        ALTER TABLE [User] DROP COLUMN [Culture];
                        UPDATE [Setting] SET [Name] = 'MaxSizeToCompress' WHERE [Name] = 'MaxZipFileSize';

                        UPDATE [Setting] SET [Value] = '6.3' WHERE [Name] = 'DatabaseVersion';
                    ";
                commandForRead.ExecuteNonQuery();
            }
        }
    }
}
