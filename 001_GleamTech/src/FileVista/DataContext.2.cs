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
        /// Returns users filtered by who is asking: an administrator, a caller passing -1 as
        /// groupManagerId, or a group manager with a positive id. Any other groupManagerId (0 or
        /// below, except -1) yields nothing.
        /// </summary>
        public IEnumerable<UserModel> GetUsersOfGroup(int groupId, int groupManagerId, int administratorsGroupId)
        {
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
                    yield return user;
                }
            }
            else if (groupManagerId == -1)
            {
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
                // Both id sets are fetched once, before enumeration, and are then reused inside
                // every filter lambda below.
                var managableGroupIds = GetGroupIdsManageableBy(groupManagerId, false, false);
                var administrableUserIds = GetUserIdsAdministrableBy(groupManagerId);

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

        /// <summary>
        /// Admins, or users allowed to manage any principal, see every match; everyone else sees
        /// only users in groups they can manage, and Active Directory users only when those users
        /// are also administrable by them.
        /// </summary>
        public IEnumerable<UserModel> SearchUsers(string name)
        {
            // The connection stays open until enumeration finishes or the enumerator is disposed,
            // because this is an iterator method.
            using var connection = OpenConnection();

            var searchQuery = SearchManager.SearchUsers(name);

            // Returning early here skips loading the manageable group and user id sets, which are
            // needed only for the restricted branch.
            if (AdministratorModel.Current != null ||
                AppHelper.FileManagerSettings.ApplicationAdministration.CanManageAnyPrincipal)
            {
                foreach (var user in Select<UserModel>(connection, searchQuery)
                    .FilterPassword())
                    yield return user;
                yield break;
            }

            var managableGroupIds = GetGroupIdsManageableBy(CurrentUserId, false, false);
            var administrableUserIds = GetUserIdsAdministrableBy(CurrentUserId);

            foreach (var user in Select<UserModel>(connection, searchQuery
                    .Where(u => (administrableUserIds.Contains(u.Id) || u.PrincipalType != PrincipalType.ActiveDirectory) &&
                                managableGroupIds.Contains(u.GroupId)))
                .FilterPassword())
                yield return user;
        }

        public IEnumerable<UserModel> SearchUsersOfGroup(string name, int groupId, int groupManagerId,
            int administratorsGroupId)
        {
            using var connection = OpenConnection();

            // This compares a user id with administratorsGroupId, so it drops only the user whose
            // id equals that number.
            var searchQuery = SearchManager.SearchUsers(name).Where(user => user.Id != administratorsGroupId);

            if (AdministratorModel.Current != null)
            {
                foreach (var user in Select<UserModel>(connection, searchQuery)
                    .FilterPassword())
                    yield return user;
                yield break;
            }

            // With -1 as groupManagerId, results are limited only to the requested group, with no
            // manageability check.
            if (groupManagerId == -1)
            {
                foreach (var user in Select<UserModel>(connection, searchQuery
                        .Where(u => u.GroupId == groupId))
                    .FilterPassword())
                    yield return user;
                yield break;
            }

            // Unlike the -1 branch, this also requires the group to be manageable by
            // groupManagerId, so asking for an unmanageable groupId returns nothing.
            if (groupManagerId > 0)
            {
                var managableGroupIds = GetGroupIdsManageableBy(groupManagerId, false, false);
                var administrableUserIds = GetUserIdsAdministrableBy(groupManagerId);

                foreach (var user in Select<UserModel>(connection, searchQuery
                        .Where(u => (administrableUserIds.Contains(u.Id) || u.PrincipalType != PrincipalType.ActiveDirectory) &&
                                    managableGroupIds.Contains(u.GroupId) && u.GroupId == groupId))
                    .FilterPassword())
                    yield return user;
            }
        }

        /// <summary>
        /// loginCount is the caller's count before this login; the stored value is one more, e.g. 4
        /// becomes 5.
        /// </summary>
        public void UpdateUserLoginInfo(int userId, string displayCulture, int loginCount)
        {
            using var connection = OpenConnection();
            // Only the three listed columns are written; other properties of the new UserModel are
            // ignored.
            Update(connection, new UserModel
                {
                    DisplayCulture = displayCulture,
                    LoginCount = loginCount + 1,
                    LastLoginTime = DateTime.Now
                },
                u => u.DisplayCulture,
                u => u.LoginCount,
                u => u.LastLoginTime,
                w => w.Id == userId);
        }

        public void UpdateUser(int userId,
            string fullName, string email, string description, bool passwordNeverExpires, bool cannotChangePassword,
            bool forceChangePassword, bool isDisabled, bool isLockedOut)
        {
            using var connection = OpenConnection();

            // The password and name are not touched here; use SetUserPassword and RenameUser for
            // those.
            Update(connection, new UserModel
                {
                    FullName = fullName,
                    Email = email,
                    Description = description,
                    PasswordNeverExpires = passwordNeverExpires,
                    CannotChangePassword = cannotChangePassword,
                    ForceChangePassword = forceChangePassword,
                    IsDisabled = isDisabled,
                    IsLockedOut = isLockedOut,
                    LastModifiedTime = DateTime.Now
                },
                u => u.FullName,
                u => u.Email,
                u => u.Description,
                u => u.PasswordNeverExpires,
                u => u.CannotChangePassword,
                u => u.ForceChangePassword,
                u => u.IsDisabled,
                u => u.IsLockedOut,
                u => u.LastModifiedTime,
                w => w.Id == userId);
        }

        public void UpdateUserSettings(int userId, string displayCulture, string formatCulture)
        {
            using var connection = OpenConnection();
            Update(connection,
                new UserModel {DisplayCulture = displayCulture, FormatCulture = formatCulture},
                u => u.DisplayCulture,
                u => u.FormatCulture,
                w => w.Id == userId);
        }

        /// <summary>
        /// Matches by name, so every row with that name is locked; if nothing matches, nothing
        /// changes.
        /// </summary>
        public void LockOutUser(string name)
        {
            using var connection = OpenConnection();
            Update(connection,
                new UserModel {IsLockedOut = true},
                u => u.IsLockedOut,
                w => w.Name == name);
        }

        /// <summary>
        /// The plain password is hashed by CryptoManager before it is stored. Setting a password
        /// also clears the lockout.
        /// </summary>
        public void SetUserPassword(int userId, string password, bool forceChangePassword)
        {
            using var connection = OpenConnection();
            Update(connection,
                new UserModel
                {
                    Password = CryptoManager.CreatePassword(password),
                    ForceChangePassword = forceChangePassword,
                    IsLockedOut = false,
                    PasswordModifiedTime = DateTime.Now
                },
                u => u.Password,
                u => u.ForceChangePassword,
                u => u.IsLockedOut,
                u => u.PasswordModifiedTime,
                w => w.Id == userId);
        }

        /// <summary>
        /// No uniqueness check is made here; callers can use UserExists first.
        /// </summary>
        public void RenameUser(int userId, string newName)
        {
            using var connection = OpenConnection();
            Update(connection,
                new UserModel {Name = newName},
                u => u.Name,
                w => w.Id == userId);
        }

        public bool UserExists(string name)
        {
            using var connection = OpenConnection();
            // Counting ids is enough to test presence; any count above zero means the name is
            // taken.
            return SelectCount<UserModel>(connection, c => c.Id, w => w.Name == name) > 0;
        }
    }
}
