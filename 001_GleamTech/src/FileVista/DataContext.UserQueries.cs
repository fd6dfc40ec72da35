/*
 * Reads users and groups from the database and returns them as lazily enumerated models. Each
 * method opens its own connection, runs one query and yields one model per row. Columns are read
 * in the order they are selected, so each SELECT list and its reading code must stay in the same
 * order. The connection, command and reader stay open until the caller finishes or disposes the
 * enumeration. Two methods list users, either all of them or the members of one group, and two run
 * a loose name search over groups or users.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using GleamTech.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Yields every user through the base Select helper. The reader calls take no column index,
        /// so they follow the order of the selector lambdas below. Reordering one list without the
        /// other puts values into the wrong properties.
        /// </summary>
        public IEnumerable<UserModel> GetUsers()
        {
            // Because the method is an iterator, the connection opens only when enumeration
            // starts. It closes when enumeration ends or the enumerator is disposed.
            using (var connection = OpenConnection())
            {
                foreach (var user in Select<UserModel>(connection, 
                        reader => new UserModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            FullName = reader.GetString(),
                            Description = reader.GetString(),
                            LoginCount = reader.GetInt32(),
                            LastLoginTime = reader.GetNullableDateTime(),
                            CreationTime = reader.GetDateTime(),
                            LastModifiedTime = reader.GetNullableDateTime()
                        },
                        s => s.Id,
                        s => s.Name,
                        s => s.FullName,
                        s => s.Description,
                        s => s.LoginCount,
                        s => s.LastLoginTime,
                        s => s.CreationTime, 
                        s => s.LastModifiedTime))
                    yield return user;
            }
        }
        
        /// <summary>
        /// Yields the members of groupId, leaving out users flagged as group manager unless their
        /// id equals groupManagerId. Any member who also belongs to administratorsGroupId is
        /// dropped. For example, a manager with id 7 is returned only when groupManagerId is 7.
        /// </summary>
        public IEnumerable<UserModel> GetUsers(int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [User].[Id],
                               [User].[Name],
                               [User].[FullName],
                               [User].[Description],
                               [User].[LoginCount],
                               [User].[LastLoginTime],
                               [User].[CreationTime],
                               [User].[LastModifiedTime]
                        FROM   [User]
                               INNER JOIN [Membership]
                                       ON [User].[Id] = [Membership].[UserId]
                        WHERE  [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                     OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";

                // Each parameter is tied to a model property through its lambda. @GroupManagerId
                // uses UserId because the query compares it with Membership.UserId.
                command.AddParameter<MembershipModel>("@GroupId", o => o.GroupId, groupId);
                command.AddParameter<MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId);
                command.AddParameter<MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId);

                // LastLoginTime and LastModifiedTime are read as nullable and CreationTime is not,
                // matching the same columns read in GetUsers().
                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new UserModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                            FullName = reader.GetString(),
                            Description = reader.GetString(),
                            LoginCount = reader.GetInt32(),
                            LastLoginTime = reader.GetNullableDateTime(),
                            CreationTime = reader.GetDateTime(),
                            LastModifiedTime = reader.GetNullableDateTime()
                        };
            }
        }

        /// <summary>
        /// Yields groups whose name loosely contains the search text, sorted by name, with only Id
        /// and Name filled.
        /// </summary>
        public IEnumerable<GroupModel> GetGroupsLike(string name)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [Id],
                               [Name]
                        FROM   [Group]
                        WHERE  [Name] LIKE @Name
                        ORDER  BY [Name] 
                    ";

                // Spaces become % wildcards and the whole value is wrapped in %, so "sales team"
                // becomes "%sales%team%" and matches "Sales and Marketing Team". A null name
                // throws from Replace, and because of deferred execution this happens on the first
                // MoveNext, not at the call.
                command.AddParameter<GroupModel>("@Name", o => o.Name, "%" + name.Replace(' ', '%') + "%");

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new GroupModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString()
                        };
            }
        }

        /// <summary>
        /// Runs the same loose search over user names. Only Id and Name are set, so the other
        /// UserModel properties keep their default values.
        /// </summary>
        public IEnumerable<UserModel> GetUsersLike(string name)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [Id],
                               [Name]
                        FROM   [User]
                        WHERE  [Name] LIKE @Name
                        ORDER  BY [Name] 
                    ";

                command.AddParameter<UserModel>("@Name", o => o.Name, "%" + name.Replace(' ', '%') + "%");

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return new UserModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString()
                        };
            }
        }
    }
}
