/*
 * Writes changes to single user rows and checks whether a user name is taken. Each method opens
 * its own connection and builds a UserModel holding only the new values. It passes that model to
 * the inherited Update together with selectors for the properties it set and a final filter on Id
 * or Name. Nothing is kept between calls, so the methods can be called in any order.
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
        /// loginCount is the count the caller already has, and the stored value is one more, so a
        /// caller passing 4 writes 5. The culture used for this login and the local login time are
        /// saved in the same update.
        /// </summary>
        public void UpdateUserLoginInfo(int userId, string displayCulture, int loginCount)
        {
            using var connection = OpenConnection();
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

        /// <summary>
        /// Writes the profile fields and account flags together and stamps LastModifiedTime. Name
        /// and password are left to RenameUser and SetUserPassword.
        /// </summary>
        public void UpdateUser(int userId,
            string fullName, string email, string description, bool passwordNeverExpires, bool cannotChangePassword,
            bool forceChangePassword, bool isDisabled, bool isLockedOut)
        {
            using var connection = OpenConnection();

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

        /// <summary>
        /// Unlike UpdateUser, this write does not touch LastModifiedTime.
        /// </summary>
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
        /// Rows are matched by Name, not Id, so the caller only needs the login name.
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
        /// The value stored is what CryptoManager.CreatePassword returns for the given password,
        /// not the password itself. IsLockedOut is cleared in the same write, so setting a password
        /// also unlocks the account.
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
        /// The new name is not checked here; UserExists is a separate call.
        /// </summary>
        public void RenameUser(int userId, string newName)
        {
            using var connection = OpenConnection();
            Update(connection,
                new UserModel {Name = newName},
                u => u.Name,
                w => w.Id == userId);
        }

        /// <summary>
        /// Counts Id over the rows whose Name matches and returns true for any count above zero.
        /// </summary>
        public bool UserExists(string name)
        {
            using var connection = OpenConnection();
            return SelectCount<UserModel>(connection, c => c.Id, w => w.Name == name) > 0;
        }
    }
}
