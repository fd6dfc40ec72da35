/*
 * Keeps access control data for root folders in step with the database. It adds lists and their
 * entries, deletes entries for a whole root folder or only for a group's members, removes
 * inheriting lists left without entries, and stores public links. The insert method reuses an
 * existing list row for the same root folder and path only in group mode; otherwise it adds a new
 * list row each time. The private methods work on a connection the caller opens and leave it open.
 * CreatePublicLink opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GleamTech.Cryptography;
using GleamTech.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Writes each list and then all of its entries, so every entry points at the list row just
        /// found or created.
        /// </summary>
        private void InsertAccessControlLists(DbConnection connection,
            int rootFolderId,
            IEnumerable<AccessControlListModel> accessControlLists,
            bool forGroup = false)
        {
            foreach (var accessControlList in accessControlLists)
            {
                // Zero means no list row is known yet. The group lookup may replace it with an
                // existing row's id; otherwise a new row is inserted.
                var accessControlListId = 0;

                if (forGroup)
                {
                    // Only Id, RootFolderId and Path are requested. The match on root folder and
                    // path is then done by FirstOrDefault over the returned rows. The path test
                    // uses string equality, so a path that differs only in letter case counts as a
                    // different list.
                    var existingAccessControlList = Select<AccessControlListModel>(connection, s => new
                        { s.Id, s.RootFolderId, s.Path })
                        .FirstOrDefault(w => w.RootFolderId == rootFolderId && w.Path == accessControlList.Path);

                    if (existingAccessControlList != null)
                        accessControlListId = existingAccessControlList.Id;
                }

                if (accessControlListId == 0)
                {
                    // Only RootFolderId, Path and Inherit are written, and the new id is kept for
                    // the entries. When group mode reuses an existing row, that row's Inherit
                    // value is left unchanged.
                    accessControlListId = Insert(connection, new AccessControlListModel
                    {
                        RootFolderId = rootFolderId,
                        Path = accessControlList.Path,
                        Inherit = accessControlList.Inherit,
                    }, i => i.RootFolderId, i => i.Path, i => i.Inherit);
                }

                // Entries are inserted without checking for ones already present. Callers usually
                // clear old entries first with one of the delete methods, or rows would be
                // duplicated.
                foreach (var accessControlEntry in accessControlList.AccessControlEntryModels)
                {
                    Insert(connection, new AccessControlEntryModel
                    {
                        AccessControlListId = accessControlListId,
                        UserId = accessControlEntry.UserId,
                        GroupId = accessControlEntry.GroupId,
                        LimitDiskUsage = accessControlEntry.LimitDiskUsage,
                        QuotaSize = accessControlEntry.QuotaSize,
                        QuotaUnit = accessControlEntry.QuotaUnit,
                        RestrictFileTypes = accessControlEntry.RestrictFileTypes,
                        AllowedFileTypes = accessControlEntry.AllowedFileTypes,
                        DeniedFileTypes = accessControlEntry.DeniedFileTypes,
                        AllowedPermissions = accessControlEntry.AllowedPermissions,
                        DeniedPermissions = accessControlEntry.DeniedPermissions,
                        AllowedNotifications = accessControlEntry.AllowedNotifications,
                        DeniedNotifications = accessControlEntry.DeniedNotifications
                    }, i => i.AccessControlListId, i => i.UserId, i => i.GroupId, i => i.LimitDiskUsage,
                        i => i.QuotaSize, i => i.QuotaUnit, i => i.RestrictFileTypes, i => i.AllowedFileTypes,
                        i => i.DeniedFileTypes, i => i.AllowedPermissions, i => i.DeniedPermissions,
                        i => i.AllowedNotifications, i => i.DeniedNotifications);
                }
            }
        }

        /// <summary>
        /// The LEFT JOIN with the IS NULL test keeps only lists that have no entry at all. Of
        /// those, only lists with Inherit = 1 are deleted; a non-inheriting list is kept even when
        /// empty. This removes lists whose entries the delete methods below have cleared.
        /// </summary>
        private void DeleteUnusedAccessControlLists(DbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        DELETE [AccessControlList]
                        FROM   [AccessControlList]
                               LEFT JOIN [AccessControlEntry]
                                      ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
                        WHERE  [AccessControlList].[Inherit] = 1
                               AND [AccessControlEntry].[AccessControlListId] IS NULL
                    ";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every entry of every list under the root folder but leaves the list rows in
        /// place.
        /// </summary>
        private void DeleteAccessControlEntries(DbConnection connection, int rootFolderId)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        DELETE [AccessControlEntry]
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId 
                    ";

                command.AddParameter<AccessControlListModel>("@RootFolderId", o => o.RootFolderId, rootFolderId);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears the per-user entries of one group's members so that the group's lists can be
        /// written again.
        /// </summary>
        private void DeleteAccessControlEntriesOfGroup(DbConnection connection, int rootFolderId, int groupId,
            int groupManagerId, int administratorsGroupId)
        {
            using (var command = connection.CreateCommand())
            {
                // The inner join on User drops entries with no UserId, so group-level entries are
                // never removed here. For example: a plain member's entries are deleted. The
                // entries of a different manager of the group are kept. The entries of the member
                // whose id is groupManagerId are deleted. Anyone who is also in the administrators
                // group is kept regardless.
                command.CommandText = @"
                        DELETE [AccessControlEntry]
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               INNER JOIN [User]
                                       ON [AccessControlEntry].[UserId] = [User].[Id]
                               INNER JOIN [Membership]
                                       ON [User].[Id] = [Membership].[UserId]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId 
                               AND [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                      OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";

                // Each parameter is typed from the named model property, with the value passed in.
                command.AddParameter<AccessControlListModel>("@RootFolderId", o => o.RootFolderId, rootFolderId);
                command.AddParameter<MembershipModel>("@GroupId", o => o.GroupId, groupId);
                command.AddParameter<MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId);
                command.AddParameter<MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens its own connection and returns the id that Insert gives the new link row. The
        /// password is stored as the output of CryptoManager.CreatePassword, not as passed in. The
        /// link starts enabled with a hit count of zero. CreationTime is local time, not UTC.
        /// </summary>
        public int CreatePublicLink(int userId, int rootFolderId, string path, string name, string nameForUrl,
            bool isFolder, bool forceSave, DateTime? expirationTime, int? hitLimit, string password)
        {
            using (var connection = OpenConnection())
            {
                return Insert(connection, new PublicLinkModel
                    {
                        UserId = userId,
                        RootFolderId = rootFolderId,
                        Path = path,
                        Name = name,
                        NameForUrl = nameForUrl,
                        IsFolder = isFolder,
                        ForceSave = forceSave,
                        ExpirationTime = expirationTime,
                        HitLimit = hitLimit,
                        HitCount = 0,
                        Password = CryptoManager.CreatePassword(password),
                        IsDisabled = false,
                        CreationTime = DateTime.Now
                    }, i => i.UserId, i => i.RootFolderId, i => i.Path, i => i.Name, i => i.NameForUrl, i => i.IsFolder,
                    i => i.ForceSave, i => i.ExpirationTime, i => i.HitLimit, i => i.HitCount, i => i.Password,
                    i => i.IsDisabled, i => i.CreationTime);
            }
        }
    }
}
