/*
 * Reads and writes public link and event rows for the DataContext through its DbProvider helpers.
 * Each method opens its own connection and disposes it before returning, so no connection or
 * transaction is shared between calls. Lookups return null when no row matches, or 0 for the owner
 * id. The detailed link lookup joins the owning user and root folder and turns the stored folder
 * location back into a usable location with the context's encryption key. Each update overload
 * names the columns it sets and uses Id as the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using GleamTech.Data;
using GleamTech.Cryptography;
using GleamTech.FileSystems;
using GleamTech.FileUltimate;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public partial class DataContext : DbProvider
    {
        /// <summary>
        /// Returns only the eight listed columns. The getters take no ordinal, so they consume
        /// values in the order of the column selectors, and both lists must be reordered together.
        /// Returns null when no link has this id.
        /// </summary>
        public PublicLinkModel GetPublicLink(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new PublicLinkModel { Id = x.GetInt32(), NameForUrl = x.GetString(), IsFolder = x.GetBoolean(), ForceSave = x.GetBoolean(), ExpirationTime = x.GetNullableDateTime(), HitLimit = x.GetNullableInt32(), Password = x.GetNullableString(), UrlVersion = x.GetInt32() },
                    s => s.Id, s => s.NameForUrl, s => s.IsFolder, s => s.ForceSave, s => s.ExpirationTime, s => s.HitLimit, s => s.Password, s => s.UrlVersion,
                    w => w.Id == publicLinkId).FirstOrDefault();
        }

        /// <summary>
        /// Returns the full link with the owner's name and the root folder's id, name and location.
        /// Returns null when nothing matches.
        /// </summary>
        public PublicLinkModel GetPublicLink(int publicLinkId, string nameForUrl, int? urlVersion)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Id],
                               [RootFolder].[Name],
                               [RootFolder].[Location],
                               [PublicLink].[Path],
                               [PublicLink].[Name],
                               [PublicLink].[NameForUrl],
                               [PublicLink].[IsFolder],
                               [PublicLink].[ForceSave],
                               [PublicLink].[ExpirationTime],
                               [PublicLink].[HitLimit],
                               [PublicLink].[HitCount],
                               [PublicLink].[Password],
                               [PublicLink].[IsDisabled],
                               [PublicLink].[CreationTime]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                    ";

                // A nullable comparison, so a null urlVersion takes the else branch. Only version
                // 1 looks up by NameForUrl alone and ignores publicLinkId; every other value
                // requires both the id and the name to match.
                if (urlVersion == 1)
                {
                    command.CommandText += @"
                            WHERE  [NameForUrl] = @NameForUrl 
                        ";
                }
                else
                {
                    command.CommandText += @"
                            WHERE  [PublicLink].[Id] = @PublicLinkId 
                                   AND [NameForUrl] = @NameForUrl
                        ";

                    // Added only in this branch because the version 1 query has no @PublicLinkId
                    // placeholder.
                    command.AddParameter("@PublicLinkId", (PublicLinkModel s) => s.Id, publicLinkId);
                }

                command.AddParameter("@NameForUrl", (PublicLinkModel s) => s.NameForUrl, nameForUrl);

                // Only the first row read is used, so if several version 1 links share a
                // NameForUrl, whichever row the database returns first wins. The getters take no
                // ordinals and read left to right, so their order must match the SELECT list
                // exactly. The folder location is passed through Location.ParseSecured with
                // _encryptionKey before it is cast to string.
                using (var reader = command.ExecuteOrdinalReader())
                    if (reader.Read())
                        return new PublicLinkModel { Id = reader.GetInt32(), UserName = reader.GetString(), RootFolderId = reader.GetInt32(), RootFolderName = reader.GetString(), RootFolderLocation = (string)Location.ParseSecured(reader.GetString(), _encryptionKey), Path = reader.GetString(), Name = reader.GetString(), NameForUrl = reader.GetString(), IsFolder = reader.GetBoolean(), ForceSave = reader.GetBoolean(), ExpirationTime = reader.GetNullableDateTime(), HitLimit = reader.GetNullableInt32(), HitCount = reader.GetInt32(), Password = reader.GetNullableString(), IsDisabled = reader.GetBoolean(), CreationTime = reader.GetDateTime() };

                return null;
            }
        }

        /// <summary>
        /// Yields 0 when no link has this id, so callers cannot tell a missing link from a user id
        /// of 0.
        /// </summary>
        public int GetPublicLinkOwnerId(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new PublicLinkModel { UserId = x.GetInt32() }, s => s.UserId, w => w.Id == publicLinkId)
                    .FirstOrDefault()?.UserId ?? 0;
        }

        /// <summary>
        /// Sets NameForUrl and the settings and stamps LastModifiedTime with local time. HitCount
        /// and Password are not in the column list and keep their values.
        /// </summary>
        public void UpdatePublicLink(int publicLinkId, string nameForUrl, bool forceSave, DateTime? expirationTime, int? hitLimit, bool isDisabled)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, NameForUrl = nameForUrl, ForceSave = forceSave, ExpirationTime = expirationTime, HitLimit = hitLimit, IsDisabled = isDisabled, LastModifiedTime = DateTime.Now },
                    u => u.NameForUrl, u => u.ForceSave, u => u.ExpirationTime, u => u.HitLimit, u => u.IsDisabled, u => u.LastModifiedTime, w => w.Id);
        }

        /// <summary>
        /// Stores the result of CryptoManager.CreatePassword, not the given text. It does not touch
        /// LastModifiedTime.
        /// </summary>
        public void UpdatePublicLink(int publicLinkId, string password)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, Password = CryptoManager.CreatePassword(password) },
                    u => u.Password, w => w.Id);
        }

        /// <summary>
        /// The caller supplies the new absolute count; this overload writes it as given, along with
        /// the current local time as LastHitTime.
        /// </summary>
        public void UpdatePublicLink(int publicLinkId, int hitCount)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, HitCount = hitCount, LastHitTime = DateTime.Now },
                    u => u.HitCount, u => u.LastHitTime, w => w.Id);
        }

        /// <summary>
        /// Same as the overload that takes nameForUrl, but it leaves NameForUrl unchanged.
        /// </summary>
        public void UpdatePublicLink(int publicLinkId, bool forceSave, DateTime? expirationTime, int? hitLimit, bool isDisabled)
        {
            using (DbConnection connection = OpenConnection())
                Update(connection, new PublicLinkModel { Id = publicLinkId, ForceSave = forceSave, ExpirationTime = expirationTime, HitLimit = hitLimit, IsDisabled = isDisabled, LastModifiedTime = DateTime.Now },
                    u => u.ForceSave, u => u.ExpirationTime, u => u.HitLimit, u => u.IsDisabled, u => u.LastModifiedTime, w => w.Id);
        }

        public void DeletePublicLink(int publicLinkId)
        {
            using (DbConnection connection = OpenConnection())
                Delete<PublicLinkModel>(connection, w => w.Id == publicLinkId);
        }

        /// <summary>
        /// Descriptions over 3000 characters are cut to their first 3000, so a 3500-character text
        /// stores characters 0 to 2999. A null description throws when Length is read.
        /// </summary>
        public void CreateEvent(int eventType, string user, string description)
        {
            using (DbConnection connection = OpenConnection())
                Insert(connection,
                    new EventModel { Type = eventType, DateTime = DateTime.Now, User = user, Description = description.Length > 3000 ? description.Substring(0, 3000) : description },
                    i => i.Type, i => i.DateTime, i => i.User, i => i.Description);
        }

        /// <summary>
        /// Id is not selected, so the returned model keeps the default Id. Returns null when no
        /// event has this id.
        /// </summary>
        public EventModel GetEvent(int eventId)
        {
            using (DbConnection connection = OpenConnection())
                return Select(connection, x => new EventModel { Type = x.GetInt32(), DateTime = x.GetDateTime(), User = x.GetString(), Description = x.GetString() },
                    s => s.Type, s => s.DateTime, s => s.User, s => s.Description,
                    w => w.Id == eventId).FirstOrDefault();
        }

        /// <summary>
        /// Counts event rows by their Id column.
        /// </summary>
        public int GetNumberOfEvents()
        {
            using (DbConnection connection = OpenConnection())
                return SelectCount<EventModel>(connection,
                    c => c.Id);
        }
    }
}
