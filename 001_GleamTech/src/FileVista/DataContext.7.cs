using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using GleamTech.Data;
using GleamTech.Cryptography;
using GleamTech.FileSystems;
using GleamTech.FileUltimate;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        public PublicLinkModel GetPublicLink(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new PublicLinkModel { Id = x.GetInt32(), NameForUrl = x.GetString(), IsFolder = x.GetBoolean(), ForceSave = x.GetBoolean(), ExpirationTime = x.GetNullableDateTime(), HitLimit = x.GetNullableInt32(), Password = x.GetNullableString(), UrlVersion = x.GetInt32() },
                    s => s.Id, s => s.NameForUrl, s => s.IsFolder, s => s.ForceSave, s => s.ExpirationTime, s => s.HitLimit, s => s.Password, s => s.UrlVersion,
                    w => w.Id == publicLinkId).FirstOrDefault();
        }

        public PublicLinkModel GetPublicLink(int publicLinkId, string nameForUrl, int? urlVersion)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Id],
                               [RootFolder].[Name],
                               [RootFolder].[Location],
                               [PublicLink].[Path],
                               [PublicLink].[Name],
                               [PublicLink].[NameForUrl],
                               [PublicLink].[IsFolder],
                               [PublicLink].[ForceSave],
                               [PublicLink].[ExpirationTime],
                               [PublicLink].[HitLimit],
                               [PublicLink].[HitCount],
                               [PublicLink].[Password],
                               [PublicLink].[IsDisabled],
                               [PublicLink].[CreationTime]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                    ";

                // Version 1 URLs carry no usable id, so the link is matched by NameForUrl alone.
                // Every other version must match both the id and the name, so a guessed id with
                // the wrong name finds nothing.
                if (urlVersion == 1)
                {
                    command.CommandText += @"
                            WHERE  [NameForUrl] = @NameForUrl 
                        ";
                }
                else
                {
                    command.CommandText += @"
                            WHERE  [PublicLink].[Id] = @PublicLinkId 
                                   AND [NameForUrl] = @NameForUrl
                        ";

                    command.AddParameter("@PublicLinkId", (PublicLinkModel s) => s.Id, publicLinkId);
                }

                command.AddParameter("@NameForUrl", (PublicLinkModel s) => s.NameForUrl, nameForUrl);

                using (var reader = command.ExecuteOrdinalReader())
                    if (reader.Read())
                        return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _Qe), Path = reader.GetString(), Name = reader.GetString(), NameForUrl = reader.GetString(), IsFolder = reader.GetBoolean(), ForceSave = reader.GetBoolean(), ExpirationTime = reader.GetNullableDateTime(), HitLimit = reader.GetNullableInt32(), HitCount = reader.GetInt32(), Password = reader.GetNullableString(), IsDisabled = reader.GetBoolean(), CreationTime = reader.GetDateTime() };

                // Null when no link matches the given id and name combination.
                return null;
            }
        }

        public IEnumerable<PublicLinkModel> GetPublicLinks()
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Id],
                               [RootFolder].[Name],
                               [RootFolder].[Location],
                               [PublicLink].[Name],
                               [PublicLink].[IsFolder],
                               [PublicLink].[CreationTime]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                    ";

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _Qe), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        public IEnumerable<PublicLinkModel> GetPublicLinksOfGroup(int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT      [PublicLink].[Id],
                                    [User].[Name],
                                    [RootFolder].[Id],
                                    [RootFolder].[Name],
                                    [RootFolder].[Location],
                                    [PublicLink].[Name],
                                    [PublicLink].[IsFolder],
                                    [PublicLink].[CreationTime]
                        FROM        [PublicLink]
                                    INNER JOIN [User]
                                            ON [PublicLink].[UserId] = [User].[Id]
                                    INNER JOIN [RootFolder]
                                            ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                                    LEFT JOIN [UserGroup] ON
                                            @SessionUserId = [UserGroup].[UserId] AND
                                            @GroupId = [UserGroup].[GroupId]                                   
                        WHERE ([User].[GroupId]       = @GroupId AND ([UserGroup].[UserId] IS NULL OR @IsAdministrators = 1)) OR
                              ([User].[GroupId]       = @GroupManagerId AND @IsGroupManager = 1)
                ";

                command.AddParameter("@SessionUserId", (PublicLinkModel s) => s.UserId, SessionUser.Id);
                command.AddParameter("@GroupId", (PublicLinkModel s) => s.UserId, groupId);
                command.AddParameter("@GroupManagerId", (PublicLinkModel s) => s.UserId, groupManagerId);
                command.AddParameter("@AdministratorsGroupId", (PublicLinkModel s) => s.UserId, administratorsGroupId);

                command.AddParameter("@IsAdministrators", (PublicLinkModel s) => s.UserId, IsAdministrator);
                // An administrator never takes the group-manager branch; administrators are let
                // into the @GroupId branch through @IsAdministrators instead.
                command.AddParameter("@IsGroupManager", (PublicLinkModel s) => s.UserId, IsGroupManager && !IsAdministrator);

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _Qe), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        public IEnumerable<PublicLinkModel> GetPublicLinksByName(int rootFolderId, string path, string name, int? ownerId, int? groupManagerId, int? administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT      [PublicLink].[Id],
                                [User].[Name],
                                [PublicLink].[Path],
                                [PublicLink].[Name],
                                [PublicLink].[IsFolder],
                                [PublicLink].[CreationTime]
                    FROM        [PublicLink]
                                INNER JOIN [User]
                                 ON [PublicLink].[UserId] = [User].[Id]                                
                ";

                // For non-administrators this INNER JOIN keeps rows only when the session user has
                // a UserGroup row for their own group. Without that row the query returns no links
                // at all, even the user's own.
                if (!IsAdministrator)
                    command.CommandText += @"
                                INNER JOIN [UserGroup] ON
                                    @SessionUserId = [UserGroup].[UserId] AND
                                    @SessionGroupId = [UserGroup].[GroupId]
                    ";

                command.CommandText += @"                                      
                    WHERE       [PublicLink].[RootFolderId] = @RootFolderId AND
                                [PublicLink].[Path] = @Path AND
                                ([PublicLink].[Name] LIKE @Name + '.%' OR [PublicLink].[Name] = @Name)
                ";

                // Non-administrators see only their own links, links of @GroupId owners when not a
                // member through UserGroup, or links of @GroupManagerId owners when acting as a
                // group manager. Administrators get every link under the path.
                if (!IsAdministrator)
                    command.CommandText += @"
                                AND 
                                ([User].[Id] = @SessionUserId OR
                                ([User].[GroupId] = @GroupId AND [UserGroup].[UserId] IS NULL) OR
                                ([User].[GroupId] = @GroupManagerId AND @IsGroupManager = 1))
                    ";

                command.AddParameter("@RootFolderId", (PublicLinkModel s) => s.RootFolderId, rootFolderId);
                command.AddParameter("@Path", (PublicLinkModel s) => s.Path, path);
                command.AddParameter("@Name", (PublicLinkModel s) => s.Name, name);

                command.AddParameter("@IsGroupManager", (PublicLinkModel s) => s.RootFolderId, (IsGroupManager && !IsAdministrator));
                command.AddParameter("@SessionUserId", (PublicLinkModel s) => s.RootFolderId, SessionUser.Id);
                // Administrators get no UserGroup join, so the 0 is never compared against
                // anything.
                command.AddParameter("@SessionGroupId", (PublicLinkModel s) => s.RootFolderId, IsAdministrator ? 0 : SessionUser.GroupId);
                // A null ownerId makes [User].[GroupId] = NULL, which is never true, so that
                // branch drops out.
                command.AddParameter("@GroupId", (PublicLinkModel s) => s.RootFolderId, ownerId ?? (object)DBNull.Value);
                // Likewise, a null groupManagerId removes the manager branch.
                command.AddParameter("@GroupManagerId", (PublicLinkModel s) => s.RootFolderId, groupManagerId ?? (object)DBNull.Value);

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), Path = reader.GetString(), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        public int GetPublicLinkOwnerId(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new PublicLinkModel { UserId = x.GetInt32() }, s => s.UserId, w => w.Id == publicLinkId)
                    .FirstOrDefault()?.UserId ?? 0;
        }

        public void UpdatePublicLink(int publicLinkId, string nameForUrl, bool forceSave, DateTime? expirationTime, int? hitLimit, bool isDisabled)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, NameForUrl = nameForUrl, ForceSave = forceSave, ExpirationTime = expirationTime, HitLimit = hitLimit, IsDisabled = isDisabled, LastModifiedTime = DateTime.Now },
                    u => u.NameForUrl, u => u.ForceSave, u => u.ExpirationTime, u => u.HitLimit, u => u.IsDisabled, u => u.LastModifiedTime, w => w.Id);
        }

        public void UpdatePublicLink(int publicLinkId, string password)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, Password = CryptoManager.CreatePassword(password) },
                    u => u.Password, w => w.Id);
        }

        public void UpdatePublicLink(int publicLinkId, int hitCount)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, HitCount = hitCount, LastHitTime = DateTime.Now },
                    u => u.HitCount, u => u.LastHitTime, w => w.Id);
        }

        public void UpdatePublicLink(int publicLinkId, bool forceSave, DateTime? expirationTime, int? hitLimit, bool isDisabled)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, ForceSave = forceSave, ExpirationTime = expirationTime, HitLimit = hitLimit, IsDisabled = isDisabled, LastModifiedTime = DateTime.Now },
                    u => u.ForceSave, u => u.ExpirationTime, u => u.HitLimit, u => u.IsDisabled, u => u.LastModifiedTime, w => w.Id);
        }

        public void DeletePublicLink(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                Delete<PublicLinkModel>(connection, w => w.Id == publicLinkId);
        }

        public void CreateEvent(int eventType, string user, string description)
        {
            using (DbConnection connection = OpenConnection())
                Insert(connection,
                    new EventModel { Type = eventType, DateTime = DateTime.Now, User = user, Description = description.Length > 3000 ? description.Substring(0, 3000) : description },
                    i => i.Type, i => i.DateTime, i => i.User, i => i.Description);
        }

        public EventModel GetEvent(int eventId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new EventModel { Type = x.GetInt32(), DateTime = x.GetDateTime(), User = x.GetString(), Description = x.GetString() },
                    s => s.Type, s => s.DateTime, s => s.User, s => s.Description,
                    w => w.Id == eventId).FirstOrDefault();
        }

        public IEnumerable<EventModel> GetEvents(int types, string user, DateTime fromDate, DateTime toDate)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT   [Event].[Type],
                                 [Event].[DateTime],
                                 [Event].[User],
                                 [Event].[Description]
                        FROM     [Event]
                        WHERE    ([Event].[Type] & @Types <> 0) AND
                                 (@User IS NULL OR [Event].[User] = @User) AND
                                 ([Event].[DateTime] >= @FromDate) AND
                                 ([Event].[DateTime] <= @ToDate)
                        ORDER BY [Event].[DateTime] DESC
                ";

                command.AddParameter("@Types", (EventModel s) => s.Type, types);
                command.AddParameter("@User", (EventModel s) => s.User, user ?? (object)DBNull.Value);
                command.AddParameter("@FromDate", (EventModel s) => s.DateTime, fromDate);
                command.AddParameter("@ToDate", (EventModel s) => s.DateTime, toDate);

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                    {
                        int type = reader.GetInt32();
                        DateTime dateTime = reader.GetDateTime();
                        string eventUser = reader.GetString();
                        string description = reader.GetString().Trim();
                        // Long descriptions are shortened for listing. A trimmed length of 98 is
                        // kept whole, while 150 becomes 97 characters plus "...", giving 100.
                        yield return new EventModel { Type = type, DateTime = dateTime, User = eventUser, Description = description.Length < 99 ? description : description.Substring(0, 97) + "..." };
                    }
            }
        }

        public IEnumerable<EventModel> GetEventsOfGroup(int types, string user, DateTime fromDate, DateTime toDate, int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [Event].[Type],
                            [Event].[DateTime],
                            [Event].[User],
                            [Event].[Description]
                        FROM   [Event]
                            LEFT JOIN [User] ON [Event].[User] = [User].[UserName]
                            LEFT JOIN [UserGroup] ON
                                    @SessionUserId = [UserGroup].[UserId] AND
                                    @GroupId = [UserGroup].[GroupId]                               
                            WHERE ((
                                ([Event].[Type] & @Types <> 0) AND
                                ([Event].[User] = @User) AND
                                ([Event].[DateTime] >= @FromDate) AND
                                ([Event].[DateTime] <= @ToDate) AND
                                ([User].[GroupId]       = @GroupId AND ([UserGroup].[UserId] IS NULL OR @IsAdministrators = 1))
                            )
                           OR (
                                ([Event].[Type] & @Types <> 0) AND
                                ([Event].[User] = @User) AND
                                ([Event].[DateTime] >= @FromDate) AND
                                ([Event].[DateTime] <= @ToDate) AND
                                ([User].[GroupId]       = @GroupManagerId AND @IsGroupManager = 1)
                            ))
                ";

                command.AddParameter("@SessionUserId", (EventModel s) => s.Type, SessionUser.Id);
                command.AddParameter("@Types", (EventModel s) => s.Type, types);
                command.AddParameter("@User", (EventModel s) => s.User, user);
                command.AddParameter("@FromDate", (EventModel s) => s.DateTime, fromDate);
                command.AddParameter("@ToDate", (EventModel s) => s.DateTime, toDate);
                command.AddParameter("@GroupId", (EventModel s) => s.Type, groupId);
                command.AddParameter("@GroupManagerId", (EventModel s) => s.Type, groupManagerId);
                command.AddParameter("@AdministratorsGroupId", (EventModel s) => s.Type, administratorsGroupId);

                command.AddParameter("@IsAdministrators", (EventModel s) => s.Type, IsAdministrator);
                // Keeps administrators out of the manager branch, as in GetPublicLinksOfGroup.
                command.AddParameter("@IsGroupManager", (EventModel s) => s.Type, IsGroupManager && !IsAdministrator);

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                    {
                        int type = reader.GetInt32();
                        DateTime dateTime = reader.GetDateTime();
                        string eventUser = reader.GetString();
                        string description = reader.GetString().Trim();
                        // Same 97 + "..." shortening as GetEvents.
                        yield return new EventModel { Type = type, DateTime = dateTime, User = eventUser, Description = description.Length < 99 ? description : description.Substring(0, 97) + "..." };
                    }
            }
        }

        public int GetNumberOfEvents()
        {
            using (DbConnection connection = OpenConnection())
                return SelectCount<EventModel>(connection,
                    c => c.Id);
        }
    }
}
