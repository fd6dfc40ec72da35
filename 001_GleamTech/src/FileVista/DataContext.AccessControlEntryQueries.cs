/*
 * Reads access control entries and audit events from the database as lazily enumerated model
 * sequences, one partial DataContext method per query. Each method opens its own connection, binds
 * typed parameters, runs a SQL text command and yields one model per row, filling nested list,
 * user and root folder models from the joined columns. Because the methods are iterators, no query
 * runs until the result is enumerated. The connection, command and reader stay open until
 * enumeration finishes or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq.Expressions;
using GleamTech.Data;
using GleamTech.FileSystems;
using GleamTech.FileVista.Models;
using GleamTech.IO;
using GleamTech.Providers;
using GleamTech.Util;

namespace GleamTech.FileVista
{
	public partial class DataContext
	{
		/// <summary>
		/// Yields the user-level entries stored on one root folder for the users who belong to
		/// groupId. Other managers of that group and every member of the administrators group are
		/// left out, while groupManagerId itself is kept.
		/// </summary>
		public IEnumerable<AccessControlEntryModel> GetAccessControlEntryModelsOfRoot(int rootFolderId, int groupId, int groupManagerId, int administratorsGroupId)
		{
			// Inside an iterator these using blocks take effect on the first MoveNext, so the
			// connection is opened only then and is released when enumeration ends or is abandoned
			// through Dispose.
			using (var connection = OpenConnection())
			using (var command = connection.CreateCommand())
			{
				// The inner join on User drops entries whose UserId is null, such as group
				// entries, so UserId can be read below as a non-nullable int. A user with
				// IsGroupManager = 1 passes only when their id equals @GroupManagerId.
				command.CommandText = @"
                        SELECT [AccessControlEntry].[UserId],
                               [AccessControlEntry].[LimitDiskUsage],
                               [AccessControlEntry].[QuotaSize],
                               [AccessControlEntry].[QuotaUnit],
                               [AccessControlEntry].[RestrictFileTypes],
                               [AccessControlEntry].[AllowedFileTypes],
                               [AccessControlEntry].[DeniedFileTypes],
                               [AccessControlEntry].[AllowedPermissions],
                               [AccessControlEntry].[DeniedPermissions],
                               [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [AccessControlList].[Path],
                               [AccessControlList].[Inherit],
                               [User].[Name]
                        FROM   [AccessControlEntry]
                               INNER JOIN [AccessControlList]
                                       ON [AccessControlEntry].[AccessControlListId] = [AccessControlList].[Id]
                               INNER JOIN [User]
                                       ON [AccessControlEntry].[UserId] = [User].[Id]
                               INNER JOIN [Membership]
                                       ON [User].[Id] = [Membership].[UserId]
                        WHERE  [AccessControlList].[RootFolderId] = @RootFolderId
                               AND [Membership].[GroupId] = @GroupId
                               AND ( [Membership].[IsGroupManager] = 0
                                     OR [Membership].[UserId] = @GroupManagerId )
                               AND [Membership].[UserId] NOT IN (SELECT [UserId] 
                                                                 FROM [Membership] 
                                                                 WHERE [GroupId] = @AdministratorsGroupId)
                    ";

				command.AddParameter<AccessControlListModel>("@RootFolderId", x => x.RootFolderId, rootFolderId);
				command.AddParameter<MembershipModel>("@GroupId", x => x.GroupId, groupId);
				command.AddParameter<MembershipModel>("@GroupManagerId", x => x.UserId, groupManagerId);
				command.AddParameter<MembershipModel>("@AdministratorsGroupId", x => x.GroupId, administratorsGroupId);

				// The getters take no column argument, and object initializers run in textual
				// order, so the assignments must follow the SELECT list exactly; reordering either
				// one shifts every later field.
				using (var reader = command.ExecuteOrdinalReader())
					while (reader.Read())
						yield return new AccessControlEntryModel
						{
							UserId = reader.GetInt32(),
							LimitDiskUsage = reader.GetNullableBoolean(),
							QuotaSize = reader.GetNullableInt32(),
							QuotaUnit = reader.GetNullableInt32(),
							RestrictFileTypes = reader.GetNullableBoolean(),
							AllowedFileTypes = reader.GetNullableString(),
							DeniedFileTypes = reader.GetNullableString(),
							AllowedPermissions = reader.GetInt32(),
							DeniedPermissions = reader.GetInt32(),
							AllowedNotifications = reader.GetInt32(),
							DeniedNotifications = reader.GetInt32(),
							ParentAccessControlListModel = new AccessControlListModel
							{
								Path = reader.GetString(),
								Inherit = reader.GetBoolean()
							},
							UserModel = new UserModel
							{
								Name = reader.GetString()
							}
						};
			}
		}

		/// <summary>
		/// Yields the entries that apply to userId, either directly or through any group the user
		/// belongs to, across all root folders. Each row also carries its list and root folder, and
		/// some rows carry no entry at all.
		/// </summary>
		public IEnumerable<AccessControlEntryModel> GetAccessControlEntryModelsOfUser(int userId)
		{
			using (var connection = OpenConnection())
			using (var command = connection.CreateCommand())
			{
				// A T-SQL batch: @GroupTemp collects the user's groups, and @RootFolderTemp
				// collects the root folders whose root-path list has an entry for the user or one
				// of those groups. The final query keeps lists that have such an entry. It also
				// keeps lists under those root folders that are not the root, have Inherit = 0 and
				// have no matching entry; these come back with every entry column null.
				command.CommandText = @"
                        DECLARE @GroupTemp TABLE (
	                        Id int
                        );

                        INSERT INTO @GroupTemp (Id)
	                        SELECT [GroupId] 
	                        FROM [Membership] 
	                        WHERE [UserId] = @UserId

                        DECLARE @RootFolderTemp TABLE (
	                        Id int
                        );

                        INSERT INTO @RootFolderTemp (Id)
	                        SELECT DISTINCT [AccessControlList].[RootFolderId]
	                        FROM   [AccessControlList]
			                        INNER JOIN [AccessControlEntry]
					                        ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
						                        AND  
						                        ( 
							                        [AccessControlEntry].[UserId] = @UserId
							                        OR [AccessControlEntry].[GroupId] IN (SELECT [Id] FROM @GroupTemp)
						                        )
	                        WHERE [AccessControlList].[Path] = @Root

                        SELECT [AccessControlEntry].[UserId],
                                [AccessControlEntry].[GroupId],
                                [AccessControlEntry].[LimitDiskUsage],
                                [AccessControlEntry].[QuotaSize],
                                [AccessControlEntry].[QuotaUnit],
                                [AccessControlEntry].[RestrictFileTypes],
                                [AccessControlEntry].[AllowedFileTypes],
                                [AccessControlEntry].[DeniedFileTypes],
                                [AccessControlEntry].[AllowedPermissions],
                                [AccessControlEntry].[DeniedPermissions],
                                [AccessControlList].[RootFolderId],
                                [AccessControlList].[Path],
                                [AccessControlList].[Inherit],
                                [RootFolder].[Id],
                                [RootFolder].[Name],
                                [RootFolder].[Location]
                        FROM   [AccessControlList]
                                INNER JOIN [RootFolder]
                                        ON [AccessControlList].[RootFolderId] = [RootFolder].[Id]
                                LEFT JOIN @RootFolderTemp
                                        ON [RootFolder].[Id] = [@RootFolderTemp].[Id]
                                LEFT JOIN [AccessControlEntry]
                                        ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
					                        AND  
					                        ( 
						                        [AccessControlEntry].[UserId] = @UserId
						                        OR [AccessControlEntry].[GroupId] IN (SELECT [Id] FROM @GroupTemp)
					                        )
                        WHERE [AccessControlEntry].[UserId] IS NOT NULL 
		                        OR [AccessControlEntry].[GroupId] IS NOT NULL
		                        OR 
                                ( 
                                    [AccessControlList].[Inherit] = 0
                                    AND [AccessControlList].[Path] <> @Root 
                                    AND [@RootFolderTemp].[Id] IS NOT NULL
                                )
                    ";

				// @Root compares against AccessControlListModel.RootPath in two places, to find
				// the root-path list and to exclude it from the non-inheriting rows.
				command.AddParameter("@Root", AccessControlListModel.RootPath, DbType.String, 0);
				command.AddParameter<AccessControlEntryModel>("@UserId", x => x.UserId, userId);

				using (var reader = command.ExecuteOrdinalReader())
					while (reader.Read())
						yield return new AccessControlEntryModel
						{
							UserId = reader.GetNullableInt32(),
							GroupId = reader.GetNullableInt32(),
							LimitDiskUsage = reader.GetNullableBoolean(),
							QuotaSize = reader.GetNullableInt32(),
							QuotaUnit = reader.GetNullableInt32(),
							RestrictFileTypes = reader.GetNullableBoolean(),
							AllowedFileTypes = reader.GetNullableString(),
							DeniedFileTypes = reader.GetNullableString(),
							AllowedPermissions = reader.GetNullableInt32() ?? 0,
							DeniedPermissions = reader.GetNullableInt32() ?? 0,
							ParentAccessControlListModel = new AccessControlListModel
							{
								RootFolderId = reader.GetInt32(),
								Path = reader.GetString(),
								Inherit = reader.GetBoolean(),
								ParentRootFolderModel = new RootFolderModel
								{
									Id = reader.GetInt32(),
									Name = reader.GetString(),
									Location = (string)Location.ParseSecured(reader.GetString(), _encryptionKey)
								}
							}
						};
			}
		}

		/// <summary>
		/// Yields audit events whose user name matches a loose pattern, whose type fits within the
		/// types bit mask and whose time is at or after fromDate and before toDate.
		/// </summary>
		public IEnumerable<EventModel> GetEventModels(string user, DateTime fromDate, DateTime toDate, int types)
		{
			using (var connection = OpenConnection())
			using (var command = connection.CreateCommand())
			{
				// The mask test keeps an event only if all of its Type bits are set in @Types.
				// With types = 5, Type 1 and Type 4 pass but Type 2 and Type 6 do not. Type 0
				// always passes because 5 & 0 = 0.
				command.CommandText = @"
                        SELECT [Id],
                               [Type],
                               [DateTime],
                               [User]
                        FROM   [Event]
                        WHERE  (@Types & [Type]) = [Type]
                               AND [User] LIKE @User
                               AND [DateTime] >= @FromDate
                               AND [DateTime] < @ToDate 
                    ";

				command.AddParameter<EventModel>("@Types", x => x.Type, types);
				// Spaces become wildcards and the value is wrapped in %, so "john smith" becomes
				// "%john%smith%". A null user throws on Replace, and because this is an iterator
				// the exception surfaces on the first MoveNext rather than at the call.
				command.AddParameter<EventModel>("@User", x => x.User, '%' + user.Replace(' ', '%') + '%');
				// FromDate is inclusive and ToDate is exclusive, so consecutive ranges that share
				// a boundary do not return the same event twice.
				command.AddParameter<EventModel>("@FromDate", x => x.DateTime, fromDate);
				command.AddParameter<EventModel>("@ToDate", x => x.DateTime, toDate);

				using (var reader = command.ExecuteOrdinalReader())
					while (reader.Read())
						yield return new EventModel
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
