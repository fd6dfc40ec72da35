/*
 * Reads and writes group memberships and root folders for the partial DataContext. Each public
 * method opens its own connection and disposes it when its using block ends. Membership queries
 * call SelectCount with the counted column followed by filter expressions, and the yes/no checks
 * compare that count with zero. InsertMemberships works on a connection the caller supplies and
 * replaces every membership of one group. Root folder locations are stored in secured form built
 * with _encryptionKey and are turned back into plain strings when read.
 */
using GleamTech.FileVista.Models;
using GleamTech.FileSystems;
using GleamTech.Data;
using GleamTech.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.IO;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        #region Memberships

        #region GetGroupMembers

        #endregion

        #region GetMembershipsOfUser

        #endregion

        #region GetNumberOfGroupUsers

        /// <summary>
        /// Counts the membership rows that carry this group id, which gives the group's member
        /// count.
        /// </summary>
        public int GetNumberOfGroupUsers(int groupId)
        {
            using (var connection = OpenConnection())
            {
                return SelectCount(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => c.UserId,
                        w => w.GroupId == groupId
                    });
            }
        }

        #endregion

        #region MembershipExists

        /// <summary>
        /// Returns true when at least one membership row pairs this user with this group.
        /// </summary>
        public bool MembershipExists(int userId, int groupId)
        {
            using (var connection = OpenConnection())
            {
                return SelectCount(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => c.UserId,
                        w => w.UserId == userId,
                        w => w.GroupId == groupId
                    }) > 0;
            }
        }

        #endregion

        #region MembershipCount

        /// <summary>
        /// Counts the membership rows for this user across all groups, not for a single group.
        /// </summary>
        public int MembershipCount(int userId)
        {
            using (var connection = OpenConnection())
            {
                return SelectCount(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => c.UserId,
                        w => w.UserId == userId
                    });
            }
        }

        #endregion

        #region GroupManagerExists

        /// <summary>
        /// Same test as MembershipExists plus the IsGroupManager condition, so a user who is only
        /// an ordinary member of the group gets false.
        /// </summary>
        public bool GroupManagerExists(int userId, int groupId)
        {
            using (var connection = OpenConnection())
            {
                return SelectCount(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        c => c.UserId,
                        w => w.UserId == userId,
                        w => w.GroupId == groupId,
                        w => w.IsGroupManager == true
                    }) > 0;
            }
        }

        /// <summary>
        /// Returns true when userId is an ordinary, non-manager member of some group that
        /// groupManagerId manages, ignoring the administrators group. Example: user 5 manages group
        /// 10 and user 7 is a plain member of group 10; the count is 1, so the result is true. If
        /// group 10 is the administrators group, or user 7 is also a manager of it, that row is not
        /// counted.
        /// </summary>
        public bool GroupManagerOfUserExists(int userId, int groupManagerId, int administratorsGroupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT COUNT([UserId])
                        FROM   [Membership]
                        WHERE  [Membership].[UserId] = @UserId
                               AND [Membership].[GroupId] IN (SELECT [GroupId] 
                                                             FROM [Membership] 
                                                             WHERE [IsGroupManager] = 1
                                                                   AND [UserId] = @GroupManagerId)
                               AND [Membership].[GroupId] <> @AdministratorsGroupId
                               AND [Membership].[IsGroupManager] = 0
                    ";

                command.AddParameter<MembershipModel>("@UserId", c => c.UserId, userId);
                command.AddParameter<MembershipModel>("@GroupManagerId", c => c.GroupId, groupManagerId);
                command.AddParameter<MembershipModel>("@AdministratorsGroupId", c => c.GroupId, administratorsGroupId);

                // COUNT normally returns a number, but a DBNull result is still treated as zero
                // before it is compared with zero.
                var result = command.ExecuteScalar();
                return ((result != DBNull.Value ? Convert.ToInt32(result) : 0) > 0);
            }
        }

        #endregion

        #region DeleteMembership

        /// <summary>
        /// Removes the membership row that pairs this user with this group and returns nothing,
        /// whether or not such a row existed.
        /// </summary>
        public void DeleteMembership(int userId, int groupId)
        {
            using (var connection = OpenConnection())
            {
                Delete(connection, new Expression<Func<MembershipModel, object>>[]
                    {
                        w => w.UserId == userId,
                        w => w.GroupId == groupId
                    });
            }
        }

        #endregion

        #region InsertMemberships

        /// <summary>
        /// Replaces a group's memberships on the caller's connection and leaves that connection
        /// open. All existing rows for groupId are deleted first, so the given list becomes the
        /// group's full membership. ToList fixes the sequence so that the GroupId values set in the
        /// loop are on the same objects InsertMultiple enumerates; a lazy sequence could produce
        /// new objects on its second pass. Only UserId, GroupId and IsGroupManager are written.
        /// </summary>
        private void InsertMemberships(DbConnection connection, int groupId, IEnumerable<MembershipModel> memberships)
        {
            Delete(connection, new Expression<Func<MembershipModel, object>>[]
                {
                    w => w.GroupId == groupId
                });

            memberships = memberships.ToList();
            foreach (var membership in memberships)
                membership.GroupId = groupId;

            InsertMultiple(connection, memberships, new Expression<Func<MembershipModel, object>>[]
                {
                    i => i.UserId,
                    i => i.GroupId,
                    i => i.IsGroupManager
                });
        }

        #endregion

        #endregion

        #region RootFolders

        #region CreateRootFolder

        /// <summary>
        /// Converts the location to its secured string before storage and stamps CreationTime with
        /// local time. The id returned by Insert links the new access control lists to this root
        /// folder.
        /// </summary>
        public int CreateRootFolder(string name, string location, string description,
            IEnumerable<AccessControlListModel> accessControlLists)
        {
            using (var connection = OpenConnection())
            {
                var rootFolderId = Insert(connection, new RootFolderModel
                {
                    Name = name,
                    Location = Location.Parse(location).ToSecuredString(_encryptionKey),
                    Description = description,
                    CreationTime = DateTime.Now
                }, i => i.Name, i => i.Location, i => i.Description, i => i.CreationTime);

                InsertAccessControlLists(connection, rootFolderId, accessControlLists, false);

                return rootFolderId;
            }
        }

        #endregion

        #region GetRootFolder

        /// <summary>
        /// The reader indexes 0, 1 and 2 follow the order of the selected Name, Location and
        /// Description expressions, so reordering one list means reordering the other. Location is
        /// turned back into a plain string. Id and CreationTime are left unset on the returned
        /// model. FirstOrDefault gives the default value when no row has this id.
        /// </summary>
        public RootFolderModel GetRootFolder(int rootFolderId)
        {
            using (var connection = OpenConnection())
            {
                var result = Select(connection, s => new RootFolderModel
                {
                    Name = s.GetString(0),
                    Location = (string)Location.ParseSecured(s.GetString(1), _encryptionKey),
                    Description = s.GetString(2)
                }, new Expression<Func<RootFolderModel, object>>[]
                    {
                        s => s.Name,
                        s => s.Location,
                        s => s.Description,
                        w => w.Id == rootFolderId
                    });

                return result.FirstOrDefault();
            }
        }
        #endregion

        #region GetRootFolders

        #endregion

        #region GetRootFoldersOfGroup

        #endregion

        #endregion
    }
}
