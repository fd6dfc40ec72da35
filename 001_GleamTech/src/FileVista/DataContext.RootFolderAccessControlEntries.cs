using System.Collections.Generic;
using GleamTech.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Lists every entry on one root folder, of users and of groups, on every path, with the path,
        /// its inherit flag and the user's or group's name: what the root folder dialog shows and
        /// AccessControlSerializer.Serialize writes. (GetAccessControlEntries lists only the groups'
        /// entries on the root path and leaves the list and the user unset.)
        /// </summary>
        public IEnumerable<AccessControlEntryModel> GetAccessControlEntriesOfRootFolder(int rootFolderId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [AccessControlEntry].[UserId],
                               [AccessControlEntry].[GroupId],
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
                               [AccessControlList].[Path],
                               [AccessControlList].[Inherit],
                               [User].[Name],
                               [Group].[Name]
                        FROM   [AccessControlList]
                               LEFT JOIN [AccessControlEntry]
                                      ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               LEFT JOIN [User]
                                      ON [AccessControlEntry].[UserId] = [User].[Id]
                               LEFT JOIN [Group]
                                      ON [AccessControlEntry].[GroupId] = [Group].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId
                    ";

                command.AddParameter<AccessControlListModel>("@RootFolderId", r => r.RootFolderId, rootFolderId);

                // A list without entries (one that only stops inheriting) gives a row whose entry
                // columns are null: an entry with neither a user nor a group, which Serialize writes
                // as its list alone.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                    {
                        var userId = reader.GetNullableInt32();
                        var groupId = reader.GetNullableInt32();
                        var entry = new AccessControlEntryModel
                        {
                            UserId = userId,
                            GroupId = groupId,
                            LimitDiskUsage = reader.GetNullableBoolean(),
                            QuotaSize = reader.GetNullableInt32(),
                            QuotaUnit = reader.GetNullableInt32(),
                            RestrictFileTypes = reader.GetNullableBoolean(),
                            AllowedFileTypes = reader.GetNullableString(),
                            DeniedFileTypes = reader.GetNullableString(),
                            AllowedPermissions = reader.GetNullableInt32() ?? 0,
                            DeniedPermissions = reader.GetNullableInt32() ?? 0,
                            AllowedNotifications = reader.GetNullableInt32() ?? 0,
                            DeniedNotifications = reader.GetNullableInt32() ?? 0,
                            ParentAccessControlListModel = new AccessControlListModel
                            {
                                Path = reader.GetString(),
                                Inherit = reader.GetBoolean()
                            }
                        };
                        entry.UserModel = new UserModel { Name = reader.GetNullableString() };
                        entry.GroupModel = new GroupModel { Name = reader.GetNullableString() };
                        yield return entry;
                    }
            }
        }
    }
}
