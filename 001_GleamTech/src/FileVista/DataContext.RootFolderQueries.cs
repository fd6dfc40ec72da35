/*
 * Reads settings, root folders and public links from the database, each as a lazily enumerated
 * sequence. Every method opens its own connection inside an iterator. No connection is opened
 * until the caller starts enumerating, and it is closed when enumeration ends or the enumerator is
 * disposed. Two methods hand the mapping to the generic Select helper along with column lambdas.
 * The other two build SQL by hand and read rows through an ordinal reader whose getters take no
 * index, so each object initializer must list properties in the same order as the SELECT columns.
 */
using GleamTech.Data;
using System.Collections.Generic;
using System.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Yields every setting as a name/value pair; the lambdas after the mapper give the columns
        /// in the order the mapper reads them, Name then Value.
        /// </summary>
        public IEnumerable<SettingModel> GetSettings()
        {
            using (var connection = OpenConnection())
            {
                var settings = Select<SettingModel>(
                    connection,
                    reader => new SettingModel
                    {
                        Name = reader.GetString(),
                        Value = reader.GetString()
                    },
                    s => s.Name,
                    s => s.Value);

                // Re-yielding inside the using keeps the connection open until the caller finishes
                // enumerating, rather than closing it when the method returns.
                foreach (var setting in settings)
                    yield return setting;
            }
        }

        /// <summary>
        /// Returns only root folders whose access control list at the root path has an entry for
        /// the given group; a folder with no such entry for the group is left out.
        /// </summary>
        public IEnumerable<RootFolderModel> GetRootFoldersByGroup(int groupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [RootFolder].[Id],
                               [RootFolder].[Name],
                               [RootFolder].[Description],
                               [RootFolder].[CreationTime],
                               [RootFolder].[LastModifiedTime]
                        FROM   [RootFolder]
                               INNER JOIN [AccessControlList]
                                       ON [RootFolder].[Id] = [AccessControlList].[RootFolderId]
                               INNER JOIN [AccessControlEntry]
                                       ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
                        WHERE  [AccessControlList].[Path] = @Root
                               AND [AccessControlEntry].[GroupId] = @GroupId 
                    ";
                // Restricts the join to lists on the root path, so entries on subpaths of a folder
                // do not make it appear here.
                command.AddParameter("@Root", AccessControlListModel.RootPath, DbType.String, 0);
                command.AddParameter<MembershipModel>("@GroupId", o => o.GroupId, groupId);

                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        // Location is not selected by this query, so it is set to an empty string
                        // rather than left null.
                        yield return new RootFolderModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            Description = reader.GetString(),
                            Location = string.Empty,
                            CreationTime = reader.GetDateTime(),
                            LastModifiedTime = reader.GetNullableDateTime()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Returns all root folders regardless of group, and unlike the group-filtered query it
        /// fills Location from the database.
        /// </summary>
        public IEnumerable<RootFolderModel> GetRootFolders()
        {
            using (var connection = OpenConnection())
            {
                // Lambdas list the columns in reader order for the _SelectRootFolder mapper, so their order must
                // match how _SelectRootFolder reads values.
                var rootFolders = Select<RootFolderModel>(
                    connection,
                    _SelectRootFolder,
                    s => s.Id,
                    s => s.Name,
                    s => s.Description,
                    s => s.Location,
                    s => s.CreationTime,
                    s => s.LastModifiedTime);

                foreach (var rootFolder in rootFolders)
                    yield return rootFolder;
            }
        }

        /// <summary>
        /// Returns links created by members of the group when the creator either is not a group
        /// manager there or is the given manager, and is not in the administrators group. For
        /// example, with group 3 and manager 7, links by an ordinary member 12 are returned and
        /// links by another manager 9 of group 3 are not. Links by 12 are dropped if 12 also
        /// belongs to the administrators group.
        /// </summary>
        public IEnumerable<PublicLinkModel> GetPublicLinksByGroupManager(int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Name],
                               [PublicLink].[Path],
                               [PublicLink].[Name],
                               [PublicLink].[NameForUrl],
                               [PublicLink].[ExpirationTime],
                               [PublicLink].[HitLimit],
                               [PublicLink].[HitCount],
                               [PublicLink].[LastHitTime],
                               [PublicLink].[CreationTime],
                               [PublicLink].[LastModifiedTime],
                               [PublicLink].[UrlVersion]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                               INNER JOIN [Membership]
                                       ON [User].[Id] = [Membership].[UserId]
                        WHERE  [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                     OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";
                command.AddParameter<MembershipModel>("@GroupId", o => o.GroupId, groupId);
                // The manager id is compared with Membership.UserId, so callers pass a user id
                // here.
                command.AddParameter<MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId);
                command.AddParameter<MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId);

                // Nullable getters are used for the expiration time, hit limit, last hit time,
                // last modified time and URL version. The other columns are read with non-nullable
                // getters.
                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        // User name and root folder name come from inner joins, so a link without
                        // a matching user or root folder row is not returned.
                        yield return new PublicLinkModel
                        {
                            Id = reader.GetInt32(),
                            UserName = reader.GetString(),
                            RootFolderName = reader.GetString(),
                            Path = reader.GetString(),
                            Name = reader.GetString(),
                            NameForUrl = reader.GetString(),
                            ExpirationTime = reader.GetNullableDateTime(),
                            HitLimit = reader.GetNullableInt32(),
                            HitCount = reader.GetInt32(),
                            LastHitTime = reader.GetNullableDateTime(),
                            CreationTime = reader.GetDateTime(),
                            LastModifiedTime = reader.GetNullableDateTime(),
                            UrlVersion = reader.GetNullableInt32()
                        };
                    }
                }
            }
        }
    }
}
