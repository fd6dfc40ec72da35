/*
 * Returns the members of one group whose names match a search, ordered by name. Group managers are
 * left out except the one whose id is passed, and anyone also in the administrators group is left
 * out. Results are streamed lazily, so the connection, command and reader stay open until
 * enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using GleamTech.Data;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Gets a list of users that are members of the given group.
        /// </summary>
        public IEnumerable<Models.UserModel> GetGroupMemberUserList(string searchText, int groupId, int groupManagerId, int administratorsGroupId)
        {
            using var connection = OpenConnection();
            using var command = connection.CreateCommand();

            // The IsGroupManager/GroupManagerId clause keeps ordinary members plus that one
            // manager, and the NOT IN subquery drops administrators even when they belong to this
            // group.
            command.CommandText = @"
                        SELECT [User].[Id],
                               [User].[Name]
                        FROM   [User]
                               INNER JOIN [Membership]
                                       ON [Membership].[UserId] = [User].[Id]
                        WHERE  [Name] LIKE @Name
                               AND [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                      OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                        ORDER  BY [Name] 
                    ";

            // Spaces become wildcards, so "john sm" becomes "%john%sm%" and matches "John Smith";
            // a null searchText throws once enumeration starts.
            command.AddParameter<Models.UserModel>("@Name", o => o.Name, "%" + searchText.Replace(' ', '%') + "%");
            command.AddParameter<Models.MembershipModel>("@GroupId", o => o.GroupId, groupId);
            command.AddParameter<Models.MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId);
            command.AddParameter<Models.MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId);

            using var reader = command.ExecuteOrdinalReader();
            
            while (reader.Read())
            {
                // The reads take no column index, so they must stay in SELECT order: Id, then
                // Name.
                yield return new Models.UserModel
                             {
                                 Id = reader.GetInt32(),
                                 Name = reader.GetString()
                             };
            }
        }
    }
}
