using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System;
using System.Linq;
using GleamTech.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Represents the configured database that is used by FileVista.
    /// </summary>
    public partial class DataContext : DbProvider
    {
        #region Users

        /// <summary>
        /// Deletes a user and all other associated information about the user if there is one.
        /// </summary>
        public void DeleteUser(int userId)
        {
            using (var conn = OpenConnection())
            {
                // Memberships and access entries that point at the user are removed before the
                // purge and before the user row, so the purge sees the user's access entries
                // already gone and no rows are left pointing at a deleted user.
                Delete<MembershipModel>(conn, w => w.UserId == userId);
                Delete<AccessControlEntryModel>(conn, w => w.UserId == userId);
                DeleteUnusedAccessControlLists(conn);
                // Shared links are removed after the purge, so the purge runs while the user's
                // links still exist.
                Delete<PublicLinkModel>(conn, w => w.UserId == userId);

                Delete<UserModel>(conn, w => w.Id == userId);
            }
        }

        /// <summary>
        /// Gets the number of registered users.
        /// </summary>
        public int GetNumberOfUsers()
        {
            using (var conn = OpenConnection())
                return SelectCount<UserModel>(conn, c => c.Id);
        }

        #endregion

        #region Groups

        /// <summary>
        /// Creates a new group and returns the ID of the new group.
        /// </summary>
        public int CreateGroup(string name, string description, int maximumMembers,
            IEnumerable<MembershipModel> memberships)
        {
            using (var conn = OpenConnection())
            {
                // Insert returns the new group's ID, which the memberships then use, so the group
                // row has to exist first.
                var groupId = Insert(conn,
                    new GroupModel
                    {
                        Name = name,
                        Description = description,
                        MaximumMembers = (maximumMembers >= 1 ? maximumMembers : (int?)null),
                        CreationTime = DateTime.Now
                    },
                    i => i.Name, i => i.Description, i => i.MaximumMembers, i => i.CreationTime);

                // This uses the same connection, so the group and its memberships are written on
                // one connection, though no transaction is shown around them.
                InsertMemberships(conn, groupId, memberships);

                return groupId;
            }
        }

        /// <summary>
        /// Gets the group specified with the supplied ID.
        /// </summary>
        public GroupModel GetGroup(int groupId)
        {
            using (var conn = OpenConnection())
            {
                // Returns null when no group has this ID. Only name, description and member limit
                // are read, so Id and the time fields stay at their defaults.
                return Select(conn,
                    s => new GroupModel
                    {
                        Name = s.GetString(0),
                        Description = s.GetString(1),
                        MaximumMembers = s.GetNullableInt32(2)
                    },
                    s => s.Name, s => s.Description, s => s.MaximumMembers,
                    w => w.Id == groupId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Checks whether a user or a group with the name specified exists.
        /// </summary>
        public bool UserOrGroupExists(string name)
        {
            using (var conn = OpenConnection())
            {
                var count = SelectCount<UserModel>(conn, c => c.Id, w => w.Name == name);
                // The group table is only queried when no user has this name, so users and groups
                // share a single namespace.
                if (count < 1)
                    count = SelectCount<GroupModel>(conn, c => c.Id, w => w.Name == name);
                return (count > 0);
            }
        }

        /// <summary>
        /// Updates an existing group.
        /// </summary>
        public void UpdateGroup(int groupId, string description, int maximumMembers,
            IEnumerable<MembershipModel> memberships)
        {
            using (var conn = OpenConnection())
            {
                // The name is left out here and changes only through RenameGroup. A limit below 1
                // clears it, as in CreateGroup.
                Update(conn,
                    new GroupModel
                    {
                        Description = description,
                        MaximumMembers = (maximumMembers >= 1 ? maximumMembers : (int?)null),
                        LastModifiedTime = DateTime.Now
                    },
                    u => u.Description, u => u.MaximumMembers, u => u.LastModifiedTime,
                    w => w.Id == groupId);

                // The supplied memberships are passed to InsertMemberships after the update, with
                // the same group ID.
                InsertMemberships(conn, groupId, memberships);
            }
        }

        /// <summary>
        /// Renames an existing group.
        /// </summary>
        public void RenameGroup(int groupId, string newName)
        {
            using (var conn = OpenConnection())
            {
                Update(conn,
                    new GroupModel
                    {
                        Name = newName
                    },
                    u => u.Name,
                    w => w.Id == groupId);
            }
        }

        /// <summary>
        /// Deletes an existing group and all other associated information about the group if there is one.
        /// </summary>
        public void DeleteGroup(int groupId)
        {
            using (var conn = OpenConnection())
            {
                // Memberships and access entries go first and the group row last, mirroring
                // DeleteUser.
                Delete<MembershipModel>(conn, w => w.GroupId == groupId);
                Delete<AccessControlEntryModel>(conn, w => w.GroupId == groupId);
                DeleteUnusedAccessControlLists(conn);

                Delete<GroupModel>(conn, w => w.Id == groupId);
            }
        }

        /// <summary>
        /// Creates a membership record with the user and group IDs supplied.
        /// </summary>
        public void CreateMembership(int userId, int groupId)
        {
            using (var conn = OpenConnection())
            {
                // Every new membership is created as a plain member, never a group manager.
                Insert(conn,
                    new MembershipModel
                    {
                        UserId = userId,
                        GroupId = groupId,
                        IsGroupManager = false
                    },
                    i => i.UserId, i => i.GroupId, i => i.IsGroupManager);
            }
        }

        #endregion
    }
}
