// DataContext methods of other reconstructions, kept verbatim. This file is left out of the build
// (GleamTech.FileVista.csproj): each method does a job that another copy in the build does, and uses
// tables, columns or members that the schema or the code does not have. Above each: where it was
// and which copy is built instead. Their usings were those of the file named.

namespace GleamTech.FileVista
{
    public partial class DataContext
    {
        // DataContext.cs: GetSettings of DataContext.RootFolderQueries.cs is built: this one selects [Setting].[Id], which is not a column
        /// <summary>
        /// The method is an iterator, so the connection opens only when enumeration starts and
        /// stays open until the caller finishes or disposes the enumerator; nothing runs if the
        /// result is never enumerated.
        /// </summary>
        public IEnumerable<SettingModel> GetSettings()
        {
            // The iterator body runs only on the first MoveNext, and both using blocks are
            // disposed either when the loop below ends or when the caller disposes the enumerator
            // early, for example after First() or a break in a foreach.
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                // ORDER BY [Id], [Name] fixes the order of the yielded settings. [Name] only
                // separates rows that share an Id.
                command.CommandText = @"
                    SELECT [Id],
                           [Name],
                           [Value]
                    FROM   [Setting]
                    ORDER  BY [Id], [Name]
                    ";

                // The reader's getters take no column index. The object initializer runs its
                // assignments top to bottom, so each call reads the next column in SELECT order:
                // Id, Name, Value. Reordering either the SELECT list or the initializer would
                // shift every value that follows.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new SettingModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            Value = reader.GetString()
                        };
            }
        }

        // DataContext.cs: GetUsers() of DataContext.UserQueries.cs is built: this one selects [RoleIds], [LoginTime] and [LogoutTime], which are not columns
        /// <summary>
        /// Deferred like GetSettings: the connection lives for as long as the caller is
        /// enumerating, so callers that keep the sequence around should materialise it first.
        /// </summary>
        public IEnumerable<UserModel> GetUsers()
        {
            // The same deferred pattern as GetSettings applies. Nothing touches the database until
            // the first element is requested.
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                // Rows come back grouped by [Type] and then by [Name] within each type. The
                // nineteen selected columns must stay in exactly the order the initializer below
                // consumes them.
                command.CommandText = @"
                    SELECT [Id],
                           [Name],
                           [FullName],
                           [Email],
                           [Description],
                           [Type],
                           [RoleIds],
                           [PasswordNeverExpires],
                           [CannotChangePassword],
                           [ForceChangePassword],
                           [IsDisabled],
                           [IsLockedOut],
                           [CreationTime],
                           [LoginCount],
                           [LoginTime],
                           [LogoutTime],
                           [DidSignUp],
                           [SignUpConfirmed],
                           [PasswordModifiedTime]
                    FROM   [User]
                    ORDER  BY [Type], [Name]
                    ";

                // Each getter consumes the next column in turn. [Type] is read as an int and cast
                // to UserType, so a stored number with no named enum member still becomes a
                // UserType value without error. The three DateTime getters are plain rather than
                // nullable, unlike the nullable getters used elsewhere in this class.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new UserModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            FullName = reader.GetString(),
                            Email = reader.GetString(),
                            Description = reader.GetString(),
                            Type = (UserType)reader.GetInt32(),
                            RoleIds = reader.GetString(),
                            PasswordNeverExpires = reader.GetBoolean(),
                            CannotChangePassword = reader.GetBoolean(),
                            ForceChangePassword = reader.GetBoolean(),
                            IsDisabled = reader.GetBoolean(),
                            IsLockedOut = reader.GetBoolean(),
                            CreationTime = reader.GetDateTime(),
                            LoginCount = reader.GetInt32(),
                            LoginTime = reader.GetDateTime(),
                            LogoutTime = reader.GetDateTime(),
                            DidSignUp = reader.GetBoolean(),
                            SignUpConfirmed = reader.GetBoolean(),
                            PasswordModifiedTime = reader.GetDateTime(),
                        };
            }
        }

        // DataContext.UserUpdates.cs: GetUsers(groupId, groupManagerId, administratorsGroupId) of DataContext.UserQueries.cs is built: this one uses members that exist nowhere (AdministratorModel, SearchManager, ...)
        /// <summary>
        /// Returns users filtered by who is asking: an administrator, a caller passing -1 as
        /// groupManagerId, or a group manager with a positive id. Any other groupManagerId (0 or
        /// below, except -1) yields nothing.
        /// </summary>
        public IEnumerable<UserModel> GetUsersOfGroup(int groupId, int groupManagerId, int administratorsGroupId)
        {
            // AdministratorModel.Current is tested first, so an administrator takes this branch
            // whatever groupManagerId holds. The four delegates passed to GetUsers shape the
            // manager, active, nonActive and final user queries. In this branch only the manager
            // query is narrowed, to principals whose PrincipalType is not ActiveDirectory.
            if (AdministratorModel.Current != null)
            {
                foreach (var user in GetUsers(
                    manager => manager.Where(u => u.PrincipalType != PrincipalType.ActiveDirectory)
                        .SelectUser<UserModel>(),
                    active => active.SelectUser<UserModel>(),
                    nonActive => nonActive.SelectUser<UserModel>(),
                    user => user
                ))
                {
                    // Each user is re-yielded one at a time, so this method stays lazy and holds
                    // whatever GetUsers holds open for as long as the caller keeps enumerating.
                    yield return user;
                }
            }
            else if (groupManagerId == -1)
            {
                // A groupManagerId of -1 from a non-administrator passes exactly the same four
                // delegates as the administrator branch above, so both callers see the same users.
                foreach (var user in GetUsers(
                    manager => manager.Where(u => u.PrincipalType != PrincipalType.ActiveDirectory)
                        .SelectUser<UserModel>(),
                    active => active.SelectUser<UserModel>(),
                    nonActive => nonActive.SelectUser<UserModel>(),
                    user => user
                ))
                {
                    yield return user;
                }
            }
            else if (groupManagerId > 0)
            {
                // Both id collections are computed once, before the query, and then captured by
                // the lambdas below. They are fetched for groupManagerId rather than for the
                // current session user.
                var managableGroupIds = GetGroupIdsManageableBy(groupManagerId, false, false);
                var administrableUserIds = GetUserIdsAdministrableBy(groupManagerId);

                // All four delegates filter here. Active Directory principals stay in the manager
                // query only when their id is administrable. The active and non-active queries
                // keep only administrable ids. The final delegate keeps users whose GroupId is in
                // a manageable group. Example: administrable user 7 in manageable group 3 is
                // yielded, but the same user in unmanageable group 4 is dropped by the last
                // filter.
                foreach (var user in GetUsers(
                    manager => manager.Where(u => administrableUserIds.Contains(u.Id) ||
                                                  u.PrincipalType != PrincipalType.ActiveDirectory)
                        .SelectUser<UserModel>(),
                    active => active.Where(u => administrableUserIds.Contains(u.Id))
                        .SelectUser<UserModel>(),
                    nonActive => nonActive.Where(u => administrableUserIds.Contains(u.Id))
                        .SelectUser<UserModel>(),
                    user => user.Where(u => managableGroupIds.Contains(u.GroupId))
                ))
                {
                    yield return user;
                }
            }
        }

        // DataContext.UserUpdates.cs: GetUsersLike of DataContext.UserQueries.cs is built: this one uses members that exist nowhere
        /// <summary>
        /// Admins, or users allowed to manage any principal, see every match; everyone else sees
        /// only users in groups they can manage, and Active Directory users only when those users
        /// are also administrable by them.
        /// </summary>
        public IEnumerable<UserModel> SearchUsers(string name)
        {
            // `using var` inside an iterator disposes the connection when the enumeration finishes
            // or when the enumerator is disposed. It is opened at the first MoveNext, not when
            // SearchUsers is called.
            using var connection = OpenConnection();

            // The search query is built once and shared by both paths below. The second path only
            // adds a Where on top of it.
            var searchQuery = SearchManager.SearchUsers(name);

            // Either condition is enough for the unfiltered path: a current administrator, or the
            // application-wide CanManageAnyPrincipal setting.
            if (AdministratorModel.Current != null ||
                AppHelper.FileManagerSettings.ApplicationAdministration.CanManageAnyPrincipal)
            {
                // FilterPassword is applied to the selected sequence in both paths, so every user
                // this method yields has passed through it.
                foreach (var user in Select<UserModel>(connection, searchQuery)
                    .FilterPassword())
                    yield return user;
                // Without this yield break, execution would fall through to the filtered query and
                // yield those users a second time.
                yield break;
            }

            // For everyone else, the manageable groups and administrable users are looked up for
            // CurrentUserId, so results depend on who is signed in.
            var managableGroupIds = GetGroupIdsManageableBy(CurrentUserId, false, false);
            var administrableUserIds = GetUserIdsAdministrableBy(CurrentUserId);

            // Both parts of the condition must hold. The user must be in a manageable group, and
            // if it is an Active Directory principal it must also be administrable. Example: a
            // non-AD user in a manageable group is kept, an unadministrable AD user in that group
            // is dropped, and anyone in an unmanageable group is dropped.
            foreach (var user in Select<UserModel>(connection, searchQuery
                    .Where(u => (administrableUserIds.Contains(u.Id) || u.PrincipalType != PrincipalType.ActiveDirectory) &&
                                managableGroupIds.Contains(u.GroupId)))
                .FilterPassword())
                yield return user;
        }

        // DataContext.UserUpdates.cs: GetGroupMemberUserList of DataContext.GroupMemberUserList.cs is built: this one uses members that exist nowhere
        public IEnumerable<UserModel> SearchUsersOfGroup(string name, int groupId, int groupManagerId,
            int administratorsGroupId)
        {
            // The connection opens at the first MoveNext even when no branch below matches. A
            // non-administrator with groupManagerId 0, or -2, gets an empty sequence, and the
            // connection closes when the iterator ends.
            using var connection = OpenConnection();

            // This Where applies to every branch below. It removes the user whose Id equals the
            // administratorsGroupId argument.
            var searchQuery = SearchManager.SearchUsers(name).Where(user => user.Id != administratorsGroupId);

            // An administrator sees every match, regardless of groupId or groupManagerId.
            if (AdministratorModel.Current != null)
            {
                foreach (var user in Select<UserModel>(connection, searchQuery)
                    .FilterPassword())
                    yield return user;
                // Stops here so that the administrator's results are not run through the narrower
                // branches as well.
                yield break;
            }

            // -1 limits the matches to users whose GroupId equals groupId, with no administrable
            // or Active Directory check.
            if (groupManagerId == -1)
            {
                foreach (var user in Select<UserModel>(connection, searchQuery
                        .Where(u => u.GroupId == groupId))
                    .FilterPassword())
                    yield return user;
                yield break;
            }

            // A positive groupManagerId applies three conditions together: the Active Directory
            // and administrable rule, membership in a group this manager can manage, and GroupId
            // equal to groupId. A user in a manageable group other than groupId is therefore still
            // dropped.
            if (groupManagerId > 0)
            {
                // These lookups use groupManagerId, not the current user, so the caller decides
                // whose rights narrow the search.
                var managableGroupIds = GetGroupIdsManageableBy(groupManagerId, false, false);
                var administrableUserIds = GetUserIdsAdministrableBy(groupManagerId);

                foreach (var user in Select<UserModel>(connection, searchQuery
                        .Where(u => (administrableUserIds.Contains(u.Id) || u.PrincipalType != PrincipalType.ActiveDirectory) &&
                                    managableGroupIds.Contains(u.GroupId) && u.GroupId == groupId))
                    .FilterPassword())
                    yield return user;
            }
        }

        // DataContext.UsersAndGroups.cs: GroupGetAll of DataContext.MembershipQueries.cs is built (it also counts the members): this one reads through a cursor API that DbProvider does not have
        /// <summary>
        /// Gets all existing groups.
        /// </summary>
        public IEnumerable<GroupModel> GetGroups()
        {
            // The selector lambdas listed after SortDirection.Ascending name the columns in order
            // Id, Name, Description, MaximumMembers, CreationTime, LastModifiedTime. The indexes 0
            // to 5 in the projection must follow that same order. MaximumMembers and
            // LastModifiedTime are read with nullable getters, so a NULL in them becomes null
            // rather than a failure.
            using (var conn = OpenConnection())
            using (var reader = Select(conn,
                s => new GroupModel
                {
                    Id = s.GetInt32(0),
                    Name = s.GetString(1),
                    Description = s.GetString(2),
                    MaximumMembers = s.GetNullableInt32(3),
                    CreationTime = s.GetDateTime(4),
                    LastModifiedTime = s.GetNullableDateTime(5)
                },
                SortDirection.Ascending,
                s => s.Id, s => s.Name, s => s.Description, s => s.MaximumMembers, s => s.CreationTime,
                s => s.LastModifiedTime))
            {
                // reader.Value holds the GroupModel built by the projection for the current row.
                // Each iteration yields a new instance.
                while (reader.Read())
                    yield return reader.Value;
            }
        }

        // DataContext.UsersAndGroups.cs: GetGroupsLike of DataContext.UserQueries.cs is built
        /// <summary>
        /// Searches for groups containing the name specified.
        /// </summary>
        public IEnumerable<GroupModel> SearchGroups(string name)
        {
            // The filter uses like with the name wrapped in percent signs, so any group containing
            // the text at any position matches. Example: "dev" matches "Developers" and "QA dev".
            // In C#, concatenating null gives an empty string, so a null or empty name becomes
            // "%%" and matches every group. Only Id, Name and Description are selected, so the
            // other GroupModel properties keep their defaults.
            using (var conn = OpenConnection())
            using (var reader = Select(conn,
                s => new GroupModel
                {
                    Id = s.GetInt32(0),
                    Name = s.GetString(1),
                    Description = s.GetString(2)
                },
                s => s.Id, s => s.Name, s => s.Description,
                w => like(w.Name, "%" + name + "%")))
            {
                // Each matching row is yielded as soon as it is read, and the reader and
                // connection stay open until the caller stops enumerating.
                while (reader.Read())
                    yield return reader.Value;
            }
        }

        // DataContext.Memberships.cs: GroupMembershipGetListByGroupId of DataContext.MembershipQueries.cs is built: this one uses SelectCursor/EscapeC, [IsBuiltIn] and MembershipModel.UserName/GroupName, which do not exist
        /// <summary>
        /// Lazily yields the members of one group; the connection stays open until the caller
        /// finishes or disposes the enumeration, so the result should not be left half-read.
        /// </summary>
        public IEnumerable<MembershipModel> GetGroupMembers(int groupId)
        {
            using (var connection = OpenConnection())
            {
                // Rows are ordered with [IsBuiltIn] DESC first, so groups flagged 1 come before
                // those flagged 0. Then they are ordered by group name and by user name, both with
                // the UI collation. GroupId = groupId is the only place the argument enters the
                // query.
                var cursor = SelectCursor(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => new {c.UserId, c.GroupId, c.UserName, c.GroupName, c.IsGroupManager}
                    }, new
                    {
                        OrderByClause =
                            "ORDER BY " + EscapeC("Group") + ".[IsBuiltIn] DESC, " + EscapeC("Group") + ".[Name] COLLATE UI, " + EscapeC("User") + ".[Name] COLLATE UI",
                        GroupId = groupId
                    });

                // LayerProvider is set before the first Fetch, so the cursor has it for every row.
                cursor.LayerProvider = this;

                while (cursor.Fetch())
                {
                    // Any row of group id 1 whose user name equals "anonymous" in any letter case
                    // is skipped. Example: "Anonymous" in group 1 is skipped, but "anonymous" in
                    // group 2 is yielded.
                    if (cursor.GroupId == 1 && string.Equals(cursor.UserName, "anonymous", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Each yield builds a new MembershipModel from the cursor's current row, so
                    // the caller never holds a reference to the cursor itself.
                    yield return new MembershipModel
                    {
                        UserId = cursor.UserId,
                        UserName = cursor.UserName,
                        GroupId = cursor.GroupId,
                        GroupName = cursor.GroupName,
                        IsGroupManager = cursor.IsGroupManager
                    };
                }
            }
        }

        // DataContext.Memberships.cs: UserMembershipGetListByUserId of DataContext.MembershipQueries.cs is built: this one uses SelectCursor/EscapeC and members that do not exist
        /// <summary>
        /// Lazily yields the groups of one user, built-in groups first; the connection is held open
        /// while enumerating.
        /// </summary>
        public IEnumerable<MembershipModel> GetMembershipsOfUser(int userId)
        {
            using (var connection = OpenConnection())
            {
                // The ordering is the same as GetGroupMembers without the user name, since every
                // row belongs to the one user. UserId = userId carries the argument into the
                // query, and UserName is not selected.
                var cursor = SelectCursor(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => new {c.UserId, c.GroupId, c.GroupName, c.IsGroupManager}
                    }, new
                    {
                        OrderByClause =
                            "ORDER BY " + EscapeC("Group") + ".[IsBuiltIn] DESC, " + EscapeC("Group") + ".[Name] COLLATE UI",
                        UserId = userId
                    });

                // As in GetGroupMembers, LayerProvider must be assigned before Fetch is first
                // called.
                cursor.LayerProvider = this;

                while (cursor.Fetch())
                {
                    yield return new MembershipModel
                    {
                        UserId = cursor.UserId,
                        GroupId = cursor.GroupId,
                        GroupName = cursor.GroupName,
                        IsGroupManager = cursor.IsGroupManager
                    };
                }
            }
        }

        // DataContext.Memberships.cs: GetRootFolders of DataContext.RootFolderQueries.cs is built: this one uses SelectCursor and the column [CreateSubfolders], which does not exist
        /// <summary>
        /// All root folders ordered by name; the location column is decrypted by the cursor and
        /// then secured again for the returned model.
        /// </summary>
        public IEnumerable<RootFolderModel> GetRootFolders()
        {
            using (var connection = OpenConnection())
            {
                // Folders are ordered only by Name with the UI collation. Id, Name, Location and
                // Description are the only columns selected.
                var cursor = SelectCursor(connection, new Expression<Func<RootFolderModel, object>>[]
                    {
                        r => new {r.Id, r.Name, r.Location, r.Description}
                    }, new
                    {
                        OrderByClause = "ORDER BY " + EscapeC("Name") + " COLLATE UI"
                    });

                cursor.LayerProvider = this;
                // The decryption rule for Location is registered before the first Fetch, so every
                // row's Location passes through it.
                cursor.AddDecryption(c => c.Location);

                // Each Fetch moves the cursor to the next row, and the loop ends when Fetch
                // returns false.
                while (cursor.Fetch())
                {
                    yield return new RootFolderModel
                    {
                        Id = cursor.Id,
                        Name = cursor.Name,
                        Location = cursor.Location.ToSecuredString(_encryptionKey),
                        Description = cursor.Description
                    };
                }
            }
        }

        // DataContext.Memberships.cs: GetRootFoldersByGroup of DataContext.RootFolderQueries.cs is built: this one uses SelectCursor
        /// <summary>
        /// Lazily yields the root folders a group can use, through the group's access control
        /// lists.
        /// </summary>
        public IEnumerable<RootFolderModel> GetRootFoldersOfGroup(int groupId)
        {
            using (var connection = OpenConnection())
            {
                // A folder is returned only through an access control list row that meets three
                // conditions. The row must be at Path '' (the root). At least one of
                // DownloadFiles, UploadFiles, CreateSubfolders, DeleteFiles or DeleteSubfolders
                // must equal 1. Its GroupId must be the absolute value of groupId, written into
                // the SQL as a literal. Example: groupId -5 and 5 select the same rows. A list row
                // with all five flags at 0 does not qualify.
                var cursor = SelectCursor(connection, new Expression<Func<RootFolderModel, object>>[]
                    {
                        r => new {r.Id, r.Name, r.Location, r.Description}
                    }, new
                    {
                        OrderByClause = "ORDER BY " + EscapeC("Name") + " COLLATE UI",
                        InnerJoinClause =
                            "INNER JOIN " + EscapeC("AccessControlList") + " " +
                            "ON " + EscapeC("RootFolder") + ".[Id] = " + EscapeC("AccessControlList") + ".[RootFolderId] " +
                            "AND " + EscapeC("AccessControlList") + ".[Path] = '' " +
                            "AND (" + EscapeC("AccessControlList") + ".[DownloadFiles] = 1 OR " +
                            "" + EscapeC("AccessControlList") + ".[UploadFiles] = 1 OR " +
                            "" + EscapeC("AccessControlList") + ".[CreateSubfolders] = 1 OR " +
                            "" + EscapeC("AccessControlList") + ".[DeleteFiles] = 1 OR " +
                            "" + EscapeC("AccessControlList") + ".[DeleteSubfolders] = 1) " +
                            "AND " + EscapeC("AccessControlList") + ".[GroupId] = " + Math.Abs(groupId),
                        GroupId = groupId
                    });

                cursor.LayerProvider = this;
                // As in GetRootFolders, Location is decrypted by the cursor and secured again with
                // _encryptionKey in the model below.
                cursor.AddDecryption(c => c.Location);

                while (cursor.Fetch())
                {
                    yield return new RootFolderModel
                    {
                        Id = cursor.Id,
                        Name = cursor.Name,
                        Location = cursor.Location.ToSecuredString(_encryptionKey),
                        Description = cursor.Description
                    };
                }
            }
        }

        // DataContext.RootFolders.cs: GetAccessControlEntryModelsOfRoot of DataContext.AccessControlEntryQueries.cs is built: this one uses the tables [AccessControlEntryUsage] and [GroupUser], which do not exist
        /// <summary>
        /// Returns the root-level entry of one group on one root folder, plus a computed free-space
        /// figure. The manager and administrators group ids are left out of that computation.
        /// </summary>
        public IEnumerable<AccessControlEntryModel> GetAccessControlEntriesOfGroup(int rootFolderId,
            int groupId, int groupManagerId, int administratorsGroupId)
        {
            // The computed column returns a value only when AllowedPermissions is not 0, and NULL
            // otherwise. With s as the summed usage and TotalQuotaSize as the entry's quota, the
            // result is 0 when s reaches the quota. Otherwise it is the smaller of TotalQuotaSize
            // minus s and FreeDiskSpace. Example: quota 100 and s 30 leave 70. With FreeDiskSpace
            // 50 the result is 50, and with FreeDiskSpace 80 it is 70.
            const string selectSql = @"
                        SELECT [AccessControlEntry].[LimitDiskUsage],
                               [AccessControlEntry].[QuotaSize] TotalQuotaSize,
                               [AccessControlEntry].[QuotaUnit],
                               [AccessControlEntry].[RestrictFileTypes],
                               [AccessControlEntry].[AllowedFileTypes],
                               [AccessControlEntry].[DeniedFileTypes],
                               [AccessControlEntry].[AllowedPermissions],
                               [AccessControlEntry].[DeniedPermissions],
                               [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [RootFolder].[Id],
                               [RootFolder].[Name],
                               CASE WHEN [AccessControlEntry].[AllowedPermissions] <> 0
                                    THEN (SELECT        CASE WHEN s >= TotalQuotaSize THEN 0
                                                             WHEN TotalQuotaSize - s > FreeDiskSpace THEN FreeDiskSpace
                                                             WHEN TotalQuotaSize - s <= FreeDiskSpace THEN TotalQuotaSize - s END
                                          FROM          (SELECT ISNULL(SUM([AccessControlEntryUsage].[QuotaSize]) , 0) s
                                                         FROM          [AccessControlEntryUsage]
                                                         INNER JOIN    [AccessControlEntry] ON [AccessControlEntryUsage].[AccessControlEntryId] = [AccessControlEntry].[GroupId],
                                                         (SELECT MIN([AccessControlEntry].[QuotaSize] - ISNULL(SUM([AccessControlEntryUsage].[QuotaSize]) , 0)) FreeDiskSpace
                                                          FROM          [AccessControlEntry]
                                                          INNER JOIN    [AccessControlList] ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                                                          INNER JOIN    [GroupUser] ON [AccessControlEntry].[GroupId] = [GroupUser].[GroupId]
                                                          WHERE         [AccessControlList].[RootFolderId] = @RootFolderId AND [AccessControlList].[Path] = @Root
                                                                        AND [AccessControlEntry].[GroupId] != @GroupManagerId
                                                                        AND ([AccessControlEntry].[LimitDiskUsage] = 0 OR [GroupId] != [GroupUser].[UserId])) AccessControlEntry
                                                         WHERE         [AccessControlEntryUsage].[RootFolderId] = @RootFolderId AND [AccessControlEntry].[GroupId] != @AdministratorsGroupId) FoundFreeDiskSpace)
                               END 'FreeDiskSpace'
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               INNER JOIN [RootFolder]
                                       ON [AccessControlList].[RootFolderId] = [RootFolder].[Id]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId
                               AND [AccessControlList].[Path] = @Root
                               AND [AccessControlEntry].[GroupId] = @GroupId
                    ";

            // The connection and command live for the whole enumeration, as in the other iterators
            // here.
            using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = selectSql;

                    // Every @ placeholder in selectSql has a matching parameter here.
                    // @GroupManagerId and @AdministratorsGroupId appear only inside the free-space
                    // subquery, and @RootFolderId and @Root appear both there and in the outer
                    // WHERE.
                    command.AddParameter<AccessControlListModel>("@RootFolderId", r => r.RootFolderId, rootFolderId);
                    command.AddParameter("@Root", AccessControlListModel.Root);
                    command.AddParameter<AccessControlEntryModel>("@GroupId", r => r.GroupId, groupId);
                    command.AddParameter("@GroupManagerId", groupManagerId);
                    command.AddParameter("@AdministratorsGroupId", administratorsGroupId);

                    using (var reader = command.ExecuteOrdinalReader())
                        while (reader.Read())
                        {
                            // GroupId comes from the argument because the SELECT does not return
                            // it. The first ten columns are read in SELECT order, with the
                            // TotalQuotaSize alias landing in QuotaSize. QuotaProgress is read by
                            // the column name FreeDiskSpace rather than by position, and the root
                            // folder's Id and Name fill the nested model.
                            yield return
                                new AccessControlEntryModel
                                {
                                    GroupId = groupId,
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
                                    QuotaProgress = reader.GetNullableInt64("FreeDiskSpace"),
                                    RootFolderModel = new RootFolderModel
                                    {
                                        Id = reader.GetInt32(),
                                        Name = reader.GetString()
                                    }
                                };
                        }
                }
        }

        // DataContext.PublicLinks.cs: GetPublicLinks() of DataContext.PublicLinkQueries.cs is built (it also reads UrlVersion and HitCount)
        public IEnumerable<PublicLinkModel> GetPublicLinks()
        {
            // The same open-on-first-MoveNext, close-on-finish pattern as the other iterators
            // applies.
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                // Both joins are INNER, so a link whose user or root folder row is absent is not
                // returned. There is no ORDER BY, so the database decides the row order.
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

                // Columns are consumed strictly in SELECT order. The two [Name] columns, user then
                // link, are told apart only by position, with the root folder's Id, Name and
                // Location between them. Location goes through Location.ParseSecured with
                // _encryptionKey, and the result is cast to string.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _encryptionKey), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        // DataContext.PublicLinks.cs: GetPublicLinksByGroupManager of DataContext.RootFolderQueries.cs is built: this one uses [UserGroup] and [User].[GroupId], which do not exist, and undeclared members
        public IEnumerable<PublicLinkModel> GetPublicLinksOfGroup(int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                // A link is kept on either of two grounds. The first is that its owner's GroupId
                // equals @GroupId and either the session user has no [UserGroup] row for that
                // group or @IsAdministrators is 1. The second is that the owner's GroupId equals
                // @GroupManagerId and @IsGroupManager is 1. The LEFT JOIN matches on parameters
                // only, so it either adds the session user's row for @GroupId to every link or
                // adds nothing.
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

                // SessionUser.Id is bound here and takes part only in the LEFT JOIN condition.
                command.AddParameter("@SessionUserId", (PublicLinkModel s) => s.UserId, SessionUser.Id);
                command.AddParameter("@GroupId", (PublicLinkModel s) => s.UserId, groupId);
                command.AddParameter("@GroupManagerId", (PublicLinkModel s) => s.UserId, groupManagerId);
                command.AddParameter("@AdministratorsGroupId", (PublicLinkModel s) => s.UserId, administratorsGroupId);

                // IsAdministrator and IsGroupManager are bound as the flag values the WHERE clause
                // compares with 1.
                command.AddParameter("@IsAdministrators", (PublicLinkModel s) => s.UserId, IsAdministrator);
                // A user who is both a group manager and an administrator gets @IsGroupManager
                // false. Such a user is matched through the @GroupId branch, where
                // @IsAdministrators is 1, and not through the manager branch.
                command.AddParameter("@IsGroupManager", (PublicLinkModel s) => s.UserId, IsGroupManager && !IsAdministrator);

                // The read order and the ParseSecured handling of Location match GetPublicLinks
                // exactly, so the SELECT lists of both methods must stay in step.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _encryptionKey), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        // DataContext.PublicLinks.cs: GetPublicLinks(rootFolderId, path, name, ownerId, groupManagerId, administratorsGroupId) of DataContext.PublicLinkQueries.cs is built: this one uses [User].[UserName] and undeclared members
        public IEnumerable<PublicLinkModel> GetPublicLinksByName(int rootFolderId, string path, string name, int? ownerId, int? groupManagerId, int? administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                // The query text is built in pieces. The joins must follow FROM before WHERE is
                // appended, and the extra conditions come last, so the order of these appends
                // matters.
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

                // Non-administrators get an INNER JOIN to the session user's [UserGroup] row for
                // @SessionGroupId. If the session user has no such row, the query returns nothing
                // for them.
                if (!IsAdministrator)
                    command.CommandText += @"
                                INNER JOIN [UserGroup] ON
                                    @SessionUserId = [UserGroup].[UserId] AND
                                    @SessionGroupId = [UserGroup].[GroupId]
                    ";

                // A link matches when its Name equals @Name exactly or starts with @Name followed
                // by a dot. Example: "report" matches "report", "report.pdf" and "report.v2.doc",
                // but not "reports".
                command.CommandText += @"                                      
                    WHERE       [PublicLink].[RootFolderId] = @RootFolderId AND
                                [PublicLink].[Path] = @Path AND
                                ([PublicLink].[Name] LIKE @Name + '.%' OR [PublicLink].[Name] = @Name)
                ";

                // For non-administrators, each row must also be the session user's own link, a
                // link from @GroupId's users, or a link from @GroupManagerId's users when
                // @IsGroupManager is 1.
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

                // These parameters are added for administrators too, even though their query text
                // never references them.
                command.AddParameter("@IsGroupManager", (PublicLinkModel s) => s.RootFolderId, (IsGroupManager && !IsAdministrator));
                command.AddParameter("@SessionUserId", (PublicLinkModel s) => s.RootFolderId, SessionUser.Id);
                // For administrators @SessionGroupId is set to 0, and the join that would read it
                // is not appended.
                command.AddParameter("@SessionGroupId", (PublicLinkModel s) => s.RootFolderId, IsAdministrator ? 0 : SessionUser.GroupId);
                // A null ownerId or groupManagerId is bound as DBNull. In SQL a comparison with
                // NULL is never true, so the matching branch of the non-administrator filter
                // cannot select any rows.
                command.AddParameter("@GroupId", (PublicLinkModel s) => s.RootFolderId, ownerId ?? (object)DBNull.Value);
                command.AddParameter("@GroupManagerId", (PublicLinkModel s) => s.RootFolderId, groupManagerId ?? (object)DBNull.Value);

                // Six columns are read in SELECT order. The root folder fields are not selected
                // here, so those properties keep their defaults.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), Path = reader.GetString(), Name = reader.GetString(), IsFolder = reader.GetBoolean(), CreationTime = reader.GetDateTime() };
            }
        }

        // DataContext.PublicLinks.cs: GetEventModels of DataContext.AccessControlEntryQueries.cs is built: this one does not read the event ids its caller lists
        public IEnumerable<EventModel> GetEvents(int types, string user, DateTime fromDate, DateTime toDate)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                // [Type] & @Types treats the types as bit flags. Example: types 6 matches events
                // of type 2 or 4 but not type 1. A NULL @User disables the user filter, both date
                // bounds are inclusive, and the newest events come first.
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

                // Each parameter name must match a placeholder in CommandText.
                command.AddParameter("@Types", (EventModel s) => s.Type, types);
                // Passing DBNull for a null user is what makes the @User IS NULL test in the query
                // true.
                command.AddParameter("@User", (EventModel s) => s.User, user ?? (object)DBNull.Value);
                command.AddParameter("@FromDate", (EventModel s) => s.DateTime, fromDate);
                command.AddParameter("@ToDate", (EventModel s) => s.DateTime, toDate);

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                    {
                        int type = reader.GetInt32();
                        DateTime dateTime = reader.GetDateTime();
                        string eventUser = reader.GetString();
                        // The description is trimmed before its length is checked, so leading and
                        // trailing whitespace does not count toward the limit.
                        string description = reader.GetString().Trim();
                        // Descriptions shorter than 99 characters are kept as they are. Longer
                        // ones are cut to their first 97 characters plus "...". Example: a
                        // 150-character description becomes 100 characters long.
                        yield return new EventModel { Type = type, DateTime = dateTime, User = eventUser, Description = description.Length < 99 ? description : description.Substring(0, 97) + "..." };
                    }
            }
        }

        // DataContext.PublicLinks.cs: LogEvents of DataContext.MembershipQueries.cs is built: this one uses [UserGroup] and undeclared members
        public IEnumerable<EventModel> GetEventsOfGroup(int types, string user, DateTime fromDate, DateTime toDate, int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                // Events are joined to [User] by matching [Event].[User] against
                // [User].[UserName]. The two OR branches repeat the same type, user and date
                // conditions and differ only in the group test, which mirrors
                // GetPublicLinksOfGroup. Unlike GetEvents, this query has no ORDER BY and no NULL
                // test for @User.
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

                // SessionUser.Id feeds only the LEFT JOIN to [UserGroup], as in
                // GetPublicLinksOfGroup.
                command.AddParameter("@SessionUserId", (EventModel s) => s.Type, SessionUser.Id);
                command.AddParameter("@Types", (EventModel s) => s.Type, types);
                command.AddParameter("@User", (EventModel s) => s.User, user);
                command.AddParameter("@FromDate", (EventModel s) => s.DateTime, fromDate);
                command.AddParameter("@ToDate", (EventModel s) => s.DateTime, toDate);
                command.AddParameter("@GroupId", (EventModel s) => s.Type, groupId);
                command.AddParameter("@GroupManagerId", (EventModel s) => s.Type, groupManagerId);
                command.AddParameter("@AdministratorsGroupId", (EventModel s) => s.Type, administratorsGroupId);

                command.AddParameter("@IsAdministrators", (EventModel s) => s.Type, IsAdministrator);
                // As in GetPublicLinksOfGroup, a user who is also an administrator is not treated
                // as a group manager here.
                command.AddParameter("@IsGroupManager", (EventModel s) => s.Type, IsGroupManager && !IsAdministrator);

                // Rows are read and shaped exactly as in GetEvents, including the trim and the
                // 97-character cut with "..." appended.
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                    {
                        int type = reader.GetInt32();
                        DateTime dateTime = reader.GetDateTime();
                        string eventUser = reader.GetString();
                        string description = reader.GetString().Trim();
                        yield return new EventModel { Type = type, DateTime = dateTime, User = eventUser, Description = description.Length < 99 ? description : description.Substring(0, 97) + "..." };
                    }
            }
        }

        // DataContext.RootFolders.cs: GetAccessControlEntryModelsOfUser of DataContext.AccessControlEntryQueries.cs is built: this one uses GroupUserModel and AccessControlEntryModel.RootFolderModel, which do not exist
        /// <summary>
        /// A user gets one row for every group they belong to that has a root-level entry. The same
        /// root folder can therefore appear several times.
        /// </summary>
        public IEnumerable<AccessControlEntryModel> GetAccessControlEntriesOfUser(int userId)
        {
            // The join to [GroupUser] produces one row for each group of the user that has a
            // root-level entry. Rows are sorted by folder name. Within a folder, entries with the
            // highest DeniedPermissions come first, and ties are ordered by ascending
            // AllowedPermissions.
            const string selectSql = @"
                        SELECT        [AccessControlEntry].[LimitDiskUsage],
                                      [AccessControlEntry].[QuotaSize],
                                      [AccessControlEntry].[QuotaUnit],
                                      [AccessControlEntry].[RestrictFileTypes],
                                      [AccessControlEntry].[AllowedFileTypes],
                                      [AccessControlEntry].[DeniedFileTypes],
                                      [AccessControlEntry].[AllowedPermissions],
                                      [AccessControlEntry].[DeniedPermissions],
                                      [AccessControlEntry].[AllowedNotifications],
                                      [AccessControlEntry].[DeniedNotifications],
                                      [RootFolder].[Id],
                                      [RootFolder].[Location],
                                      [RootFolder].[Name]
                        FROM          [AccessControlEntry]
                        INNER JOIN    [AccessControlList] ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                        INNER JOIN    [RootFolder] ON [AccessControlList].[RootFolderId] = [RootFolder].[Id]
                        INNER JOIN    [GroupUser] ON [AccessControlEntry].[GroupId] = [GroupUser].[GroupId]
                        WHERE         [AccessControlList].[Path] = @Root AND [GroupUser].[UserId] = @UserId
                        ORDER BY      [RootFolder].[Name] ASC, [AccessControlEntry].[DeniedPermissions] DESC,
                                      [AccessControlEntry].[AllowedPermissions] ASC
                    ";

            // The connection and command stay open while the caller enumerates, as in the other
            // iterators in this class.
            using (var connection = OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = selectSql;

                    // @Root filters on [AccessControlList].[Path], and @UserId filters on
                    // [GroupUser].[UserId]. These are the only two parameters in selectSql.
                    command.AddParameter<AccessControlListModel>("@Root", r => r.Path, AccessControlListModel.RootPath);
                    command.AddParameter<GroupUserModel>("@UserId", r => r.UserId, userId);

                    using (var reader = command.ExecuteOrdinalReader())
                        while (reader.Read())
                        {
                            // The ten entry columns are read in SELECT order. The nested root
                            // folder is then read as Id, Location and Name, which is also the
                            // SELECT order. Location is read through GetSecuredString with
                            // _encryptionKey. GroupId is not selected and is not set here.
                            yield return
                                new AccessControlEntryModel
                                {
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
                                    RootFolderModel = new RootFolderModel
                                    {
                                        Id = reader.GetInt32(),
                                        Location = reader.GetSecuredString(_encryptionKey),
                                        Name = reader.GetString()
                                    }
                                };
                        }
                }
        }
    }
}
