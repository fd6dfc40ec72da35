/*
 * Runs read-only SQL queries over the Event, User, Membership and Group tables and streams each
 * result row back as a model object. Each method opens its own connection and command, binds its
 * parameters, then reads columns by position and yields one model per row. Because every method is
 * an iterator, no SQL runs until the caller starts enumerating. The connection stays open until
 * enumeration ends or the enumerator is disposed. Nothing is shared between calls except the
 * OpenConnection helper of the base provider.
 */
using System;
using GleamTech.Data;

using GleamTech.FileVista;

namespace GleamTech.FileVista
{
    public partial class DataContext : GleamTech.Data.DbProvider
    {
        /// <summary>
        /// Returns the log events of members of one group whose type, user name and time fall
        /// inside the given filters. Group managers other than groupManagerId are left out, and so
        /// is any user who is also in administratorsGroupId.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GleamTech.FileVista.Models.EventModel> LogEvents(int types, string user, System.DateTime fromDate, System.DateTime toDate, int groupId, int groupManagerId, int administratorsGroupId)
        {
            // The iterator owns the connection and command, so a foreach that exits early still
            // disposes both through these using blocks.
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                // The type test keeps a row only when every bit of its Type is set in @Types. For
                // example, with types 5 (binary 101), Type 4 passes because 5&4=4, but Type 2
                // fails because 5&2=0. An event of Type 0 always passes. The date range includes
                // FromDate and excludes ToDate.
                command.CommandText = @"
                        SELECT [Event].[Id],
                               [Event].[Type],
                               [Event].[DateTime],
                               [Event].[User]
                        FROM   [Event]
                               INNER JOIN [User]
                                       ON [Event].[User] = [User].[Name]
                               INNER JOIN [Membership]
                                       ON [Membership].[UserId] = [User].[Id]
                        WHERE  (@Types & [Event].[Type]) = [Event].[Type]
                               AND [Event].[User] LIKE @User
                               AND [Event].[DateTime] >= @FromDate
                               AND [Event].[DateTime] < @ToDate 
                               AND [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                      OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";

                command.AddParameter("@Types", (Models.EventModel o) => o.Type, types);
                // Spaces become wildcards and the text is wrapped in them, so "john doe" becomes
                // "%john%doe%" and matches names holding those words in that order. An empty
                // string gives "%%", which matches every non-null name. A null user throws only
                // once enumeration starts, not when the method is called.
                command.AddParameter("@User", (Models.EventModel o) => o.User, '%' + user.Replace(' ', '%') + '%');
                command.AddParameter("@FromDate", (Models.EventModel o) => o.DateTime, fromDate);
                command.AddParameter("@ToDate", (Models.EventModel o) => o.DateTime, toDate);
                command.AddParameter("@GroupId", (Models.MembershipModel o) => o.GroupId, groupId);
                command.AddParameter("@GroupManagerId", (Models.MembershipModel o) => o.UserId, groupManagerId);
                command.AddParameter("@AdministratorsGroupId", (Models.MembershipModel o) => o.GroupId, administratorsGroupId);

                // The ordinal reader's getters take no column index and read the columns in
                // sequence. C# evaluates object initializers in the order they are written, so the
                // property order below must follow the SELECT column order.
                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        yield return new Models.EventModel
                        {
                            Id = reader.GetInt32(),
                            Type = reader.GetInt32(),
                            DateTime = reader.GetDateTime(),
                            User = reader.GetString()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Lists the members of one group, sorted by user name, each with the user's id and name
        /// and whether they manage the group. GroupModel is not set on the results.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GleamTech.FileVista.Models.MembershipModel> GroupMembershipGetListByGroupId(int groupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [User].[Id],
                               [User].[Name],
                               [Membership].[IsGroupManager]
                        FROM   [Membership]
                               INNER JOIN [User]
                                       ON [Membership].[UserId] = [User].[Id]
                        WHERE  [Membership].[GroupId] = @GroupId 
                        ORDER BY [User].[Name]
                    ";

                command.AddParameter("@GroupId", groupId, System.Data.DbType.Int32, 0);

                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        // The nested UserModel is built first and reads Id and Name.
                        // IsGroupManager is assigned after it and reads the third column, which
                        // matches the SELECT order.
                        yield return new Models.MembershipModel
                        {
                            UserModel = new Models.UserModel
                            {
                                Id = reader.GetInt32(),
                                Name = reader.GetString()
                            },
                            IsGroupManager = reader.GetBoolean()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Returns every group together with its member count. No ORDER BY is given, so the row
        /// order is left to the database.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GleamTech.FileVista.Models.GroupModel> GroupGetAll()
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                // The correlated subquery counts Membership rows for each group, so a group with
                // no members still appears, with a count of 0, instead of being dropped as a join
                // would do.
                command.CommandText = @"
                        SELECT [Id],
                               [Name],
                               [Description],
                               [CreationTime],
                               [LastModifiedTime],
                               ( SELECT COUNT([UserId]) 
                                 FROM [Membership]
                                 WHERE [Membership].[GroupId] = [Group].[Id]) [MemberCount]
                        FROM   [Group]
                    ";

                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        // LastModifiedTime is the only column read with a nullable getter, so it
                        // may be NULL. The other columns are read as non-null values.
                        yield return new Models.GroupModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            Description = reader.GetString(),
                            CreationTime = reader.GetDateTime(),
                            LastModifiedTime = reader.GetNullableDateTime(),
                            MemberCount = reader.GetInt32()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Lists the groups a user belongs to, each with the user's manager flag. UserModel is not
        /// set, and the order of the rows is unspecified.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GleamTech.FileVista.Models.MembershipModel> UserMembershipGetListByUserId(int userId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [Membership].[IsGroupManager],
                               [Group].[Id],
                               [Group].[Name]
                        FROM   [Membership]
                               INNER JOIN [Group]
                                       ON [Membership].[GroupId] = [Group].[Id]
                        WHERE  [Membership].[UserId] = @UserId 
                    ";

                command.AddParameter("@UserId", (Models.MembershipModel o) => o.UserId, userId);

                using (var reader = command.ExecuteOrdinalReader())
                {
                    while (reader.Read())
                    {
                        // In this query IsGroupManager is the first column, so it must come before
                        // GroupModel here. Swapping the two would read the group id as the
                        // boolean.
                        yield return new Models.MembershipModel
                        {
                            IsGroupManager = reader.GetBoolean(),
                            GroupModel =  new Models.GroupModel
                            {
                                Id = reader.GetInt32(),
                                Name = reader.GetString()
                            }
                        };
                    }
                }
            }
        }
    }
}
