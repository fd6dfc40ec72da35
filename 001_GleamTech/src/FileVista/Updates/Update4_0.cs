/*
 * Upgrades an installation's data store to the 4.0 layout, starting from the connection string in
 * the app settings that Update3_0 loads. An Access database is copied row by row into a newly
 * created VistaDB file, and old identity values are remapped as each table is written. A SQL
 * Server database is altered in place instead. Both paths return the old configuration values, the
 * new provider name and the new connection string. Execute then opens the new store through
 * DbProviderFactories, writes a fresh set of configuration rows, and reduces the app settings to
 * four keys. Both paths leave the Configuration table empty so that insert cannot hit an existing
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;
using GleamTech.Data;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;

namespace GleamTech.FileVista.Updates
{
    /// <summary>
    /// Holds the single upgrade entry point and the helpers it shares: database creation,
    /// provider-based connection opening, parameter setup, bulk configuration writes and file
    /// backup.
    /// </summary>
    public static class Update4_0
    {
    	/// <summary>
    	/// Runs the whole 4.0 upgrade in a fixed order: convert or alter the data, insert the new
    	/// configuration, then rewrite the app settings. The old configuration must contain
    	/// AdministratorsGroup, DefaultCulture, MaximumPasswordAge, MaximumInvalidLoginAttempts,
    	/// LogEvents, LogSize and LogClearDays, or the dictionary indexer throws
    	/// KeyNotFoundException before anything is inserted.
    	/// </summary>
    	public static void Execute()
		{
            // These settings feed both the choice of conversion path and several values copied
            // into the new configuration. UploadMethod equal to "Browser" in any letter case
            // becomes "Ajax"; any other value, including a missing one, becomes "Flash", since
            // string.Compare orders null before any string rather than throwing.
            var appSettings = Update3_0.LoadAppSettings();
            string connectionString = appSettings["ConnectionString"];
            Dictionary<string, string> oldConfiguration;
            string newProvider, newConnectionString;
            // The Access check goes through Update3_0. Every other connection string is treated as
            // SQL Server, so there is no third branch.
            if (Update3_0.IsAccessDbConnectionString(connectionString))
            {
                // The out parameters carry the old configuration, with AdministratorsGroup already
                // remapped to the new group ID, plus the provider and connection string that the
                // rest of Execute uses.
                convertAccessToVistaDb(connectionString, out oldConfiguration, out newProvider, out newConnectionString);
            }
            else
            {
                // On this path the existing SQL database keeps its identity values, so the old
                // configuration values pass through unchanged.
                convertSqlToSql(connectionString, out oldConfiguration, out newProvider, out newConnectionString);
            }

            string applicationKey;
            // The connection is opened by provider invariant name, so both the VistaDB and the
            // SqlClient results go through one code path. It is disposed as soon as the
            // configuration rows are written.
            using (var connection = OpenConnection(newProvider, newConnectionString))
            {
                // Fixed keys, values carried over from the old configuration, values derived from
                // app settings, and new SMTP defaults are merged into one insert set. Each display
                // flag becomes "1" only when the setting is exactly "1"; anything else becomes
                // "0". MaxZipFileSize is split into its last two characters as the unit and the
                // trimmed rest as the number. For example, "100 MB" gives "100" and "MB", and an
                // empty value gives "" and "KB". A non-empty value must therefore be at least two
                // characters long.
                var defaultConfiguration = new Dictionary<string, string>
                {
                    {"ApplicationVersion", "4.0"},
                    {"LicenseMode", "Purchased"},
                    {"LicenseKey", ""},
                    {"TrialCode", ""},
                    
                    // Copied from old configuration
                    {"AdministratorsGroup", oldConfiguration["AdministratorsGroup"]},
                    {"DefaultCulture", oldConfiguration["DefaultCulture"]},
                    {"MaximumPasswordAge", oldConfiguration["MaximumPasswordAge"]},
                    {"MaximumInvalidLoginAttempts", oldConfiguration["MaximumInvalidLoginAttempts"]},

                    // Copied from appSettings.config
                    {"DefaultUploadMethod", string.Compare(appSettings["UploadMethod"], "Browser", StringComparison.OrdinalIgnoreCase) == 0 ? "Ajax" : "Flash"},
                    {"ShowFileExtensions", appSettings["ShowFileExtensions"] == "1" ? "1" : "0"},
                    {"ShowSystemTypeDescriptions", appSettings["ShowSystemTypeDescriptions"] == "1" ? "1" : "0"},
                    {"ShowHiddenFilesAndFolders", appSettings["ShowHiddenFilesAndFolders"] == "1" ? "1" : "0"},
                    {"ShowSystemFilesAndFolders", appSettings["ShowSystemFilesAndFolders"] == "1" ? "1" : "0"},
                    {"DisableFolderExpandableCheck", appSettings["DisableFolderExpandableCheck"] == "1" ? "1" : "0"},
                    {"MaxZipFileSize", string.IsNullOrEmpty(appSettings["MaxZipFileSize"]) ? "" : appSettings["MaxZipFileSize"].Substring(0, appSettings["MaxZipFileSize"].Length - 2).Trim()},
                    {"MaxZipFileSizeUnit", string.IsNullOrEmpty(appSettings["MaxZipFileSize"]) ? "KB" : appSettings["MaxZipFileSize"].Substring(appSettings["MaxZipFileSize"].Length - 2, 2)},
                    {"TemporaryFolder", string.IsNullOrEmpty(appSettings["TemporaryFolder"]) ? "~/App_Data/temporary" : appSettings["TemporaryFolder"]},

                    // Copied from old configuration - continued
                    {"LogEvents", oldConfiguration["LogEvents"]},
                    {"LogSize", oldConfiguration["LogSize"]},
                    {"LogClearDays", oldConfiguration["LogClearDays"]},
                    
                    // New
                    {"SendEmailNotifications", "0"},
                    {"FromEmailAddress", ""},
                    {"SmtpServer", "localhost"},
                    {"SmtpServerPort", "25"},
                    {"SmtpAuthentication", "Anonymous"},
                    {"SmtpUserName", ""},
                    {"SmtpPassword", ""},
                    {"SmtpUseSsl", "0"}
                };

                // Only plain INSERTs run here. This works because the VistaDB Configuration table
                // is either new or filled only by this method, and the SQL path has already
                // deleted every Configuration row. A duplicate key would violate the unique index
                // on Key.
                InsertConfiguration(connection, defaultConfiguration);
            }

            // ApplicationKey is read before Clear because the clear discards it, and it is the
            // only old setting carried forward.
            applicationKey = appSettings["ApplicationKey"];
            // After this, the settings hold exactly four entries. IsConfigurationCompleted is set
            // to an empty string and the database details point at the new store; UploadMethod,
            // the flags, MaxZipFileSize and TemporaryFolder now live only in the database.
            appSettings.Clear();
            appSettings.Add("IsConfigurationCompleted", "");
            appSettings.Add("Provider", newProvider);
            appSettings.Add("ConnectionString", newConnectionString);
            appSettings.Add("ApplicationKey", applicationKey);
            
            // Saving goes back through Update3_0, the same helper that loaded the settings at the
            // start.
            Update3_0.SaveAppSettings(appSettings);
        }

        #region Transfer Data from Access to VistaDB

        /// <summary>
        /// Copies an Access database into a VistaDB file, creating that file first if it does not
        /// exist. Tables are copied in dependency order: Configuration, Event, Group, RootFolder,
        /// User, Membership, then PermissionEntry into AccessControl. Membership and AccessControl
        /// look up the new IDs recorded while Group, RootFolder and User were copied, so reordering
        /// the blocks would cause KeyNotFoundException.
        /// </summary>
        private static void convertAccessToVistaDb(string oldConnectionString, out Dictionary<string, string> oldConfiguration,
            out string newProvider, out string newConnectionString)
        {
            oldConfiguration = new Dictionary<string, string>();
            // This invariant name is later passed to DbProviderFactories.GetFactory in
            // OpenConnection, so the VistaDB provider must be registered under exactly this name.
            newProvider = "System.Data.VistaDB";
            // The returned connection string opens the file non-exclusively for normal use. The
            // copy below instead opens it ExclusiveReadWrite through DDA, and releases it before
            // Execute reconnects.
            newConnectionString =
                string.Format(
                    "Data Source={0}; Open Mode=NonExclusiveReadWrite",
                    "|DataDirectory|Database\\FileVista.vdb5");

            // The check maps ~/App_Data/Database to a physical path, so it needs a live
            // HttpContext. An existing file is reused as is, with no schema creation, and the
            // copied rows are appended to it.
            if (!File.Exists(Path.Combine(HttpContext.Current.Server.MapPath("~/App_Data/Database"), "FileVista.vdb5")))
                CreateVistaDbDatabase();

            // The resolved string replaces the parameter so that both the OleDb connection and the
            // backup step at the end use the same resolved form.
            oldConnectionString = Update3_0.ResolveAccessDbConnectionString(oldConnectionString);

            // One OleDb command is reused for every table by changing CommandText. Each reader is
            // closed by its using block before the next ExecuteReader, so only one reader is ever
            // open on the connection.
            using (var oleDbConnection = new OleDbConnection(oldConnectionString))
            using (var oleDbCommand = oleDbConnection.CreateCommand())
            using (var vistaDbDDAClass = VistaDBEngine.Connections.OpenDDA())
            using (var vistaDbDB = vistaDbDDAClass.OpenDatabase(
                "|DataDirectory|Database\\FileVista.vdb5",
                VistaDBDatabaseOpenMode.ExclusiveReadWrite, null))
            {
                // Map each old identity value to the one VistaDB assigned on Post. For example,
                // old GroupID 7 may become 1, and every later reference to group 7 must be written
                // as 1.
                var groupIDPairs = new Dictionary<int, int>();
                var rootFolderIDPairs = new Dictionary<int, int>();
                var userIDPairs = new Dictionary<int, int>();

                oleDbConnection.OpenSafe();

                // Transfer Configuration
                oleDbCommand.CommandText = "SELECT * FROM [Configuration]";
                // The configuration is only read into memory here, not copied, because Execute
                // rebuilds the table itself. A repeated Key makes Add throw, and a NULL Value
                // fails the string cast.
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                    while (oleDbDataReader.Read())
                        oldConfiguration.Add((string) oleDbDataReader["Key"], (string) oleDbDataReader["Value"]);

                // Transfer Event
                oleDbCommand.CommandText = "SELECT * FROM [Event]";
                // EventID is not copied; VistaDB assigns new identity values. Nothing else
                // references events, so no map is kept for them.
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("Event", true, false))
                    while (oleDbDataReader.Read())
                    {
                        // Insert starts a new row buffer, the Put calls fill it, and Post writes
                        // it. Reading the identity column is only meaningful after Post.
                        vistaDbTable.Insert();
                        vistaDbTable.PutInt32("Type", (int)oleDbDataReader["Type"]);
                        vistaDbTable.PutDateTime("DateTime", (DateTime)oleDbDataReader["DateTime"]);
                        vistaDbTable.PutString("User", (string)oleDbDataReader["User"]);

                        var description = (string)oleDbDataReader["Description"];
                        // The created Event.Description column is NVarChar(3000), so longer text
                        // is cut. For example, a 3500-character description keeps its first 3000
                        // characters.
                        if (description.Length > 3000)
                            description = description.Substring(0, 3000);
                        vistaDbTable.PutString("Description", description);

                        vistaDbTable.Post();
                    }

                // Transfer Group
                oleDbCommand.CommandText = "SELECT * FROM [Group]";
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("Group", true, false))
                    while (oleDbDataReader.Read())
                    {
                        vistaDbTable.Insert();
                        vistaDbTable.PutString("Name", (string)oleDbDataReader["Name"]);
                        vistaDbTable.PutString("Description", (string)oleDbDataReader["Description"]);
                        vistaDbTable.PutDateTime("CreationTime", (DateTime)oleDbDataReader["CreationTime"]);
                        // The DBNull check comes first because casting DBNull.Value to DateTime
                        // throws InvalidCastException. The same pattern is used for every nullable
                        // column below.
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("LastModifiedTime")))
                            vistaDbTable.PutNull("LastModifiedTime");
                        else
                            vistaDbTable.PutDateTime("LastModifiedTime", (DateTime)oleDbDataReader["LastModifiedTime"]);
                        vistaDbTable.Post();

                        // The identity value is read back after Post, while the table is still
                        // positioned on the new row, and recorded against the old GroupID. A
                        // repeated old GroupID would make Add throw.
                        groupIDPairs.Add((int)oleDbDataReader["GroupID"], (int)vistaDbTable.Get("GroupID").Value);
                    }

                // The administrators group is stored as a group ID in text form, so it must follow
                // the remap. For example, "7" finds groupIDPairs[7] = 1 and becomes "1". The
                // invariant culture keeps the digits plain. A missing group or key throws here.
                oldConfiguration["AdministratorsGroup"] =
                    groupIDPairs[int.Parse(oldConfiguration["AdministratorsGroup"])].ToString(CultureInfo.InvariantCulture);

                // Transfer RootFolder
                oleDbCommand.CommandText = "SELECT * FROM [RootFolder]";
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("RootFolder", true, false))
                    while (oleDbDataReader.Read())
                    {
                        vistaDbTable.Insert();
                        vistaDbTable.PutString("Name", (string)oleDbDataReader["Name"]);
                        vistaDbTable.PutString("Path", (string)oleDbDataReader["Path"]);
                        vistaDbTable.PutString("Description", (string)oleDbDataReader["Description"]);
                        vistaDbTable.PutDateTime("CreationTime", (DateTime)oleDbDataReader["CreationTime"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("LastModifiedTime")))
                            vistaDbTable.PutNull("LastModifiedTime");
                        else
                            vistaDbTable.PutDateTime("LastModifiedTime", (DateTime)oleDbDataReader["LastModifiedTime"]);
                        vistaDbTable.Post();

                        // Root folder IDs are remapped the same way, for the AccessControl rows
                        // copied later.
                        rootFolderIDPairs.Add((int)oleDbDataReader["RootFolderID"], (int)vistaDbTable.Get("RootFolderID").Value);
                    }

                // Transfer User
                oleDbCommand.CommandText = "SELECT * FROM [User]";
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("User", true, false))
                    while (oleDbDataReader.Read())
                    {
                        vistaDbTable.Insert();
                        vistaDbTable.PutString("Name", (string)oleDbDataReader["Name"]);
                        vistaDbTable.PutString("FullName", (string)oleDbDataReader["FullName"]);
                        vistaDbTable.PutString("Email", (string)oleDbDataReader["Email"]);
                        vistaDbTable.PutString("Description", (string)oleDbDataReader["Description"]);
                        // Culture, Password, PasswordSalt, LastModifiedTime, LastLoginTime and
                        // SignUpCode may be NULL and are each checked. The binary columns are
                        // copied as raw byte arrays, so stored hashes and salts arrive unchanged.
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("Culture")))
                            vistaDbTable.PutNull("Culture");
                        else
                            vistaDbTable.PutInt32("Culture", (int)oleDbDataReader["Culture"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("Password")))
                            vistaDbTable.PutNull("Password");
                        else
                            vistaDbTable.PutBinary("Password", (byte[])oleDbDataReader["Password"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("PasswordSalt")))
                            vistaDbTable.PutNull("PasswordSalt");
                        else
                            vistaDbTable.PutBinary("PasswordSalt", (byte[])oleDbDataReader["PasswordSalt"]);
                        vistaDbTable.PutBoolean("PasswordNeverExpires", (bool)oleDbDataReader["PasswordNeverExpires"]);
                        vistaDbTable.PutBoolean("CannotChangePassword", (bool)oleDbDataReader["CannotChangePassword"]);
                        vistaDbTable.PutBoolean("ForceChangePassword", (bool)oleDbDataReader["ForceChangePassword"]);
                        vistaDbTable.PutBoolean("IsDisabled", (bool)oleDbDataReader["IsDisabled"]);
                        vistaDbTable.PutBoolean("IsLockedOut", (bool)oleDbDataReader["IsLockedOut"]);
                        vistaDbTable.PutDateTime("CreationTime", (DateTime)oleDbDataReader["CreationTime"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("LastModifiedTime")))
                            vistaDbTable.PutNull("LastModifiedTime");
                        else
                            vistaDbTable.PutDateTime("LastModifiedTime", (DateTime)oleDbDataReader["LastModifiedTime"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("LastLoginTime")))
                            vistaDbTable.PutNull("LastLoginTime");
                        else
                            vistaDbTable.PutDateTime("LastLoginTime", (DateTime)oleDbDataReader["LastLoginTime"]);
                        vistaDbTable.PutInt32("LoginCount", (int)oleDbDataReader["LoginCount"]);
                        vistaDbTable.PutBoolean("DidSignUp", (bool)oleDbDataReader["DidSignUp"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("SignUpCode")))
                            vistaDbTable.PutNull("SignUpCode");
                        else
                            vistaDbTable.PutBinary("SignUpCode", (byte[])oleDbDataReader["SignUpCode"]);
                        vistaDbTable.PutBoolean("SignUpConfirmed", (bool)oleDbDataReader["SignUpConfirmed"]);
                        vistaDbTable.PutDateTime("PasswordModifiedTime", (DateTime)oleDbDataReader["PasswordModifiedTime"]);
                        vistaDbTable.Post();

                        // This map is needed by both Membership and AccessControl, which is why
                        // User is copied before either of them.
                        userIDPairs.Add((int)oleDbDataReader["UserID"], (int)vistaDbTable.Get("UserID").Value);
                    }

                // Transfer Membership
                oleDbCommand.CommandText = "SELECT * FROM [Membership]";
                // Membership has no identity of its own, so nothing is recorded. Both IDs are
                // translated, and a row naming a user or group that was not copied throws
                // KeyNotFoundException.
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("Membership", true, false))
                    while (oleDbDataReader.Read())
                    {
                        vistaDbTable.Insert();
                        vistaDbTable.PutInt32("UserID", userIDPairs[(int)oleDbDataReader["UserID"]]);
                        vistaDbTable.PutInt32("GroupID", groupIDPairs[(int)oleDbDataReader["GroupID"]]);
                        vistaDbTable.PutBoolean("IsGroupManager", (bool)oleDbDataReader["IsGroupManager"]);
                        vistaDbTable.Post();
                    }

                // Transfer PermissionEntry
                oleDbCommand.CommandText = "SELECT * FROM [PermissionEntry]";
                // The Access table PermissionEntry becomes AccessControl in the new schema,
                // matching the rename done on the SQL path.
                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                using (var vistaDbTable = vistaDbDB.OpenTable("AccessControl", true, false))
                    while (oleDbDataReader.Read())
                    {
                        vistaDbTable.Insert();
                        // RootFolderID is cast without a NULL check, so every source row must have
                        // one, even though the new column allows NULL.
                        vistaDbTable.PutInt32("RootFolderID", rootFolderIDPairs[(int)oleDbDataReader["RootFolderID"]]);
                        vistaDbTable.PutString("Subfolder", (string)oleDbDataReader["Subfolder"]);
                        // A row belongs to a user, a group, or neither. Whichever is present is
                        // translated through its map, and a missing one is written as NULL.
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("UserID")))
                            vistaDbTable.PutNull("UserID");
                        else
                            vistaDbTable.PutInt32("UserID", userIDPairs[(int)oleDbDataReader["UserID"]]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("GroupID")))
                            vistaDbTable.PutNull("GroupID");
                        else
                            vistaDbTable.PutInt32("GroupID", groupIDPairs[(int)oleDbDataReader["GroupID"]]);
                        // No direct links exist before 4.0, so every migrated entry gets NULL
                        // here.
                        vistaDbTable.PutNull("DirectLinkID");
                        vistaDbTable.PutBoolean("QuotaUnlimited", (bool)oleDbDataReader["QuotaUnlimited"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("QuotaSize")))
                            vistaDbTable.PutNull("QuotaSize");
                        else
                            vistaDbTable.PutInt32("QuotaSize", (int)oleDbDataReader["QuotaSize"]);
                        if (oleDbDataReader.IsDBNull(oleDbDataReader.GetOrdinal("QuotaUnit")))
                            vistaDbTable.PutNull("QuotaUnit");
                        else
                            vistaDbTable.PutInt32("QuotaUnit", (int)oleDbDataReader["QuotaUnit"]);
                        vistaDbTable.PutString("AllowedFileTypes", (string)oleDbDataReader["AllowedFileTypes"]);
                        vistaDbTable.PutBoolean("Traverse", (bool)oleDbDataReader["Traverse"]);
                        vistaDbTable.PutBoolean("List", (bool)oleDbDataReader["List"]);
                        vistaDbTable.PutBoolean("Create", (bool)oleDbDataReader["Create"]);
                        vistaDbTable.PutBoolean("Delete", (bool)oleDbDataReader["Delete"]);
                        vistaDbTable.PutBoolean("Rename", (bool)oleDbDataReader["Rename"]);
                        vistaDbTable.PutBoolean("Edit", (bool)oleDbDataReader["Edit"]);
                        vistaDbTable.PutBoolean("Upload", (bool)oleDbDataReader["Upload"]);
                        vistaDbTable.PutBoolean("Download", (bool)oleDbDataReader["Download"]);
                        vistaDbTable.PutBoolean("Compress", (bool)oleDbDataReader["Compress"]);
                        vistaDbTable.PutBoolean("Extract", (bool)oleDbDataReader["Extract"]);
                        vistaDbTable.PutBoolean("Cut", (bool)oleDbDataReader["Cut"]);
                        vistaDbTable.PutBoolean("Copy", (bool)oleDbDataReader["Copy"]);
                        vistaDbTable.PutBoolean("Paste", (bool)oleDbDataReader["Paste"]);
                        // All notification flags start off, the same default the SQL path writes
                        // with its UPDATE statements.
                        vistaDbTable.PutBoolean("NotifyOnFailure", false);
                        vistaDbTable.PutBoolean("NotifyOnBrowse", false);
                        vistaDbTable.PutBoolean("NotifyOnCreate", false);
                        vistaDbTable.PutBoolean("NotifyOnDelete", false);
                        vistaDbTable.PutBoolean("NotifyOnRename", false);
                        vistaDbTable.PutBoolean("NotifyOnCopy", false);
                        vistaDbTable.PutBoolean("NotifyOnMove", false);
                        vistaDbTable.PutBoolean("NotifyOnCompress", false);
                        vistaDbTable.PutBoolean("NotifyOnExtract", false);
                        vistaDbTable.PutBoolean("NotifyOnUpload", false);
                        vistaDbTable.PutBoolean("NotifyOnDownload", false);
                        vistaDbTable.Post();
                    }
            }
            
            // The backup runs after the using block has disposed the OleDb connection and the
            // VistaDB database. Any failure is ignored, so a missing or locked Access file does
            // not undo a completed conversion.
            try
            {
                // This renames the Access file rather than copying it. For example, data.mdb
                // becomes data-Old.mdb.
                BackupFile(Update3_0.GetAccessDbFilePath(oldConnectionString), "Old");
            }
            catch
            {
                // Fail silently this is an informative operation.
            }
        }
        
        #endregion

        #region Transfer Data from SQL To SQL
        
        /// <summary>
        /// Alters an existing SQL Server database in place to the 4.0 layout. It reads the old
        /// configuration, renames PermissionEntry to AccessControl with its foreign keys, adds the
        /// new columns and the DirectLink table, and then empties Configuration. Each step assumes
        /// the database is still in its pre-4.0 shape; run a second time, the first rename would
        /// fail because PermissionEntry no longer exists.
        /// </summary>
        private static void convertSqlToSql(string oldConnectionString, out Dictionary<string, string> oldConfiguration,
            out string newProvider, out string newConnectionString)
        {
            oldConfiguration = new Dictionary<string, string>();
            newProvider = "System.Data.SqlClient";
            // The OLE DB provider keyword is stripped so SqlClient accepts the string. For
            // example, "Provider=SQLOLEDB;Data Source=x;..." becomes "Data Source=x;...". Only
            // that exact, case-sensitive text with its semicolon is removed.
            newConnectionString = oldConnectionString.Replace("Provider=SQLOLEDB;", string.Empty);

            using (var sqlConnection = new SqlConnection(newConnectionString))
            using (var sqlCommand = sqlConnection.CreateCommand())
            {
                sqlConnection.OpenSafe();

                // Merge Configuration
                sqlCommand.CommandText = "SELECT * FROM Configuration";
                // Unlike the Access path, a repeated Key is tolerated here: the first value read
                // is kept and later ones are skipped.
                using (var sqlDataReader = sqlCommand.ExecuteReader())
                    while (sqlDataReader.Read())
                    {
                        var key = (string)sqlDataReader["Key"];
                        var value = (string)sqlDataReader["Value"];

                        if (!oldConfiguration.ContainsKey(key))
                            oldConfiguration.Add(key, value);
                    }

                // The 'OBJECT' form used for the three constraint renames tells sp_rename the name
                // refers to a constraint rather than a column or index.
                sqlCommand.CommandText = "sp_rename 'PermissionEntry', 'AccessControl'";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "sp_rename 'FK_PermissionEntry_Group', 'FK_AccessControl_Group', 'OBJECT'";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "sp_rename 'FK_PermissionEntry_RootFolder', 'FK_AccessControl_RootFolder', 'OBJECT'";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "sp_rename 'FK_PermissionEntry_User', 'FK_AccessControl_User', 'OBJECT'";
                sqlCommand.ExecuteNonQuery();

                // DirectLinkID is added nullable with no constraint yet. Its foreign key is
                // created in the batch below, once the DirectLink table exists.
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [DirectLinkID] [int] NULL";
                sqlCommand.ExecuteNonQuery();

                // Each notification column is added in three steps: add it nullable, set 0 on
                // existing rows, then make it NOT NULL. SQL Server rejects adding a NOT NULL
                // column without a default to a table that already has rows.
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnFailure] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnFailure] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnFailure] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnBrowse] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnBrowse] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnBrowse] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnCreate] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnCreate] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnCreate] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnDelete] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnDelete] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnDelete] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnRename] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnRename] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnRename] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnCopy] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnCopy] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnCopy] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnMove] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnMove] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnMove] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnCompress] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnCompress] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnCompress] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnExtract] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnExtract] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnExtract] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnUpload] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnUpload] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnUpload] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ADD [NotifyOnDownload] [bit] NULL";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "UPDATE [AccessControl] SET [NotifyOnDownload] = 0";
                sqlCommand.ExecuteNonQuery();
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [NotifyOnDownload] [bit] NOT NULL";
                sqlCommand.ExecuteNonQuery();

                // Subfolder and RootFolderID become nullable, matching the NULL columns in the
                // VistaDB AccessControl definition created by CreateVistaDbDatabase.
                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [Subfolder] [nvarchar] (255) NULL";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "ALTER TABLE [AccessControl] ALTER COLUMN [RootFolderID] [int] NULL";
                sqlCommand.ExecuteNonQuery();

                // The RootFolder Name width and nullability are set to the same NVarChar(50) NOT
                // NULL used in the VistaDB schema.
                sqlCommand.CommandText = "ALTER TABLE [RootFolder] ALTER COLUMN [Name] [nvarchar] (50) NOT NULL";
                sqlCommand.ExecuteNonQuery();

                // The batch creates DirectLink with its clustered primary key, a unique constraint
                // on NameForURL and foreign keys to RootFolder and User. It then links
                // AccessControl.DirectLinkID to it, which requires the column added above.
                sqlCommand.CommandText = @"
                        CREATE TABLE [DirectLink] (
	                        [DirectLinkID] [int] IDENTITY (1, 1) NOT NULL ,
	                        [UserID] [int] NOT NULL ,
	                        [RootFolderID] [int] NOT NULL ,
	                        [Subfolder] [nvarchar] (255) NOT NULL ,
	                        [Name] [nvarchar] (255) NOT NULL ,
	                        [NameForURL] [nvarchar] (255) NOT NULL ,
	                        [IsFolder] [bit] NOT NULL ,
	                        [IsInline] [bit] NULL ,
	                        [ExpirationTime] [smalldatetime] NULL ,
                            [HitLimit] [int] NULL ,	
                            [HitCount] [int] NOT NULL ,	
	                        [LastHitTime] [smalldatetime] NULL ,
	                        [Password] [binary] (16) NULL ,
	                        [PasswordSalt] [binary] (16) NULL ,
	                        [IsDisabled] [bit] NOT NULL ,
	                        [CreationTime] [smalldatetime] NOT NULL ,
	                        [LastModifiedTime] [smalldatetime] NULL 
                        ) ON [PRIMARY];

                        ALTER TABLE [DirectLink] WITH NOCHECK ADD 
	                        CONSTRAINT [PK_DirectLink] PRIMARY KEY  CLUSTERED 
	                        (
		                        [DirectLinkID]
	                        )  ON [PRIMARY];

                        ALTER TABLE [DirectLink] ADD 
	                        CONSTRAINT [IX_DirectLink] UNIQUE  NONCLUSTERED 
	                        (
		                        [NameForURL]
	                        )  ON [PRIMARY];

                        ALTER TABLE [DirectLink] ADD 
	                        CONSTRAINT [FK_DirectLink_RootFolder] FOREIGN KEY 
	                        (
		                        [RootFolderID]
	                        ) REFERENCES [RootFolder] (
		                        [RootFolderID]
	                        ),
	                        CONSTRAINT [FK_DirectLink_User] FOREIGN KEY 
	                        (
		                        [UserID]
	                        ) REFERENCES [User] (
		                        [UserID]
	                        );

                        ALTER TABLE [AccessControl] ADD 
	                        CONSTRAINT [FK_AccessControl_DirectLink] FOREIGN KEY 
	                        (
		                        [DirectLinkID]
	                        ) REFERENCES [DirectLink] (
		                        [DirectLinkID]
	                        );
                    ";

                // All statements in the batch, separated by semicolons, run in one call.
                sqlCommand.ExecuteNonQuery();

                // Configuration is emptied only after its rows were read above. Execute's insert
                // then writes the complete 4.0 set, and old keys not carried into that set are
                // dropped.
                sqlCommand.CommandText = "DELETE FROM [Configuration]";
                sqlCommand.ExecuteNonQuery();
            }
        }
        
        #endregion

        #region Misc. Methods
        
        /// <summary>
        /// Creates the VistaDB file and its whole 4.0 schema. The first command runs CREATE
        /// DATABASE on a connection that is never given a data source. The second connection opens
        /// the new file by the same path and runs the schema batch, so the file must exist before
        /// that batch runs.
        /// </summary>
        public static void CreateVistaDbDatabase()
        {
            using (var vistaDBConnection = new VistaDB.Provider.VistaDBConnection())
            using (var vistaDBCommand = new VistaDBCommand())
            {
                vistaDBCommand.Connection = vistaDBConnection;
                // The path matches the one used by convertAccessToVistaDb and the returned
                // connection string. CASE SENSITIVE FALSE means name comparisons, such as the
                // unique indexes below, ignore letter case.
                vistaDBCommand.CommandText =
                    string.Format(
                        "CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;",
                        "|DataDirectory|Database\\FileVista.vdb5"
                        );
                vistaDBCommand.ExecuteNonQuery();
            }

            using (var vistaDBConnection = new VistaDBConnection(
                string.Format(
                    "Data Source={0}; Open Mode=NonExclusiveReadWrite",
                    "|DataDirectory|Database\\FileVista.vdb5")))
            using (var vistaDBCommand = new VistaDBCommand())
            {
                vistaDBConnection.OpenSafe();
                vistaDBCommand.Connection = vistaDBConnection;
                // Defines eight tables with primary keys on the identity tables, the foreign keys
                // between them, and unique indexes on Configuration.Key, DirectLink.NameForURL and
                // the Group, RootFolder and User names. Membership and AccessControl have no
                // primary key, so duplicate rows are not rejected there.
                vistaDBCommand.CommandText = @"
                        CREATE TABLE [AccessControl] ([RootFolderID] Int NULL,[Subfolder] NVarChar(255) NULL,[UserID] Int NULL,[GroupID] Int NULL,[DirectLinkID] Int NULL,[QuotaUnlimited] Bit NOT NULL,[QuotaSize] Int NULL,[QuotaUnit] Int NULL,[AllowedFileTypes] NVarChar(255) NOT NULL,[Traverse] Bit NOT NULL,[List] Bit NOT NULL,[Create] Bit NOT NULL,[Delete] Bit NOT NULL,[Rename] Bit NOT NULL,[Edit] Bit NOT NULL,[Upload] Bit NOT NULL,[Download] Bit NOT NULL,[Compress] Bit NOT NULL,[Extract] Bit NOT NULL,[Cut] Bit NOT NULL,[Copy] Bit NOT NULL,[Paste] Bit NOT NULL,[NotifyOnFailure] Bit NOT NULL,[NotifyOnBrowse] Bit NOT NULL,[NotifyOnCreate] Bit NOT NULL,[NotifyOnDelete] Bit NOT NULL,[NotifyOnRename] Bit NOT NULL,[NotifyOnCopy] Bit NOT NULL,[NotifyOnMove] Bit NOT NULL,[NotifyOnCompress] Bit NOT NULL,[NotifyOnExtract] Bit NOT NULL,[NotifyOnUpload] Bit NOT NULL,[NotifyOnDownload] Bit NOT NULL);
                        CREATE TABLE [Configuration] ([Key] NVarChar(50) NOT NULL,[Value] NVarChar(255) NOT NULL);
                        CREATE TABLE [DirectLink] ([DirectLinkID] Int IDENTITY(1,1) NOT NULL,[UserID] Int NOT NULL,[RootFolderID] Int NOT NULL,[Subfolder] NVarChar(255) NOT NULL,[Name] NVarChar(255) NOT NULL,[NameForURL] NVarChar(255) NOT NULL,[IsFolder] Bit NOT NULL,[IsInline] Bit NULL,[ExpirationTime] SmallDateTime NULL,[HitLimit] Int NULL,[HitCount] Int NOT NULL,[LastHitTime] SmallDateTime NULL,[Password] VarBinary NULL,[PasswordSalt] VarBinary NULL,[IsDisabled] Bit NOT NULL,[CreationTime] SmallDateTime NOT NULL,[LastModifiedTime] SmallDateTime NULL);
                        CREATE TABLE [Event] ([EventID] Int IDENTITY(1,1) NOT NULL,[Type] Int NOT NULL,[DateTime] SmallDateTime NOT NULL,[User] NVarChar(30) NOT NULL,[Description] NVarChar(3000) NOT NULL);
                        CREATE TABLE [Group] ([GroupID] Int IDENTITY(1,1) NOT NULL,[Name] NVarChar(30) NOT NULL,[Description] NVarChar(100) NOT NULL,[CreationTime] SmallDateTime NOT NULL,[LastModifiedTime] SmallDateTime NULL);
                        CREATE TABLE [Membership] ([UserID] Int NOT NULL,[GroupID] Int NOT NULL,[IsGroupManager] Bit NOT NULL);
                        CREATE TABLE [RootFolder] ([RootFolderID] Int IDENTITY(1,1) NOT NULL,[Name] NVarChar(50) NOT NULL,[Path] NVarChar(255) NOT NULL,[Description] NVarChar(100) NOT NULL,[CreationTime] SmallDateTime NOT NULL,[LastModifiedTime] SmallDateTime NULL);
                        CREATE TABLE [User] ([UserID] Int IDENTITY(1,1) NOT NULL,[Name] NVarChar(30) NOT NULL,[FullName] NVarChar(50) NOT NULL,[Email] NVarChar(50) NOT NULL,[Description] NVarChar(100) NOT NULL,[Culture] Int NULL,[Password] VarBinary NULL,[PasswordSalt] VarBinary NULL,[PasswordNeverExpires] Bit NOT NULL,[CannotChangePassword] Bit NOT NULL,[ForceChangePassword] Bit NOT NULL,[IsDisabled] Bit NOT NULL,[IsLockedOut] Bit NOT NULL,[CreationTime] SmallDateTime NOT NULL,[LastModifiedTime] SmallDateTime NULL,[LastLoginTime] SmallDateTime NULL,[LoginCount] Int NOT NULL,[DidSignUp] Bit NOT NULL,[SignUpCode] VarBinary NULL,[SignUpConfirmed] Bit NOT NULL,[PasswordModifiedTime] SmallDateTime NOT NULL);
                        ALTER TABLE [DirectLink] ADD CONSTRAINT [PK_DirectLink] PRIMARY KEY ([DirectLinkID]);
                        ALTER TABLE [Event] ADD CONSTRAINT [PK_Event] PRIMARY KEY ([EventID]);
                        ALTER TABLE [Group] ADD CONSTRAINT [PK_Group] PRIMARY KEY ([GroupID]);
                        ALTER TABLE [RootFolder] ADD CONSTRAINT [PK_RootFolder] PRIMARY KEY ([RootFolderID]);
                        ALTER TABLE [User] ADD CONSTRAINT [PK_User] PRIMARY KEY ([UserID]);
                        ALTER TABLE [AccessControl] ADD CONSTRAINT [FK_AccessControl_DirectLink] FOREIGN KEY ([DirectLinkID]) REFERENCES [DirectLink]([DirectLinkID]);
                        ALTER TABLE [AccessControl] ADD CONSTRAINT [FK_AccessControl_Group] FOREIGN KEY ([GroupID]) REFERENCES [Group]([GroupID]);
                        ALTER TABLE [AccessControl] ADD CONSTRAINT [FK_AccessControl_RootFolder] FOREIGN KEY ([RootFolderID]) REFERENCES [RootFolder]([RootFolderID]);
                        ALTER TABLE [AccessControl] ADD CONSTRAINT [FK_AccessControl_User] FOREIGN KEY ([UserID]) REFERENCES [User]([UserID]);
                        ALTER TABLE [DirectLink] ADD CONSTRAINT [FK_DirectLink_RootFolder] FOREIGN KEY ([RootFolderID]) REFERENCES [RootFolder]([RootFolderID]);
                        ALTER TABLE [DirectLink] ADD CONSTRAINT [FK_DirectLink_User] FOREIGN KEY ([UserID]) REFERENCES [User]([UserID]);
                        ALTER TABLE [Membership] ADD CONSTRAINT [FK_Membership_Group] FOREIGN KEY ([GroupID]) REFERENCES [Group]([GroupID]);
                        ALTER TABLE [Membership] ADD CONSTRAINT [FK_Membership_User] FOREIGN KEY ([UserID]) REFERENCES [User]([UserID]);
                        CREATE UNIQUE INDEX [UK_Configuration_Key] ON [Configuration]([Key]);
                        CREATE UNIQUE INDEX [UK_DirectLink_NameForURL] ON [DirectLink]([NameForURL]);
                        CREATE UNIQUE INDEX [UK_Group_Name] ON [Group]([Name]);
                        CREATE UNIQUE INDEX [UK_RootFolder_Name] ON [RootFolder]([Name]);
                        CREATE UNIQUE INDEX [UK_User_Name] ON [User]([Name]);
                    ";
                vistaDBCommand.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Looks up the ADO.NET factory by invariant name, sets the connection string and opens the
        /// connection. GetFactory throws if the name is not registered. If the factory returns
        /// null, null is returned unopened. The caller owns the connection and must dispose it.
        /// </summary>
        public static DbConnection OpenConnection(string provider, string connectionString)
        {
            var connection =
                DbProviderFactories.GetFactory(provider)
                .CreateConnection();

            if (connection != null)
            {
                connection.ConnectionString = connectionString;
                connection.OpenSafe();
            }

            return connection;
        }

        /// <summary>
        /// Extension that creates a provider-neutral parameter, turns a null value into
        /// DBNull.Value, and sets Size only when one is given, so unsized parameters keep the
        /// provider default.
        /// </summary>
        public static void AddParameter(this DbCommand command, string name, object value, DbType dbType, int? size = null)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            if (size.HasValue) parameter.Size = size.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// One parameterized INSERT is prepared and reused, with its two parameter values swapped
        /// for each pair. Every pair is inserted as a new row with no existence check, so the table
        /// must not already hold any of the keys.
        /// </summary>
        public static void InsertConfiguration(DbConnection connection, Dictionary<string, string> configuration)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        INSERT INTO [Configuration]
                                    ([Key],
                                     [Value])
                        VALUES      (@Key,
                                     @Value) 
                    ";

                // The parameters start as DBNull placeholders. Sizes 50 and 255 match the Key and
                // Value column widths of the Configuration table.
                command.AddParameter("@Key", null, DbType.String, 50);
                command.AddParameter("@Value", null, DbType.String, 255);

                foreach (var keyValuePair in configuration)
                {
                    command.Parameters["@Key"].Value = keyValuePair.Key;
                    command.Parameters["@Value"].Value = keyValuePair.Value;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same reuse pattern as InsertConfiguration, but as an UPDATE. A key with no matching row
        /// changes nothing, and the affected-row count is ignored, so missing keys are not added or
        /// reported.
        /// </summary>
        public static void UpdateConfiguration(DbConnection connection, Dictionary<string, string> configuration)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        UPDATE [Configuration]
                        SET    [Value] = @Value
                        WHERE  [Key] = @Key 
                    ";

                command.AddParameter("@Key", null, DbType.String, 50);
                command.AddParameter("@Value", null, DbType.String, 255);

                foreach (var keyValuePair in configuration)
                {
                    command.Parameters["@Key"].Value = keyValuePair.Key;
                    command.Parameters["@Value"].Value = keyValuePair.Value;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs one DELETE per key with a reused parameter. Keys that are absent delete nothing,
        /// and an empty array runs no statement.
        /// </summary>
        public static void DeleteConfiguration(DbConnection connection, string[] configurationKeys)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        DELETE FROM [Configuration]
                        WHERE  [Key] = @Key 
                    ";

                command.AddParameter("@Key", null, DbType.String, 50);

                foreach (var configurationKey in configurationKeys)
                {
                    command.Parameters["@Key"].Value = configurationKey;
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Builds numbered alternatives starting at 2. For example, "data-Old.mdb" gives "data-Old
        /// (2).mdb", then "(3)", and so on until a name is free. The loop stops once match reaches
        /// 100, so after "(99)" that path is returned even if it exists.
        /// </summary>
        private static string nextFilePath(string folderPath, string fileName)
        {
            var match = 2;
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            string filePath;

            do
            {
                // Spaces and parentheses around the number go before the extension, so the
                // extension is kept last.
                filePath = Path.Combine(folderPath, fileNameWithoutExtension + " (" + match + ")" + extension);
                match++;
            } while (File.Exists(filePath) && match < 100);

            return filePath;
        }

        /// <summary>
        /// Moves the file to a "-suffix" name in the same folder rather than copying it, so nothing
        /// remains at the original path. For example, data.mdb with "Old" becomes data-Old.mdb, or
        /// data-Old (2).mdb if that name is taken. Every exception is swallowed, including a failed
        /// move.
        /// </summary>
        public static void BackupFile(string filePath, string suffix)
        {
            try
            {
                var folderPath = Path.GetDirectoryName(filePath);
                var backupFileName = Path.GetFileNameWithoutExtension(filePath) + "-" + suffix + Path.GetExtension(filePath);
                var backupFilePath = Path.Combine(folderPath, backupFileName);

                // The numbered name is tried only on a collision. Without this check, File.Move
                // would throw because its destination already exists.
                if (File.Exists(backupFilePath))
                    backupFilePath = nextFilePath(folderPath, backupFileName);

                File.Move(filePath, backupFilePath);
            }
            catch
            {
                // Fail silently this is an informative operation.
            }
        }
        
        #endregion
    }
}
