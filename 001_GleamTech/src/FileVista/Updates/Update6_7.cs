/*
 * Converts each root folder Location into a connection-string style value that carries a Type key.
 * The column is widened first. Every row is then read and rebuilt in memory, and after the reader
 * closes, each rebuilt value is written back by Id before the version is stamped. Rows whose value
 * can't be rebuilt are left untouched.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using GleamTech.Cryptography;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_7
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var commandForRead = connection.CreateCommand())
            {
                // The column is widened before the rewrite because the rebuilt values are longer
                // than the originals.
                commandForRead.CommandText = @"
                        ALTER TABLE [RootFolder] ALTER COLUMN [Location] [nvarchar] (500) NOT NULL;
                    ";
                commandForRead.ExecuteNonQuery();

                var locationsToMigrate = new Dictionary<int, string>();
                commandForRead.CommandText = @"
                        SELECT [Id],
                               [Location]
                        FROM   [RootFolder]
                    ";
                using (var reader = commandForRead.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);
                        var location = reader.GetString(1);

                        // A location that fails to parse as a connection string throws inside this
                        // block. The exception is caught and the row is left out, so it keeps its
                        // old value.
                        try
                        {
                            var builder = new DbConnectionStringBuilder();
                            // Type is set first; a Type key inside an existing connection string
                            // overwrites it in the loop below.
                            builder["Type"] = "Physical";

                            // A value without Path= is taken as a bare path, so C:\Data becomes
                            // Type=Physical;Path=C:\Data.
                            if (location.IndexOf("Path=", System.StringComparison.OrdinalIgnoreCase) == -1)
                                builder["Path"] = location;
                            else
                            {
                                var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = location };

                                foreach (string key in connectionStringBuilder.Keys)
                                {
                                    // The Password key is matched without regard to case and
                                    // passed through CryptoManager.Base64Encode; all other keys
                                    // are copied unchanged.
                                    if (key.Equals("Password", System.StringComparison.OrdinalIgnoreCase))
                                        builder[key] = CryptoManager.Base64Encode(connectionStringBuilder[key].ToString());
                                    else
                                        builder[key] = connectionStringBuilder[key];
                                }
                            }

                            locationsToMigrate.Add(id, builder.ToString());
                        }
                        catch
                        {
                        }
                    }
                }

                // The updates use a separate command, created after the reader has been disposed.
                using (var commandForReadAndUpdate = connection.CreateCommand())
                {
                    commandForReadAndUpdate.CommandText = @"
                            UPDATE [RootFolder]
                            SET    [Location] = @Location
                            WHERE  [Id] = @Id
                        ";

                    Update4_0.AddParameter(commandForReadAndUpdate, "@Location", null, DbType.String);
                    Update4_0.AddParameter(commandForReadAndUpdate, "@Id", null, DbType.Int32);

                    foreach (var locationToMigrate in locationsToMigrate)
                    {
                        commandForReadAndUpdate.Parameters["@Location"].Value = locationToMigrate.Value;
                        commandForReadAndUpdate.Parameters["@Id"].Value = locationToMigrate.Key;
                        commandForReadAndUpdate.ExecuteNonQuery();
                    }
                }

                commandForRead.CommandText = @"
                        UPDATE [Setting] SET [Value] = '6.7' Where [Name] = 'DatabaseVersion';
                    ";
                commandForRead.ExecuteNonQuery();
            }
        }
    }
}
