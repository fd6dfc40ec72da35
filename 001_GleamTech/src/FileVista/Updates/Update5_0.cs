/*
 * Migrates a database and its App_Data folder to the 5.0 layout in one pass. Execute first reads
 * every row of the old AccessControl table, which stores permissions and notifications as one
 * boolean column per flag. It groups those rows in memory into AccessControlList objects keyed by
 * root folder and path. It then runs one large DDL batch that empties and reshapes that table,
 * renames tables and columns and rebuilds keys, and writes the grouped lists and entries back as
 * flag integers. Last, it adjusts data in other tables, rewrites the app settings and renames,
 * deletes or backs up folders and files under App_Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace GleamTech.FileVista.Updates
{
    /// <summary>
    /// Holds no state of its own; everything lives in locals of Execute, so each call is a
    /// complete, independent migration run.
    /// </summary>
    public static class Update5_0
    {
        /// <summary>
        /// Must run inside an HTTP request, because the folder steps resolve "~/App_Data" through
        /// HttpContext.Current. The order matters: rows are read before the batch deletes them, and
        /// they are inserted only after the new tables and columns exist.
        /// </summary>
        public static void Execute()
        {
            // The settings object is loaded once, read for the provider and connection string,
            // then modified and saved at the end of this method.
            var appSettings = Update3_0.LoadAppSettings();
            // The flag is compared ignoring case and decides two things: which key and index
            // statements the DDL batch uses, and whether the .vdb4 file is backed up.
            var isVistaDB = appSettings["Provider"].Equals("System.Data.VistaDB", StringComparison.OrdinalIgnoreCase);

            // One connection serves the whole database part. selectCommand is reused four times,
            // for the initial SELECT, the DDL batch, the list insert and the final data batch;
            // insertCommand is used only for entry rows.
            using (var connection = Update4_0.OpenConnection(appSettings["Provider"], appSettings["ConnectionString"]))
            using (var selectCommand = connection.CreateCommand())
            using (var insertCommand = connection.CreateCommand())
            {
                // With a null prefix the column names are the Permissions member names as they
                // stand, for example "Traverse" mapped to 1 and "List" mapped to 2.
                var permissionCheckBoxes = GetEnumValues<Permissions>(null);
                // Turns the names into a bracketed column list for the SELECT, for example
                // "[Traverse], [List], [Create], ...".
                var permissionCheckBoxNames = CreateColumnNameList(permissionCheckBoxes.Keys.ToList());

                // Notification columns carry a prefix, so Upload (512) is read from the column
                // "NotifyOnUpload".
                var notificationCheckBoxes = GetEnumValues<Notifications>("NotifyOn");
                var notificationCheckBoxNames = CreateColumnNameList(notificationCheckBoxes.Keys.ToList());

                // Keys are compared ignoring case, so rows with Subfolder "Docs" and "docs" under
                // the same root folder end up in one list.
                var newAccessControlLists = new Dictionary<string, AccessControlList>(StringComparer.OrdinalIgnoreCase);

                // Columns 0 to 7 are read by position below, so their order here must stay fixed.
                // The checkbox columns follow them and are read by name, so their order does not
                // matter.
                selectCommand.CommandText = string.Format(@"
                    SELECT  [RootFolderID],
                            [Subfolder],
                            [UserID],
                            [GroupID],
                            [QuotaUnlimited],
                            [QuotaSize],
                            [QuotaUnit],
                            [AllowedFileTypes],
                            {0},
                            {1}
                    FROM [AccessControl]", permissionCheckBoxNames, notificationCheckBoxNames);

                // The reader is closed when this block ends, which leaves the connection free for
                // the DDL batch that runs next on it.
                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Create a new AccessControlList if doesn't exist, otherwise append the
                        // current AccessControlEntry to existing AccessControlList.
                        int rootFolderId = reader.GetInt32(0);
                        // The stored subfolder has no leading slash, so one is added. Subfolder
                        // "docs/a" becomes path "/docs/a", and an empty subfolder becomes the root
                        // path "/".
                        string path = "/" + reader.GetString(1);
                        // The key joins the root folder id and the path. Root folder 3 with path
                        // "/docs/a" gives "3/docs/a", and its root path gives "3/".
                        string newId = rootFolderId + path;
                        AccessControlList newAccessControlList;
                        // The first row seen for a key creates the list. Later rows with the same
                        // key only add entries, so each key maps to exactly one list.
                        if (!newAccessControlLists.TryGetValue(newId, out newAccessControlList))
                        {
                            // Only the root path "/" is created with Inherit false; every
                            // subfolder list inherits. For example "/docs" gets true.
                            newAccessControlList = new AccessControlList
                            {
                                RootFolderId = rootFolderId,
                                Path = path,
                                Inherit = path != "/",
                                AccessControlEntries = new List<AccessControlEntry>()
                            };
                            // The dictionary keeps this object, so entries added further down
                            // through newAccessControlList land in the stored list.
                            newAccessControlLists.Add(newId, newAccessControlList);
                        }

                        // First create the AccessControlEntry with incompatible allowed/denied flags.
                        var newAccessControlEntry = new AccessControlEntry
                        {
                            UserId = !reader.IsDBNull(2) ? reader.GetInt32(2) : (int?)null,
                            GroupId = !reader.IsDBNull(3) ? reader.GetInt32(3) : (int?)null,
                            LimitDiskUsage = !reader.GetBoolean(4),
                            QuotaSize = !reader.IsDBNull(5) ? reader.GetInt32(5) : (int?)null,
                            QuotaUnit = !reader.IsDBNull(6) ? reader.GetInt32(6) : (int?)null,
                            AllowedFileTypes = reader.GetString(7)
                        };

                        // Then normalize the QuotaSize and QuotaUnit combination.
                        if (newAccessControlEntry.LimitDiskUsage == false)
                        {
                            // When the old row was unlimited (QuotaUnlimited true, so
                            // LimitDiskUsage false), any stored size and unit are discarded. Both
                            // are then written as DBNull.
                            newAccessControlEntry.QuotaSize = null;
                            newAccessControlEntry.QuotaUnit = null;
                        }
                        else
                        {
                            // The unit is shifted up by one for the new numbering: stored 0
                            // becomes 1 and 2 becomes 3. A null unit stays null, because lifted
                            // addition on a null int? gives null.
                            newAccessControlEntry.QuotaUnit = newAccessControlEntry.QuotaUnit + 1;
                        }

                        // Then normalize the AllowedFileTypes.
                        newAccessControlEntry.AllowedFileTypes = newAccessControlEntry.AllowedFileTypes.Trim();
                        // A value that was empty or whitespace only means no restriction. It is
                        // stored as a null type list with RestrictFileTypes false.
                        if (newAccessControlEntry.AllowedFileTypes == string.Empty)
                        {
                            newAccessControlEntry.RestrictFileTypes = false;
                            newAccessControlEntry.AllowedFileTypes = null;
                        }
                        else
                        {
                            // Empty pieces are dropped here. " jpg; image/png ;;" after the
                            // earlier Trim gives the pieces "jpg" and " image/png ".
                            string[] allowedFileTypes = newAccessControlEntry.AllowedFileTypes.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < allowedFileTypes.Length; i++)
                            {
                                // Each piece is trimmed and '/' becomes '-', so " image/png "
                                // turns into "image-png".
                                allowedFileTypes[i] = allowedFileTypes[i].Trim().Replace('/', '-');
                            }
                            // Pieces are joined with '|' instead of ';'. The example above is
                            // stored as "jpg|image-png".
                            newAccessControlEntry.AllowedFileTypes = string.Join("|", allowedFileTypes);
                            newAccessControlEntry.RestrictFileTypes = true;

                            // Input made only of separators, such as ";;", survives the first
                            // emptiness check but splits into nothing. It joins to an empty
                            // string, so it is reset to no restriction as well.
                            if (newAccessControlEntry.AllowedFileTypes == string.Empty)
                            {
                                newAccessControlEntry.RestrictFileTypes = false;
                                newAccessControlEntry.AllowedFileTypes = null;
                            }
                        }

                        // Calculate the AllowedPermissions and DeniedPermissions flags from the permission checkboxes.
                        foreach (var checkBox in permissionCheckBoxes)
                        {
                            // Each checkbox column is cast straight to bool. Every Permissions
                            // member puts its bit into exactly one of the two sets: allowed when
                            // the box was ticked, denied otherwise.
                            if ((bool)reader[checkBox.Key])
                            {
                                // Bits are ORed together. Ticked Traverse (1) and List (2) give
                                // AllowedPermissions 3.
                                newAccessControlEntry.AllowedPermissions |= checkBox.Value;
                            }
                            else
                            {
                                // Unticked boxes are not ignored: they turn into explicit denials
                                // in the new model.
                                newAccessControlEntry.DeniedPermissions |= checkBox.Value;
                            }
                        }

                        // Make List permission imply Traverse permission
                        if ((newAccessControlEntry.AllowedPermissions & Permissions.List) == Permissions.List && (newAccessControlEntry.DeniedPermissions & Permissions.Traverse) != Permissions.Traverse)
                        {
                            // The extension is made only when Traverse is not already denied. A
                            // bit therefore never ends up in both the allowed and the denied set.
                            newAccessControlEntry.AllowedPermissions |= Permissions.Traverse;
                        }
                        // This mirrors the rule above for denials: a denied List also denies
                        // Traverse unless Traverse is explicitly allowed.
                        if ((newAccessControlEntry.DeniedPermissions & Permissions.List) == Permissions.List && (newAccessControlEntry.AllowedPermissions & Permissions.Traverse) != Permissions.Traverse)
                        {
                            newAccessControlEntry.DeniedPermissions |= Permissions.Traverse;
                        }

                        // Calculate the AllowedNotifications and DeniedNotifications flags from the notification checkboxes.
                        foreach (var checkBox in notificationCheckBoxes)
                        {
                            // This follows the same split as permissions, using the "NotifyOn"
                            // columns. Ticked NotifyOnFailure (1) and NotifyOnCreate (4) give
                            // AllowedNotifications 5, and every other bit is denied.
                            if ((bool)reader[checkBox.Key])
                            {
                                newAccessControlEntry.AllowedNotifications |= checkBox.Value;
                            }
                            else
                            {
                                newAccessControlEntry.DeniedNotifications |= checkBox.Value;
                            }
                        }

                        // The entry joins its list here. This list is the only place the row's
                        // data survives the DELETE in the batch below.
                        newAccessControlList.AccessControlEntries.Add(newAccessControlEntry);
                    }
                }

                // Foreign keys are dropped first. A primary key that is still referenced cannot be
                // dropped, and the primary keys of User, Group, RootFolder and DirectLink are
                // dropped and rebuilt further down.
                var commandText = new StringBuilder(@"
                    ALTER TABLE [Membership] DROP CONSTRAINT [FK_Membership_User];
                    ALTER TABLE [Membership] DROP CONSTRAINT [FK_Membership_Group];
                    ALTER TABLE [AccessControl] DROP CONSTRAINT [FK_AccessControl_RootFolder];
                    ALTER TABLE [AccessControl] DROP CONSTRAINT [FK_AccessControl_User];
                    ALTER TABLE [AccessControl] DROP CONSTRAINT [FK_AccessControl_Group];
                    ALTER TABLE [AccessControl] DROP CONSTRAINT [FK_AccessControl_DirectLink];
                    ALTER TABLE [DirectLink] DROP CONSTRAINT [FK_DirectLink_RootFolder];
                    ALTER TABLE [DirectLink] DROP CONSTRAINT [FK_DirectLink_User];
                ");

                // The two branches remove the old unique and primary keys in different ways, so
                // that the shared statements that follow start from the same state.
                if (isVistaDB)
                {
                    // In this branch the old keys are indexes and are removed with DROP INDEX. The
                    // unique names of Group, RootFolder and User are re-added as IX_ unique
                    // constraints here, because this branch drops their UK_ indexes.
                    commandText.Append(@"
                    DROP INDEX [UK_Configuration_Key] ON [Configuration];
                    DROP INDEX [UK_DirectLink_NameForURL] ON [DirectLink];

                    DROP INDEX [UK_Group_Name] ON [Group];
                    ALTER TABLE [Group] ADD CONSTRAINT [IX_Group] UNIQUE ([Name]);
                    DROP INDEX [UK_RootFolder_Name] ON [RootFolder];
                    ALTER TABLE [RootFolder] ADD CONSTRAINT [IX_RootFolder] UNIQUE ([Name]);
                    DROP INDEX [UK_User_Name] ON [User];
                    ALTER TABLE [User] ADD CONSTRAINT [IX_User] UNIQUE ([Name]);

                    DROP INDEX [PK_Event] ON [Event];
                    DROP INDEX [PK_Group] ON [Group];
                    DROP INDEX [PK_DirectLink] ON [DirectLink];
                    DROP INDEX [PK_RootFolder] ON [RootFolder];
                    DROP INDEX [PK_User] ON [User];
                    ");
                }
                else
                {
                    // In this branch the same keys are constraints and are removed with ALTER
                    // TABLE DROP CONSTRAINT. The unique constraints on Group, RootFolder and User
                    // are left in place.
                    commandText.Append(@"
                    ALTER TABLE [Configuration] DROP CONSTRAINT [IX_Configuration];
                    ALTER TABLE [DirectLink] DROP CONSTRAINT [IX_DirectLink];

                    ALTER TABLE [Event] DROP CONSTRAINT [PK_Event];
                    ALTER TABLE [Group] DROP CONSTRAINT [PK_Group];
                    ALTER TABLE [DirectLink] DROP CONSTRAINT [PK_DirectLink];
                    ALTER TABLE [RootFolder] DROP CONSTRAINT [PK_RootFolder];
                    ALTER TABLE [User] DROP CONSTRAINT [PK_User];
                    ");
                }

                // Renames use SP_RENAME. Each rename must come before any statement that names the
                // new table or column, for example Configuration becomes Setting before IX_Setting
                // is added.
                commandText.AppendLine(@"
                    EXEC SP_RENAME 'Configuration.[Key]', 'Name', 'COLUMN';
                    EXEC SP_RENAME 'Configuration', 'Setting';
                    ALTER TABLE [Setting] ADD 
	                    CONSTRAINT [IX_Setting] UNIQUE  
	                    (
		                    [Name]
	                    );

                    EXEC SP_RENAME 'Event.EventID', 'Id', 'COLUMN';
                    ALTER TABLE [Event] ADD 
	                    CONSTRAINT [PK_Event] PRIMARY KEY  
	                    (
		                    [Id]
	                    ); 

                    EXEC SP_RENAME 'Membership.UserID', 'UserId', 'COLUMN';
                    EXEC SP_RENAME 'Membership.GroupID', 'GroupId', 'COLUMN';

                    DELETE FROM [AccessControl];
                    ALTER TABLE [AccessControl] ALTER COLUMN [RootFolderID] [int] NOT NULL;
                    EXEC SP_RENAME 'AccessControl.RootFolderID', 'AccessControlListId', 'COLUMN';
                    ALTER TABLE [AccessControl] DROP COLUMN [Subfolder];
                    EXEC SP_RENAME 'AccessControl.UserID', 'UserId', 'COLUMN';
                    EXEC SP_RENAME 'AccessControl.GroupID', 'GroupId', 'COLUMN';
                    ALTER TABLE [AccessControl] DROP COLUMN [DirectLinkID];
                    EXEC SP_RENAME 'AccessControl.QuotaUnlimited', 'LimitDiskUsage', 'COLUMN';
                    ALTER TABLE [AccessControl] ALTER COLUMN [LimitDiskUsage] [bit] NULL;
                    ALTER TABLE [AccessControl] ALTER COLUMN [AllowedFileTypes] [nvarchar] (255) NULL;
                    ALTER TABLE [AccessControl] ADD [DeniedFileTypes] [nvarchar] (255) NULL;
                    ALTER TABLE [AccessControl] ADD [RestrictFileTypes] [bit] NULL;
                ");

                // The old checkbox columns are dropped by the same names used to read them. Their
                // values already sit in the in-memory flag fields.
                foreach (var checkBox in permissionCheckBoxes)
                {
                    commandText.AppendLine("ALTER TABLE [AccessControl] DROP COLUMN [" + checkBox.Key + "];");
                }
                foreach (var checkBox in notificationCheckBoxes)
                {
                    commandText.AppendLine("ALTER TABLE [AccessControl] DROP COLUMN [" + checkBox.Key + "];");
                }

                // These NOT NULL columns have no default. Adding them succeeds because the table
                // was emptied by the DELETE earlier in the same batch.
                commandText.AppendLine(@"
                    ALTER TABLE [AccessControl] ADD [AllowedPermissions] [int] NOT NULL;
                    ALTER TABLE [AccessControl] ADD [DeniedPermissions] [int] NOT NULL;
                    ALTER TABLE [AccessControl] ADD [AllowedNotifications] [int] NOT NULL;
                    ALTER TABLE [AccessControl] ADD [DeniedNotifications] [int] NOT NULL;
                    EXEC SP_RENAME 'AccessControl', 'AccessControlEntry';

                    EXEC SP_RENAME '[Group].GroupID', 'Id', 'COLUMN';
                    ALTER TABLE [Group] ADD 
	                    CONSTRAINT [PK_Group] PRIMARY KEY  
	                    (
		                    [Id]
	                    );

                    EXEC SP_RENAME 'DirectLink', 'PublicLink';
                    EXEC SP_RENAME 'PublicLink.DirectLinkID', 'Id', 'COLUMN';
                    EXEC SP_RENAME 'PublicLink.UserID', 'UserId', 'COLUMN';
                    EXEC SP_RENAME 'PublicLink.RootFolderID', 'RootFolderId', 'COLUMN';
                    EXEC SP_RENAME 'PublicLink.Subfolder', 'Path', 'COLUMN';
                    EXEC SP_RENAME 'PublicLink.NameForURL', 'NameForUrl', 'COLUMN';
                    EXEC SP_RENAME 'PublicLink.IsInline', 'ForceSave', 'COLUMN';
                    ALTER TABLE [PublicLink] ADD [IsOldType] [bit] NULL;
                    ALTER TABLE [PublicLink] ADD 
	                    CONSTRAINT [PK_PublicLink] PRIMARY KEY  
	                    (
		                    [Id]
	                    );
                    CREATE INDEX IX_PublicLink ON [PublicLink] ([NameForUrl]);

                    EXEC SP_RENAME 'RootFolder.RootFolderID', 'Id', 'COLUMN';
                    EXEC SP_RENAME 'RootFolder.Path', 'Location', 'COLUMN';
                    ALTER TABLE [RootFolder] ADD 
	                    CONSTRAINT [PK_RootFolder] PRIMARY KEY  
	                    (
		                    [Id]
	                    );

                    EXEC SP_RENAME '[User].UserID', 'Id', 'COLUMN';
                    ALTER TABLE [User] ADD 
	                    CONSTRAINT [PK_User] PRIMARY KEY  
	                    (
		                    [Id]
	                    );

                    ALTER TABLE [Membership] ADD 
	                    CONSTRAINT [FK_Membership_User] FOREIGN KEY 
	                    (
		                    [UserId]
	                    ) REFERENCES [User] (
		                    [Id]
	                    ),
	                    CONSTRAINT [FK_Membership_Group] FOREIGN KEY 
	                    (
		                    [GroupId]
	                    ) REFERENCES [Group] (
		                    [Id]
	                    );

                    ALTER TABLE [PublicLink] ADD 
	                    CONSTRAINT [FK_PublicLink_RootFolder] FOREIGN KEY 
	                    (
		                    [RootFolderId]
	                    ) REFERENCES [RootFolder] (
		                    [Id]
	                    ),
	                    CONSTRAINT [FK_PublicLink_User] FOREIGN KEY 
	                    (
		                    [UserId]
	                    ) REFERENCES [User] (
		                    [Id]
	                    );

                    CREATE TABLE [AccessControlList] (
	                    [Id] [int] IDENTITY (1, 1) NOT NULL ,
                        [RootFolderId] [int] NOT NULL ,
	                    [Path] [nvarchar] (255) NOT NULL ,
                        [Inherit] [bit] NOT NULL
                    );
                    ALTER TABLE [AccessControlList] ADD 
	                    CONSTRAINT [PK_AccessControlList] PRIMARY KEY  
	                    (
		                    [Id]
	                    );
                    ALTER TABLE [AccessControlList] ADD 
	                    CONSTRAINT [FK_AccessControlList_RootFolder] FOREIGN KEY 
	                    (
		                    [RootFolderId]
	                    ) REFERENCES [RootFolder] (
		                    [Id]
	                    );
                    ALTER TABLE [AccessControlList] ADD 
	                    CONSTRAINT [IX_AccessControlList] UNIQUE  
	                    (
		                    [RootFolderId],
                            [Path]
	                    );

                    ALTER TABLE [AccessControlEntry] ADD 
                        CONSTRAINT [FK_AccessControlEntry_AccessControlList] FOREIGN KEY 
	                    (
		                    [AccessControlListId]
	                    ) REFERENCES [AccessControlList] (
		                    [Id]
	                    ),
	                    CONSTRAINT [FK_AccessControlEntry_User] FOREIGN KEY 
	                    (
		                    [UserId]
	                    ) REFERENCES [User] (
		                    [Id]
	                    ),
	                    CONSTRAINT [FK_AccessControlEntry_Group] FOREIGN KEY 
	                    (
		                    [GroupId]
	                    ) REFERENCES [Group] (
		                    [Id]
	                    );
                ");
                // Every statement is sent in a single ExecuteNonQuery call on the reused
                // selectCommand.
                selectCommand.CommandText = commandText.ToString();
                // After this call the table is named AccessControlEntry and holds no rows. The
                // in-memory lists are written back below.
                selectCommand.ExecuteNonQuery();

                // Each execution inserts one list and returns its identity value through SELECT
                // @@IDENTITY in the same command text. That id links the entries that follow.
                selectCommand.CommandText = @"
                        INSERT INTO  [AccessControlList]
                                    ([RootFolderId],
                                    [Path],
                                    [Inherit])
                        VALUES      (@RootFolderId,
                                        @Path,
                                        @Inherit);
                        SELECT @@IDENTITY
                    ";
                // The parameters are declared once with their DbType, and length 255 for the path.
                // Only their values change in the loop.
                Update4_0.AddParameter(selectCommand, "@RootFolderId", null, DbType.Int32, null);
                Update4_0.AddParameter(selectCommand, "@Path", null, DbType.String, 255);
                Update4_0.AddParameter(selectCommand, "@Inherit", null, DbType.Boolean, null);

                insertCommand.CommandText = @"
                        INSERT INTO [AccessControlEntry]
                                    ([AccessControlListId],
                                    [UserId],
                                    [GroupId],
                                    [LimitDiskUsage],
                                    [QuotaSize],
                                    [QuotaUnit],
                                    [AllowedFileTypes],
                                    [DeniedFileTypes],
                                    [RestrictFileTypes],
                                    [AllowedPermissions],
                                    [DeniedPermissions],
                                    [AllowedNotifications],
                                    [DeniedNotifications])
                        VALUES      (@AccessControlListId,
                                        @UserId,
                                        @GroupId,
                                        @LimitDiskUsage,
                                        @QuotaSize,
                                        @QuotaUnit,
                                        @AllowedFileTypes,
                                        @DeniedFileTypes,
                                        @RestrictFileTypes,
                                        @AllowedPermissions,
                                        @DeniedPermissions,
                                        @AllowedNotifications,
                                        @DeniedNotifications)
                    ";
                // This set of parameters mirrors the column list above one to one, and each is
                // given a new value for every entry inserted.
                Update4_0.AddParameter(insertCommand, "@AccessControlListId", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@UserId", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@GroupId", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@LimitDiskUsage", null, DbType.Boolean, null);
                Update4_0.AddParameter(insertCommand, "@QuotaSize", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@QuotaUnit", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@AllowedFileTypes", null, DbType.String, 255);
                Update4_0.AddParameter(insertCommand, "@DeniedFileTypes", null, DbType.String, 255);
                Update4_0.AddParameter(insertCommand, "@RestrictFileTypes", null, DbType.Boolean, null);
                Update4_0.AddParameter(insertCommand, "@AllowedPermissions", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@DeniedPermissions", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@AllowedNotifications", null, DbType.Int32, null);
                Update4_0.AddParameter(insertCommand, "@DeniedNotifications", null, DbType.Int32, null);

                // Lists are written one by one, and each list row is inserted before any of its
                // entries. This satisfies FK_AccessControlEntry_AccessControlList, which the batch
                // created.
                foreach (var newAccessControlList in newAccessControlLists.Values)
                {
                    // First insert the current AccessControlList and get newly created AccessControlListId
                    selectCommand.Parameters["@RootFolderId"].Value = newAccessControlList.RootFolderId;
                    selectCommand.Parameters["@Path"].Value = newAccessControlList.Path;
                    selectCommand.Parameters["@Inherit"].Value = newAccessControlList.Inherit;
                    // Convert.ToInt32 accepts whichever numeric type the provider returns for
                    // @@IDENTITY and turns it into the int id stored in each entry.
                    int newAccessControlListId = Convert.ToInt32(selectCommand.ExecuteScalar());

                    foreach (var newAccessControlEntry in newAccessControlList.AccessControlEntries)
                    {
                        // Then insert all AccessControlEntries of the current AccessControlList one by one
                        insertCommand.Parameters["@AccessControlListId"].Value = newAccessControlListId;
                        // The cast to object boxes the nullable value, so a missing user or group
                        // becomes null and is then sent as DBNull.Value.
                        insertCommand.Parameters["@UserId"].Value = (object)newAccessControlEntry.UserId ?? DBNull.Value;
                        insertCommand.Parameters["@GroupId"].Value = (object)newAccessControlEntry.GroupId ?? DBNull.Value;
                        insertCommand.Parameters["@LimitDiskUsage"].Value = (object)newAccessControlEntry.LimitDiskUsage ?? DBNull.Value;
                        insertCommand.Parameters["@QuotaSize"].Value = (object)newAccessControlEntry.QuotaSize ?? DBNull.Value;
                        insertCommand.Parameters["@QuotaUnit"].Value = (object)newAccessControlEntry.QuotaUnit ?? DBNull.Value;
                        insertCommand.Parameters["@AllowedFileTypes"].Value = (object)newAccessControlEntry.AllowedFileTypes ?? DBNull.Value;
                        insertCommand.Parameters["@DeniedFileTypes"].Value = (object)newAccessControlEntry.DeniedFileTypes ?? DBNull.Value;
                        // RestrictFileTypes was set on every path above; the null guard matches
                        // the nullable type.
                        insertCommand.Parameters["@RestrictFileTypes"].Value = (object)newAccessControlEntry.RestrictFileTypes ?? DBNull.Value;
                        // The flag enums are stored as their integer sum, for example
                        // Traverse|List is written as 3.
                        insertCommand.Parameters["@AllowedPermissions"].Value = (int)newAccessControlEntry.AllowedPermissions;
                        insertCommand.Parameters["@DeniedPermissions"].Value = (int)newAccessControlEntry.DeniedPermissions;
                        insertCommand.Parameters["@AllowedNotifications"].Value = (int)newAccessControlEntry.AllowedNotifications;
                        insertCommand.Parameters["@DeniedNotifications"].Value = (int)newAccessControlEntry.DeniedNotifications;
                        insertCommand.ExecuteNonQuery();
                    }
                }

                // Both commands are cleared, so the reused selectCommand carries no parameters
                // into the plain batch that follows.
                selectCommand.Parameters.Clear();
                insertCommand.Parameters.Clear();

                // Each value is updated before its column is made NOT NULL. IsOldType is set to 1
                // first, and ForceSave has its NULLs replaced first.
                selectCommand.CommandText = @"
                        UPDATE [RootFolder] SET [Name] = REPLACE(REPLACE([Name], '/', '-'), '\', '-');
                        UPDATE [PublicLink] SET [Path] = '/' + [Path];
                        UPDATE [PublicLink] SET [IsOldType] = 1;
                        ALTER TABLE [PublicLink] ALTER COLUMN [IsOldType] [bit] NOT NULL;
                        UPDATE [PublicLink] SET [ForceSave] = [ForceSave] ^ 1 WHERE [ForceSave] IS NOT NULL;
                        UPDATE [PublicLink] SET [ForceSave] = 1 WHERE [ForceSave] IS NULL;
                        ALTER TABLE [PublicLink] ALTER COLUMN [ForceSave] [bit] NOT NULL;
                        UPDATE [Event] SET [Type] = POWER(2, [Type]);
                        UPDATE [Setting] SET [Name] = 'SmtpHost' WHERE [Name] = 'SmtpServer';
                        UPDATE [Setting] SET [Name] = 'SmtpPort' WHERE [Name] = 'SmtpServerPort';
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('EmailDeliveryMethod', 'SmtpServer');
                        INSERT INTO [Setting] ([Name], [Value]) VALUES('EmailPickupLocation', '~/App_Data/Email');
                        UPDATE [Setting] SET [Name] = 'DatabaseVersion', [Value] = '5.0' Where [Name] = 'ApplicationVersion';
                    ";
                selectCommand.ExecuteNonQuery();
            }

            // The application key is copied to AuthenticationKey before ApplicationKey is removed.
            // Reversing these lines would lose the value.
            appSettings.Add("ApplicationVersion", "5.0");
            appSettings.Add("AuthenticationKey", appSettings["ApplicationKey"]);
            appSettings.Remove("ApplicationKey");
            appSettings.Remove("IsConfigurationCompleted");
            // The settings are saved only after the database part has finished without throwing.
            Update3_0.SaveAppSettings(appSettings);

            // Creates the folder that the EmailPickupLocation setting inserted above points to.
            Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/App_Data/Email"));

            // Each folder step below checks for existence first, so running it against a partly
            // migrated App_Data skips what is already gone.
            var appDataPath = HttpContext.Current.Server.MapPath("~/App_Data");
            var folderPath = Path.Combine(appDataPath, "languages");
            if (Directory.Exists(folderPath))
            {
                // Any error inside DeleteFolder is swallowed, so a locked file leaves part of the
                // tree behind without stopping the rest of this method.
                DeleteFolder(folderPath);
            }
            folderPath = Path.Combine(appDataPath, "ui");
            if (Directory.Exists(folderPath))
            {
                DeleteFolder(folderPath);
            }
            folderPath = Path.Combine(appDataPath, "upload");
            if (Directory.Exists(folderPath))
            {
                DeleteFolder(folderPath);
            }
            folderPath = Path.Combine(appDataPath, "database");
            if (Directory.Exists(folderPath))
            {
                // Renaming to a name that differs only in case goes through RenameFolder's
                // two-step path.
                RenameFolder(folderPath, Path.Combine(appDataPath, "Database"));
            }
            // The path is joined with a backslash, and the old file still has the name it had
            // before the rename, so it is looked up under "Database".
            folderPath = Path.Combine(appDataPath, @"Database\CreateSqlServerDB.sql");
            if (File.Exists(folderPath)) File.Delete(folderPath);

            folderPath = Path.Combine(appDataPath, @"Database\FileVista.mdb");
            if (File.Exists(folderPath))
            {
                // The .mdb file is passed to Update4_0.BackupFile with the "Old" argument whenever
                // it exists, whatever the provider.
                Update4_0.BackupFile(folderPath, "Old");
            }

            folderPath = Path.Combine(appDataPath, @"Database\FileVista.vdb4");
            // The .vdb4 file is handed on only when isVistaDB is false, so the file of the
            // provider in use is left alone.
            if (!isVistaDB && File.Exists(folderPath))
            {
                Update4_0.BackupFile(folderPath, "Old");
            }

            folderPath = Path.Combine(appDataPath, "temporary");
            if (Directory.Exists(folderPath))
            {
                // This is the same case-only rename as "database", here from "temporary" to
                // "Temporary".
                RenameFolder(folderPath, Path.Combine(appDataPath, "Temporary"));
            }
        }

        /// <summary>
        /// Builds a map from each enum member name, with an optional prefix, to its value.
        /// Enum.GetValues lists members in ascending value order, so Permissions starts with
        /// Traverse (1). Duplicate names would make Add throw.
        /// </summary>
        private static Dictionary<string, T0> GetEnumValues<T0>(string prefix = null)
        {
            var enumValues = new Dictionary<string, T0>();
            foreach (var value in Enum.GetValues(typeof(T0)))
            {
                var name = value.ToString();
                // A null prefix keeps the bare name. "NotifyOn" turns Upload into
                // "NotifyOnUpload".
                if (prefix != null) name = prefix + name;
                enumValues.Add(name, (T0)value);
            }

            return enumValues;
        }

        /// <summary>
        /// Joins the items as bracketed, comma-separated names. ["Traverse", "List"] gives
        /// "[Traverse], [List]", and an empty list gives an empty string.
        /// </summary>
        private static string CreateColumnNameList(IList list)
        {
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                var value = list[i];
                stringBuilder.Append("[");
                stringBuilder.Append(value);
                stringBuilder.Append(']');

                // A separator is added after every item except the last, so the result has no
                // trailing comma.
                if (i < list.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Deletes a folder tree bottom-up: the files first, then each subfolder recursively, then
        /// the now empty folder itself.
        /// </summary>
        private static void DeleteFolder(string folderPath)
        {
            try
            {
                foreach (var filePath in Directory.EnumerateFiles(folderPath))
                {
                    File.Delete(filePath);
                }
                // A failure in a subfolder is caught inside that recursive call, so the loop goes
                // on with the next subfolder. The final Directory.Delete of this folder then fails
                // on the leftovers, and that failure is swallowed too.
                foreach (var subfolderPath in Directory.EnumerateDirectories(folderPath))
                {
                    DeleteFolder(subfolderPath);
                }
                Directory.Delete(folderPath);
            }
            catch { }
        }

        /// <summary>
        /// Renames a folder and ignores any exception. The caller never learns whether the move
        /// happened.
        /// </summary>
        private static void RenameFolder(string folderPath, string newFolderPath)
        {
            try
            {
                // When the names differ only in case, the move goes through an intermediate name
                // with "1" appended. "database" becomes "Database1" and then "Database".
                if (folderPath.Equals(newFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.Move(folderPath, newFolderPath + "1");
                    // If this second move throws, the folder is left under the intermediate "...1"
                    // name, because the exception is swallowed.
                    Directory.Move(newFolderPath + "1", newFolderPath);
                }
                else
                {
                    Directory.Move(folderPath, newFolderPath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Holds one user or group entry of a list before insertion. The nullable fields become
        /// DBNull in the insert, and the flag fields start at 0 until checkbox bits are ORed in.
        /// </summary>
        private class AccessControlEntry
        {
            private Nullable<int> userId;
            private Nullable<int> groupId;
            private Nullable<bool> limitDiskUsage;
            private Nullable<int> quotaSize;
            private Nullable<int> quotaUnit;
            private Nullable<bool> restrictFileTypes;
            private string allowedFileTypes;
            private string deniedFileTypes;
            private Permissions allowedPermissions;
            private Permissions deniedPermissions;
            private Notifications allowedNotifications;
            private Notifications deniedNotifications;
            public Nullable<int> UserId
            {
                get
                {
                    return userId;
                }
                set
                {
                    userId = value;
                }
            }
            public Nullable<int> GroupId
            {
                get
                {
                    return groupId;
                }
                set
                {
                    groupId = value;
                }
            }
            public Nullable<bool> LimitDiskUsage
            {
                get
                {
                    return limitDiskUsage;
                }
                set
                {
                    limitDiskUsage = value;
                }
            }
            public Nullable<int> QuotaSize
            {
                get
                {
                    return quotaSize;
                }
                set
                {
                    quotaSize = value;
                }
            }
            public Nullable<int> QuotaUnit
            {
                get
                {
                    return quotaUnit;
                }
                set
                {
                    quotaUnit = value;
                }
            }
            public Nullable<bool> RestrictFileTypes
            {
                get
                {
                    return restrictFileTypes;
                }
                set
                {
                    restrictFileTypes = value;
                }
            }
            public string AllowedFileTypes
            {
                get
                {
                    return allowedFileTypes;
                }
                set
                {
                    allowedFileTypes = value;
                }
            }
            public string DeniedFileTypes
            {
                get
                {
                    return deniedFileTypes;
                }
                set
                {
                    deniedFileTypes = value;
                }
            }
            public Permissions AllowedPermissions
            {
                get
                {
                    return allowedPermissions;
                }
                set
                {
                    allowedPermissions = value;
                }
            }
            public Permissions DeniedPermissions
            {
                get
                {
                    return deniedPermissions;
                }
                set
                {
                    deniedPermissions = value;
                }
            }
            public Notifications AllowedNotifications
            {
                get
                {
                    return allowedNotifications;
                }
                set
                {
                    allowedNotifications = value;
                }
            }
            public Notifications DeniedNotifications
            {
                get
                {
                    return deniedNotifications;
                }
                set
                {
                    deniedNotifications = value;
                }
            }
        }

        /// <summary>
        /// Holds one list per root folder and path, together with the entries collected for it
        /// before they are written out.
        /// </summary>
        private class AccessControlList
        {
            private int rootFolderId;
            private string path;
            private bool inherit;
            /// <summary>
            /// The list is created empty together with the object, in Execute, before any entry is
            /// added.
            /// </summary>
            private List<AccessControlEntry> accessControlEntries;
            public int RootFolderId
            {
                get
                {
                    return rootFolderId;
                }
                set
                {
                    rootFolderId = value;
                }
            }
            public string Path
            {
                get
                {
                    return path;
                }
                set
                {
                    path = value;
                }
            }
            public bool Inherit
            {
                get
                {
                    return inherit;
                }
                set
                {
                    inherit = value;
                }
            }
            public List<AccessControlEntry> AccessControlEntries
            {
                get
                {
                    return accessControlEntries;
                }
                set
                {
                    accessControlEntries = value;
                }
            }
        }

        /// <summary>
        /// Member names double as the old boolean column names, and each value is a distinct power
        /// of two. The ticked bits can therefore be ORed into one int per entry.
        /// </summary>
        [Flags]
        private enum Permissions
        {
            Traverse = 1,
            List = 2,
            Create = 4,
            Delete = 8,
            Rename = 16,
            Edit = 32,
            Upload = 64,
            Download = 128,
            Compress = 256,
            Extract = 512,
            Cut = 1024,
            Copy = 2048,
            Paste = 4096,
            /// <summary>
            /// The name DirectLink is also an old column name. That column is read and dropped like
            /// the others, even though the table of that name is renamed PublicLink.
            /// </summary>
            DirectLink = 8192
        };

        /// <summary>
        /// With the "NotifyOn" prefix, these names match the old notification columns. Their
        /// distinct power-of-two values combine the same way as Permissions.
        /// </summary>
        [Flags]
        private enum Notifications
        {
            Failure = 1,
            Browse = 2,
            Create = 4,
            Delete = 8,
            Rename = 16,
            Copy = 32,
            Move = 64,
            Compress = 128,
            Extract = 256,
            Upload = 512,
            Download = 1024
        }
    }
}
