/*
 * Reads and writes application settings and user records through the DbProvider base class. Each
 * method opens its own connection and disposes it before returning. Setting writes take a batch of
 * SettingModel items keyed by Name. User creation fills a UserModel with fixed defaults and lists
 * the columns to insert, while lookups list the columns to read and map each row back into a
 * UserModel. This class sets state only in its constructor, so its methods need no particular call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using GleamTech.Cryptography;
using GleamTech.Data;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Set once from the constructor argument and never reassigned here.
        /// </summary>
        private readonly string _encryptionKey;

        /// <summary>
        /// The provider name and connection string pass straight to DbProvider; only the key is
        /// kept by this class.
        /// </summary>
        public DataContext(string provider, string connectionString, string encryptionKey)
            : base(provider, connectionString)
        {
            _encryptionKey = encryptionKey;
        }

        public void CreateSettings(IEnumerable<SettingModel> settings)
        {
            // Every setting in the batch is inserted over this one connection, writing only its
            // Name and Value columns.
            using (var connection = OpenConnection())
                InsertMultiple(connection, settings, i => i.Name, i => i.Value);
        }

        public void UpdateSettings(IEnumerable<SettingModel> settings)
        {
            // Value is the column written and Name is the match key, so a setting's name is never
            // changed here.
            using (var connection = OpenConnection())
                UpdateMultiple(connection, settings, i => i.Value, w => w.Name);
        }

        /// <summary>
        /// Creates an Application-type user whose sign-in flags come from the caller, and returns
        /// the result of Insert.
        /// </summary>
        public int CreateUser
        (
            string name,
            string fullName,
            string email,
            string description,
            string password,
            bool passwordNeverExpires,
            bool cannotChangePassword,
            bool forceChangePassword,
            bool isDisabled
        )
        {
            // Password holds the result of CryptoManager.CreatePassword, never the plain text
            // passed in. CreationTime and PasswordModifiedTime each read DateTime.Now separately,
            // in local time, so they can differ by a few ticks.
            using (var connection = OpenConnection())
            {
                // The selector list names exactly the columns written. A property that is set on
                // the model but left out of that list would not reach the table.
                return Insert(connection, new UserModel
                {
                    Name = name,
                    FullName = fullName,
                    Email = email,
                    Description = description,
                    Type = UserType.Application,
                    Password = CryptoManager.CreatePassword(password),
                    PasswordNeverExpires = passwordNeverExpires,
                    CannotChangePassword = cannotChangePassword,
                    ForceChangePassword = forceChangePassword,
                    IsDisabled = isDisabled,
                    IsLockedOut = false,
                    CreationTime = DateTime.Now,
                    LoginCount = 0,
                    DidSignUp = false,
                    SignUpConfirmed = false,
                    PasswordModifiedTime = DateTime.Now
                },
                    i => i.Name,
                    i => i.FullName,
                    i => i.Email,
                    i => i.Description,
                    i => i.Type,
                    i => i.Password,
                    i => i.PasswordNeverExpires,
                    i => i.CannotChangePassword,
                    i => i.ForceChangePassword,
                    i => i.IsDisabled,
                    i => i.IsLockedOut,
                    i => i.CreationTime,
                    i => i.LoginCount,
                    i => i.DidSignUp,
                    i => i.SignUpConfirmed,
                    i => i.PasswordModifiedTime);
            }
        }

        /// <summary>
        /// Creates a user of the given type with password changes locked (PasswordNeverExpires and
        /// CannotChangePassword both true). It never assigns Password, yet still lists it among the
        /// inserted columns, so that column gets whatever default UserModel.Password holds.
        /// </summary>
        public int CreateUser(string name, string fullName, string email, string description, UserType type)
        {
            using (var connection = OpenConnection())
            {
                return Insert(connection, new UserModel
                {
                    Name = name,
                    FullName = fullName,
                    Email = email,
                    Description = description,
                    Type = type,
                    PasswordNeverExpires = true,
                    CannotChangePassword = true,
                    ForceChangePassword = false,
                    IsDisabled = false,
                    IsLockedOut = false,
                    CreationTime = DateTime.Now,
                    LoginCount = 0,
                    DidSignUp = false,
                    SignUpConfirmed = false,
                    PasswordModifiedTime = DateTime.Now
                },
                    i => i.Name,
                    i => i.FullName,
                    i => i.Email,
                    i => i.Description,
                    i => i.Type,
                    i => i.Password,
                    i => i.PasswordNeverExpires,
                    i => i.CannotChangePassword,
                    i => i.ForceChangePassword,
                    i => i.IsDisabled,
                    i => i.IsLockedOut,
                    i => i.CreationTime,
                    i => i.LoginCount,
                    i => i.DidSignUp,
                    i => i.SignUpConfirmed,
                    i => i.PasswordModifiedTime);
            }
        }

        public UserModel GetUser(string name)
        {
            // The reads in the initializer take no column index, so they consume columns in the
            // same order as the selector list that follows. Adding, removing or reordering a
            // column means changing both lists together.
            using (var connection = OpenConnection())
                return Select(connection, r => new UserModel
                {
                    Id = r.GetInt32(),
                    Name = r.GetString(),
                    FullName = r.GetString(),
                    Type = (UserType)r.GetInt32(),
                    DisplayCulture = r.GetString(),
                    FormatCulture = r.GetString(),
                    Password = r.GetString(),
                    PasswordNeverExpires = r.GetBoolean(),
                    CannotChangePassword = r.GetBoolean(),
                    ForceChangePassword = r.GetBoolean(),
                    IsDisabled = r.GetBoolean(),
                    IsLockedOut = r.GetBoolean(),
                    LoginCount = r.GetInt32(),
                    PasswordModifiedTime = r.GetDateTime()
                },
                    s => s.Id,
                    s => s.Name,
                    s => s.FullName,
                    s => s.Type,
                    s => s.DisplayCulture,
                    s => s.FormatCulture,
                    s => s.Password,
                    s => s.PasswordNeverExpires,
                    s => s.CannotChangePassword,
                    s => s.ForceChangePassword,
                    s => s.IsDisabled,
                    s => s.IsLockedOut,
                    s => s.LoginCount,
                    s => s.PasswordModifiedTime,
                    w => w.Name == name)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Matches with LIKE rather than equality, so the name may be a pattern. With several
        /// matches, the first by Name order wins; for example, "a%" matching "alice" and "adam"
        /// returns "adam". Only Id and Name are filled in.
        /// </summary>
        public UserModel FindUser(string name)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [Id],
                               [Name]
                        FROM   [User]
                        WHERE  [Name] LIKE @Name ESCAPE '!'
                        ORDER  BY [Name] 
                    ";

                // The value goes in as a parameter; the caller's % wildcards stay, while a % or _
                // escaped with ! (as the caller escapes the typed user name) is an ordinary character.
                command.AddParameter(@"@Name", (Expression<Func<UserModel, object>>)(o => o.Name), name);

                // The reader is read at most once, so further matches are ignored.
                using (var reader = command.ExecuteOrdinalReader())
                    if (reader.Read())
                        return new UserModel
                        {
                            Id = reader.GetInt32(),
                            Name = reader.GetString(),
                        };
            }

            // Reached when the query returns no row.
            return null;
        }

        /// <summary>
        /// Reads profile and flag columns by Id but never Id itself, so the returned model's Id
        /// keeps its default value. The column order must still match the reads in the initializer.
        /// </summary>
        public UserModel GetUser(int userId)
        {
            using (var connection = OpenConnection())
                return Select(connection, r => new UserModel
                {
                    Name = r.GetString(),
                    FullName = r.GetString(),
                    Email = r.GetString(),
                    Description = r.GetString(),
                    Type = (UserType)r.GetInt32(),
                    PasswordNeverExpires = r.GetBoolean(),
                    CannotChangePassword = r.GetBoolean(),
                    ForceChangePassword = r.GetBoolean(),
                    IsDisabled = r.GetBoolean(),
                    IsLockedOut = r.GetBoolean()
                },
                    s => s.Name,
                    s => s.FullName,
                    s => s.Email,
                    s => s.Description,
                    s => s.Type,
                    s => s.PasswordNeverExpires,
                    s => s.CannotChangePassword,
                    s => s.ForceChangePassword,
                    s => s.IsDisabled,
                    s => s.IsLockedOut,
                    w => w.Id == userId)
                    .FirstOrDefault();
        }

    }
}
