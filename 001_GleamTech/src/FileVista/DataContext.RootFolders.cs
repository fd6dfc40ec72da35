/*
 * Stores and reads root folders and their access control lists through the DbProvider helpers,
 * each public method opening its own connection and disposing it before it returns. Updates
 * replace permissions in a fixed order: access control entries are deleted first, then the
 * AccessControlList rows they join to through AccessControlListId, then new lists are inserted.
 * Root-level lookups match only lists whose Path equals AccessControlListModel.RootPath.
 * UpdateRootFolder uses the shared _encryptionKey field to turn a parsed Location into its secured
 * string before it is written.
 */
namespace GleamTech.FileVista
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using GleamTech.Data;
    using GleamTech.FileVista.Models;
    using GleamTech.FileSystems;
    
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Counts the Id values of rows whose Name equals name and returns true for any count above
        /// zero, so two rows with the same name still give true.
        /// </summary>
        public bool RootFolderExists(string name)
        {
            // The connection lives only for this call; the using block disposes it once the count
            // has been read.
            using (DbConnection connection = OpenConnection())
                return SelectCount<RootFolderModel>(connection,
                    c => c.Id, w => w.Name == name) > 0;
        }

        /// <summary>
        /// Rewrites a root folder's description and timestamp, optionally its location, and then
        /// replaces all of its access control lists with the given ones.
        /// </summary>
        public void UpdateRootFolder(int rootFolderId, string location, string description,
            IEnumerable<AccessControlListModel> accessControlLists)
        {
            using (DbConnection connection = OpenConnection())
            {
                // A null location leaves the stored Location column as it is, because only the
                // columns named by the u => selectors are written; the Location property of the
                // model is ignored here.
                if (location is null)
                {
                    Update<RootFolderModel>(connection, new RootFolderModel
                    {
                        Description = description,
                        LastModifiedTime = DateTime.Now
                    }, u => u.Description, u => u.LastModifiedTime, w => w.Id == rootFolderId);
                }
                else
                {
                    // The location text is parsed and then stored in its secured form, made with
                    // _encryptionKey, rather than as the raw input string.
                    Update<RootFolderModel>(connection, new RootFolderModel
                    {
                        Location = Location.Parse(location).ToSecuredString(_encryptionKey),
                        Description = description,
                        LastModifiedTime = DateTime.Now
                    }, u => u.Location, u => u.Description, u => u.LastModifiedTime, w => w.Id == rootFolderId);
                }

                // Entries go before the lists they join to through AccessControlListId, so no
                // entry is left pointing at a deleted list Id.
                DeleteAccessControlEntries(connection, rootFolderId);
                Delete<AccessControlListModel>(connection, w => w.RootFolderId == rootFolderId);
                // The final argument is false here and true in UpdateRootFolderOfGroup.
                InsertAccessControlLists(connection, rootFolderId, accessControlLists, false);
            }
        }

        /// <summary>
        /// Narrower update: it bumps the folder's LastModifiedTime and replaces entries scoped by
        /// the three group ids, but unlike UpdateRootFolder it never deletes AccessControlList rows
        /// or changes description or location.
        /// </summary>
        public void UpdateRootFolderOfGroup(int rootFolderId, IEnumerable<AccessControlListModel> accessControlLists,
            int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            {
                // Only LastModifiedTime is written; every other column of the folder row is left
                // unchanged.
                Update<RootFolderModel>(connection, new RootFolderModel
                {
                    LastModifiedTime = DateTime.Now
                }, u => u.LastModifiedTime, w => w.Id == rootFolderId);

                // The group, group manager and administrators group ids are passed on to decide
                // which entries of this root folder are removed.
                DeleteAccessControlEntriesOfGroup(connection, rootFolderId, groupId, groupManagerId, 
                    administratorsGroupId);
                DeleteAccessControlEntriesOfGroup(connection, rootFolderId, groupId, groupManagerId, administratorsGroupId);
                // Inserts the caller's lists after the removal above has run, on the same
                // connection.
                InsertAccessControlLists(connection, rootFolderId, accessControlLists, true);
            }
        }

        /// <summary>
        /// Writes only the Name column; LastModifiedTime is not touched, unlike the two update
        /// methods, and no uniqueness check is made here.
        /// </summary>
        public void RenameRootFolder(int rootFolderId, string newName)
        {
            using (DbConnection connection = OpenConnection())
            {
                Update<RootFolderModel>(connection, new RootFolderModel
                {
                    Name = newName
                }, u => u.Name, w => w.Id == rootFolderId);
            }
        }

        /// <summary>
        /// Removes a root folder and everything keyed on its id, dependent rows first and the
        /// folder row last.
        /// </summary>
        public void DeleteRootFolder(int rootFolderId)
        {
            using (DbConnection connection = OpenConnection())
            {
                // Entries must go before the lists that hold their AccessControlListId, just as in
                // UpdateRootFolder.
                DeleteAccessControlEntries(connection, rootFolderId);
                Delete<AccessControlListModel>(connection, w => w.RootFolderId == rootFolderId); ;
                // Public links for this root folder are removed too, so none remains that names a
                // deleted folder id.
                Delete<PublicLinkModel>(connection, w => w.RootFolderId == rootFolderId);
                
                Delete<RootFolderModel>(connection, w => w.Id == rootFolderId);
            }
        }

        /// <summary>
        /// Lists the root-level entry of every group on the root folder, with each group's name.
        /// Only entries whose list Path equals AccessControlListModel.RootPath are returned.
        /// </summary>
        public IEnumerable<AccessControlEntryModel> GetAccessControlEntries(int rootFolderId)
        {
            // The inner join to Group drops any entry whose GroupId has no Group row, so such
            // entries never appear in the results.
            const string selectSql = @"
                        SELECT [AccessControlEntry].[GroupId],
                               [AccessControlEntry].[LimitDiskUsage],
                               [AccessControlEntry].[QuotaSize],
                               [AccessControlEntry].[QuotaUnit],
                               [AccessControlEntry].[RestrictFileTypes],
                               [AccessControlEntry].[AllowedFileTypes],
                               [AccessControlEntry].[DeniedFileTypes],
                               [AccessControlEntry].[AllowedPermissions],
                               [AccessControlEntry].[DeniedPermissions],
                               [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [Group].[Name]
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               INNER JOIN [Group]
                                       ON [AccessControlEntry].[GroupId] = [Group].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId AND [AccessControlList].[Path] = @Root
                    ";

            // Because the method uses yield return, the connection is opened only when enumeration
            // starts and stays open until the caller finishes or disposes the enumerator.
            using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = selectSql;

                    // The parameter type is taken from the RootFolderId property of
                    // AccessControlListModel, not from the int argument alone.
                    command.AddParameter<AccessControlListModel>("@RootFolderId", r => r.RootFolderId, rootFolderId);
                    command.AddParameter("@Root", AccessControlListModel.RootPath);

                    // The getters below take no column index, so the property assignments must
                    // stay in the same order as the SELECT list; reordering either one shifts
                    // every value.
                    using (var reader = command.ExecuteOrdinalReader())
                        while (reader.Read())
                        {
                            // GroupModel is filled with Name only; its other properties keep their
                            // defaults.
                            yield return
                                new AccessControlEntryModel
                                {
                                    GroupId = reader.GetNullableInt32(),
                                    LimitDiskUsage = reader.GetNullableBoolean(),
                                    QuotaSize = reader.GetNullableInt32(),
                                    QuotaUnit = reader.GetNullableInt32(),
                                    RestrictFileTypes = reader.GetNullableBoolean(),
                                    AllowedFileTypes = reader.GetNullableString(),
                                    DeniedFileTypes = reader.GetNullableString(),
                                    AllowedPermissions = reader.GetInt32(),
                                    DeniedPermissions = reader.GetInt32(),
                                    AllowedNotifications = reader.GetInt32(),
                                    DeniedNotifications = reader.GetInt32(),
                                    GroupModel = new GroupModel
                                    {
                                        Name = reader.GetString()
                                    }
                                };
                        }
                }
        }

        /// <summary>
        /// Same columns and joins as GetAccessControlEntries, filtered further to one group; it
        /// returns the first matching row, or null.
        /// </summary>
        public AccessControlEntryModel GetRootAccessControlEntryOfGroup(int rootFolderId, int groupId)
        {
            const string selectSql = @"
                        SELECT [AccessControlEntry].[GroupId],
                               [AccessControlEntry].[LimitDiskUsage],
                               [AccessControlEntry].[QuotaSize],
                               [AccessControlEntry].[QuotaUnit],
                               [AccessControlEntry].[RestrictFileTypes],
                               [AccessControlEntry].[AllowedFileTypes],
                               [AccessControlEntry].[DeniedFileTypes],
                               [AccessControlEntry].[AllowedPermissions],
                               [AccessControlEntry].[DeniedPermissions],
                               [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [Group].[Name]
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               INNER JOIN [Group]
                                       ON [AccessControlEntry].[GroupId] = [Group].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId
                               AND [AccessControlList].[Path] = @Root
                               AND [AccessControlEntry].[GroupId] = @GroupId
                    ";

            using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = selectSql;

                    command.AddParameter<AccessControlListModel>("@RootFolderId", r => r.RootFolderId, rootFolderId);
                    command.AddParameter("@Root", AccessControlListModel.RootPath);
                    // GroupId is typed from the AccessControlEntryModel property, while
                    // RootFolderId above is typed from AccessControlListModel.
                    command.AddParameter<AccessControlEntryModel>("@GroupId", r => r.GroupId, groupId);

                    using (var reader = command.ExecuteOrdinalReader())
                        if (reader.Read())
                        {
                            // Only the first row is read; if several lists match, the others are
                            // ignored.
                            return
                                new AccessControlEntryModel
                                {
                                    GroupId = reader.GetNullableInt32(),
                                    LimitDiskUsage = reader.GetNullableBoolean(),
                                    QuotaSize = reader.GetNullableInt32(),
                                    QuotaUnit = reader.GetNullableInt32(),
                                    RestrictFileTypes = reader.GetNullableBoolean(),
                                    AllowedFileTypes = reader.GetNullableString(),
                                    DeniedFileTypes = reader.GetNullableString(),
                                    AllowedPermissions = reader.GetInt32(),
                                    DeniedPermissions = reader.GetInt32(),
                                    AllowedNotifications = reader.GetInt32(),
                                    DeniedNotifications = reader.GetInt32(),
                                    GroupModel = new GroupModel
                                    {
                                        Name = reader.GetString()
                                    }
                                };
                        }

                    // Reached when the query returns no row, for example when the group has no
                    // root-level entry or its Group row is missing.
                    return null;
                }
        }

        /// <summary>
        /// Returns true when at least one root-level entry for the group exists on the folder;
        /// unlike the two readers, it does not join Group, so a missing Group row does not hide the
        /// entry.
        /// </summary>
        public bool AccessControlOfGroupExists(int rootFolderId, int groupId)
        {
            const string selectSql = @"
                        SELECT COUNT([AccessControlEntry].[GroupId])
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId 
                                AND [AccessControlList].[Path] = @Root
                                AND [AccessControlEntry].[GroupId] = @GroupId
                    ";

            using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = selectSql;

                    command.AddParameter<AccessControlListModel>("@RootFolderId", r => r.RootFolderId, rootFolderId);
                    command.AddParameter("@Root", AccessControlListModel.RootPath);
                    command.AddParameter<AccessControlEntryModel>("@GroupId", r => r.GroupId, groupId);

                    // COUNT returns a single value, read here without a data reader.
                    var result = command.ExecuteScalar();

                    // A DBNull result is treated as 0; otherwise the count is converted, so a
                    // count of 2 gives 2 > 0, which is true, and 0 gives false.
                    return (result != DBNull.Value ? Convert.ToInt32(result) : 0) > 0;
                }
        }
    }
}
