/*
 * Deletes event rows and checks whether an event belongs to a group, then maps data-reader rows to
 * model objects. Each mapper reads columns with an OrdinalDataReader, whose getters take no column
 * index, so the reads follow the order of the property initializers. Each query's SELECT list must
 * therefore put its columns in that same order. Root folder mappers also turn the stored location
 * text into a path with the instance's _encryptionKey.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using GleamTech.Data;
using GleamTech.FileVista.Models;
using GleamTech.FileSystems;
using GleamTech.Providers;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// The cutoff is the current local time minus the given days. With days = 30, every event
        /// dated more than 30 days ago is deleted. With days = 0, every event dated before now is
        /// deleted. A negative value moves the cutoff into the future.
        /// </summary>
        public void DeleteOldEvents(int days)
        {
            using (var connection = OpenConnection())
                Delete<EventModel>(connection, o => o.DateTime < DateTime.Now.AddDays(-1 * days));
        }

        /// <summary>
        /// Returns true when the event was logged by a user who is a member of groupId. The event's
        /// User column is joined to the User table by name, not by id. Members who are group
        /// managers only count when they are groupManagerId itself, and anyone in the
        /// administrators group never counts. For example, an event by a manager of the group who
        /// is not groupManagerId returns false.
        /// </summary>
        public bool EventOfGroupExists(int eventId, int groupId, int groupManagerId, int administratorsGroupId)
        {
            using (var connection = OpenConnection())
            using (var command = connection.CreateCommand())
            {
                //language=vistadb
                command.CommandText = @"
                        SELECT COUNT([Event].[Id])
                        FROM   [Event]
                               INNER JOIN [User]
                                       ON [Event].[User] = [User].[Name]
                               INNER JOIN [Membership]
                                       ON [Membership].[UserId] = [User].[Id]
                        WHERE  [Event].[Id] = @EventId
                               AND [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                     OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";

                // Each parameter takes its database type from the matching model property
                // expression. @GroupManagerId is compared against Membership.UserId, so it uses
                // the UserId property.
                command.AddParameter<EventModel>("@EventId", o => o.Id, eventId);
                command.AddParameter<MembershipModel>("@GroupId", o => o.GroupId, groupId);
                command.AddParameter<MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId);
                command.AddParameter<MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId);

                var result = command.ExecuteScalar();
                // If the scalar comes back as DBNull, it is treated as a count of zero instead of
                // being passed to Convert.
                var count = (result != DBNull.Value ? Convert.ToInt32(result) : 0);

                return count > 0;
            }
        }

        /// <summary>
        /// No predicate is given, so every event row is removed.
        /// </summary>
        public void DeleteEvents()
        {
            using (var connection = OpenConnection())
                Delete<EventModel>(connection);
        }

        #region SelectAll

        /// <summary>
        /// Name is read first and Value second, so the query must select the name column before the
        /// value column.
        /// </summary>
        private SettingModel _SelectSetting(OrdinalDataReader reader) =>
            new SettingModel
            {
                Name = reader.GetString(),
                Value = reader.GetString()
            };

        /// <summary>
        /// Fourteen columns are read in a fixed order. The integer type code is cast straight to
        /// UserType, and the display culture, format culture and password may be null.
        /// </summary>
        private UserModel _SelectUser(OrdinalDataReader reader) =>
            new UserModel
            {
                Id = reader.GetInt32(),
                Name = reader.GetString(),
                FullName = reader.GetString(),
                Type = (UserType)reader.GetInt32(),
                DisplayCulture = reader.GetNullableString(),
                FormatCulture = reader.GetNullableString(),
                Password = reader.GetNullableString(),
                PasswordNeverExpires = reader.GetBoolean(),
                CannotChangePassword = reader.GetBoolean(),
                ForceChangePassword = reader.GetBoolean(),
                IsDisabled = reader.GetBoolean(),
                IsLockedOut = reader.GetBoolean(),
                LoginCount = reader.GetInt32(),
                PasswordModifiedTime = reader.GetDateTime()
            };

        /// <summary>
        /// Id is not read here, and neither are the password nor the culture columns. Email and
        /// Description are read as non-null strings, unlike the nullable culture columns of
        /// _SelectUser.
        /// </summary>
        private UserModel _SelectUserForEdit(OrdinalDataReader reader) =>
            new UserModel
            {
                Name = reader.GetString(),
                FullName = reader.GetString(),
                Email = reader.GetString(),
                Description = reader.GetString(),
                Type = (UserType)reader.GetInt32(),
                PasswordNeverExpires = reader.GetBoolean(),
                CannotChangePassword = reader.GetBoolean(),
                ForceChangePassword = reader.GetBoolean(),
                IsDisabled = reader.GetBoolean(),
                IsLockedOut = reader.GetBoolean()
            };

        /// <summary>
        /// Eight user columns are read. LastLoginTime and LastModifiedTime may be null, and
        /// CreationTime may not.
        /// </summary>
        private UserModel _SelectUserIncludingMembership(OrdinalDataReader reader) =>
            new UserModel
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

        /// <summary>
        /// MaximumMembers may be null, and that null value is kept in the model.
        /// </summary>
        private GroupModel _SelectGroup(OrdinalDataReader reader) =>
            new GroupModel
            {
                Name = reader.GetString(),
                Description = reader.GetString(),
                MaximumMembers = reader.GetNullableInt32()
            };

        /// <summary>
        /// Only the Id column is read, so the other properties of the model keep their defaults.
        /// </summary>
        private AccessControlListModel _SelectAccessControlListIncludingEntries(OrdinalDataReader reader) =>
            new AccessControlListModel
            {
                Id = reader.GetInt32()
            };

        /// <summary>
        /// Expiration time, hit limit, password and URL version may each be null. Id, name, folder
        /// flag and force-save flag may not.
        /// </summary>
        private PublicLinkModel _SelectPublicLink(OrdinalDataReader reader) =>
            new PublicLinkModel
            {
                Id = reader.GetInt32(),
                NameForUrl = reader.GetString(),
                IsFolder = reader.GetBoolean(),
                ForceSave = reader.GetBoolean(),
                ExpirationTime = reader.GetNullableDateTime(),
                HitLimit = reader.GetNullableInt32(),
                Password = reader.GetNullableString(),
                UrlVersion = reader.GetNullableInt32()
            };

        /// <summary>
        /// Only UserId is read, even though the query behind it must supply exactly that one column
        /// first.
        /// </summary>
        private PublicLinkModel _SelectPublicLinkNameAndUserId(OrdinalDataReader reader) =>
            new PublicLinkModel
            {
                UserId = reader.GetInt32()
            };

        /// <summary>
        /// Type is kept as a plain int here and is not cast to an enum, unlike UserModel.Type.
        /// </summary>
        private EventModel _SelectEvent(OrdinalDataReader reader) =>
            new EventModel
            {
                Type = reader.GetInt32(),
                DateTime = reader.GetDateTime(),
                User = reader.GetString(),
                Description = reader.GetString()
            };

        #endregion

        #region The Rest

        /// <summary>
        /// The stored location string is parsed with the _encryptionKey value before use, so the raw column is
        /// not used directly as a path.
        /// </summary>
        private RootFolderModel _SelectRootFolder(OrdinalDataReader reader) =>
            new RootFolderModel
            {
                Id = reader.GetInt32(),
                Name = reader.GetString(),
                Description = reader.GetString(),
                Location = (string)Location.ParseSecured(reader.GetString(), _encryptionKey),
                CreationTime = reader.GetDateTime(),
                LastModifiedTime = reader.GetNullableDateTime()
            };

        /// <summary>
        /// The column order here is name, location, description, which differs from
        /// _SelectRootFolder. The matching query must list the location column before the
        /// description column.
        /// </summary>
        private RootFolderModel _SelectRootFolderStartingWith(OrdinalDataReader reader) =>
            new RootFolderModel
            {
                Name = reader.GetString(),
                Location = (string)Location.ParseSecured(reader.GetString(), _encryptionKey),
                Description = reader.GetString()
            };

        #endregion
    }
}
