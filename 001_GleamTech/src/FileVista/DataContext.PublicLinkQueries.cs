/*
 * Streams access-control entries and public links out of the database as model objects. Each
 * method opens its own connection and command, sets the SQL text and parameters, then yields one
 * model per row. Their property initializers follow the SELECT column order, matching the reader's
 * parameterless getters. Because the methods are iterators, no query runs until enumeration
 * starts, and the connection stays open until enumeration ends or the enumerator is disposed. The
 * filtered GetPublicLinks overload extends its WHERE clause depending on which caller ids are
 * supplied.
 */
using GleamTech.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
	public partial class DataContext : DbProvider
	{
		/// <summary>
		/// Returns one row per user who has notification settings on an access-control list. The
		/// first half of the UNION covers direct user entries. It also keeps lists that do not
		/// inherit and are not the root path even when they have no user entry; those rows come
		/// back with null entry and user columns through the LEFT JOIN. The second half expands
		/// each group entry into one row per member of that group. UNION ALL keeps duplicates, so a
		/// user reached both directly and through a group appears more than once.
		/// </summary>
		public IEnumerable<AccessControlEntryModel> GetAclEntries()
		{
			using (var connection = OpenConnection())
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText =
					@"
						SELECT [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [AccessControlList].[RootFolderId],
                               [AccessControlList].[Path],
                               [AccessControlList].[Inherit],
							   [User].[Id],
                               [User].[Name],
                               [User].[FullName],
                               [User].[Email]
                        FROM   [AccessControlList]
                               LEFT JOIN ( [AccessControlEntry]
							   			   INNER JOIN [User]
                                      		       ON [AccessControlEntry].[UserId] = [User].[Id] )
                                      ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
						WHERE [AccessControlEntry].[UserId] IS NOT NULL 
							  OR ( [AccessControlList].[Inherit] = 0
                        		   AND [AccessControlList].[Path] <> @Root )
                        UNION ALL
                        SELECT [AccessControlEntry].[AllowedNotifications],
                               [AccessControlEntry].[DeniedNotifications],
                               [AccessControlList].[RootFolderId],
                               [AccessControlList].[Path],
                               [AccessControlList].[Inherit],
							   [User].[Id],
                               [User].[Name],
                               [User].[FullName],
                               [User].[Email]
                        FROM   [AccessControlList]
                               INNER JOIN [AccessControlEntry]
                                       ON [AccessControlList].[Id] = [AccessControlEntry].[AccessControlListId]
                               INNER JOIN [Group]
                                       ON [AccessControlEntry].[GroupId] = [Group].[Id]
							   INNER JOIN [Membership]
							   		   ON [Group].[Id] = [Membership].[GroupId]
                               INNER JOIN [User]
							   		   ON [Membership].[UserId] = [User].[Id]
                    ";
					
					// Binds the root path so that the no-entry case in the first half skips the
					// root list.
					command.AddParameter("@Root", AccessControlListModel.RootPath, DbType.String);

					using (var reader = command.ExecuteOrdinalReader())
					{
						while (reader.Read())
						{
							// Null notification and user id columns collapse to 0. A list row with
							// no entry therefore yields Allowed and Denied of 0, a user Id of 0,
							// and null Name, FullName and Email.
							yield return new AccessControlEntryModel
							{
								AllowedNotifications = (int?)reader.GetNullableInt32() ?? default(int),
								DeniedNotifications = (int?)reader.GetNullableInt32() ?? default(int),
								ParentAccessControlListModel = new AccessControlListModel
								{
									RootFolderId = reader.GetInt32(),
									Path = reader.GetString(),
									Inherit = reader.GetBoolean()
								},
								UserModel = new UserModel
								{
									Id = (int?)reader.GetNullableInt32() ?? default(int),
									Name = reader.GetNullableString(),
									FullName = reader.GetNullableString(),
									Email = reader.GetNullableString()
								}
							};
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns every public link with its owner's user name and root folder name. The inner
		/// joins drop any link whose user or root folder row does not match.
		/// </summary>
		public IEnumerable<PublicLinkModel> GetPublicLinks()
		{
			using (var connection = OpenConnection())
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Name],
                               [PublicLink].[Path],
                               [PublicLink].[Name],
                               [PublicLink].[NameForUrl],
                               [PublicLink].[ExpirationTime],
                               [PublicLink].[HitLimit],
                               [PublicLink].[HitCount],
                               [PublicLink].[LastHitTime],
                               [PublicLink].[CreationTime],
                               [PublicLink].[LastModifiedTime],
                               [PublicLink].[UrlVersion]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                    ";

					using (var reader = command.ExecuteOrdinalReader())
					{
						// Initializers run in the same order as the thirteen selected columns.
						// Reordering either side would read the wrong column into a property.
						while (reader.Read())
							yield return new PublicLinkModel
							{
								Id = reader.GetInt32(),
								UserName = reader.GetString(),
								RootFolderName = reader.GetString(),
								Path = reader.GetString(),
								Name = reader.GetString(),
								NameForUrl = reader.GetString(),
								ExpirationTime = reader.GetNullableDateTime(),
								HitLimit = reader.GetNullableInt32(),
								HitCount = reader.GetInt32(),
								LastHitTime = reader.GetNullableDateTime(),
								CreationTime = reader.GetDateTime(),
								LastModifiedTime = reader.GetNullableDateTime(),
								UrlVersion = reader.GetNullableInt32(),
							};
					}
				}
			}
		}

		/// <summary>
		/// Finds links matching an exact root folder id, path and name, optionally narrowed by who
		/// may see them. ownerId takes precedence: if it is set, the group arguments are ignored.
		/// The group-manager filter applies only when ownerId is null and both group ids are
		/// present. If neither condition holds, every matching link is returned regardless of
		/// owner.
		/// </summary>
		public IEnumerable<PublicLinkModel> GetPublicLinks(int rootFolderId, string path, string name, int? ownerId, int? groupManagerId, int? administratorsGroupId)
		{
			using (var connection = OpenConnection())
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = @"
                        SELECT [PublicLink].[Id],
                               [User].[Name],
                               [RootFolder].[Name],
                               [PublicLink].[Path],
                               [PublicLink].[Name],
                               [PublicLink].[NameForUrl],
                               [PublicLink].[ExpirationTime],
                               [PublicLink].[HitLimit],
                               [PublicLink].[HitCount],
                               [PublicLink].[LastHitTime],
                               [PublicLink].[CreationTime],
                               [PublicLink].[LastModifiedTime],
                               [PublicLink].[UrlVersion]
                        FROM   [PublicLink]
                               INNER JOIN [User]
                                       ON [PublicLink].[UserId] = [User].[Id]
                               INNER JOIN [RootFolder]
                                       ON [PublicLink].[RootFolderId] = [RootFolder].[Id]
                        WHERE  [PublicLink].[RootFolderId] = @RootFolderId
                               AND [PublicLink].[Path] = @Path
                               AND [PublicLink].[Name] = @Name
                    ";
					// The three base parameters are always bound, so the fixed WHERE clause never
					// references a missing parameter.
					command.AddParameter<PublicLinkModel>("@RootFolderId", o => o.RootFolderId, rootFolderId);
					command.AddParameter<PublicLinkModel>("@Path", o => o.Path, path);
					command.AddParameter<PublicLinkModel>("@Name", o => o.Name, name);

					if (ownerId != null)
					{
						// The appended text starts with AND, so it extends the existing WHERE
						// clause. Only the parameter name is concatenated; the value travels as a
						// parameter.
						command.CommandText += @"
                               AND [PublicLink].[UserId] = @OwnerId
                        ";
						command.AddParameter<PublicLinkModel>("@OwnerId", o => o.UserId, ownerId.Value);
					}
					else if (groupManagerId != null && administratorsGroupId != null)
					{
						// Keeps links owned by members of groups the manager manages, excluding
						// anyone in the administrators group. Example: user 5 is manager of group
						// 3, whose members are 5, 7 and 9, and 9 also belongs to administrators
						// group 1. Links owned by 5 and 7 pass, and those owned by 9 do not.
						command.CommandText += @"
                               AND [PublicLink].[UserId] 
                                   IN 
                                   ( 
                                        SELECT [UserId] 
									    FROM [Membership]
                                        WHERE [Membership].[GroupId] IN (SELECT [GroupId] 
                                                                         FROM [Membership] 
                                                                         WHERE [IsGroupManager] = 1
                                                                               AND [UserId] = @GroupManagerId)
											  AND [Membership].[UserId] NOT IN (SELECT [UserId] 
																				FROM [Membership] 
																				WHERE [GroupId] = @AdministratorsGroupId)
                                   )
                        ";
						// These two parameters are tied to MembershipModel properties because the
						// subqueries compare them against Membership columns, not PublicLink
						// columns.
						command.AddParameter<MembershipModel>("@GroupManagerId", o => o.UserId, groupManagerId.Value);
						command.AddParameter<MembershipModel>("@AdministratorsGroupId", o => o.GroupId, administratorsGroupId.Value);
					}

					// The mapping repeats the unfiltered overload's column order, which the
					// appended conditions leave unchanged.
					using (var reader = command.ExecuteOrdinalReader())
					{
						while (reader.Read())
							yield return new PublicLinkModel
							{
								Id = reader.GetInt32(),
								UserName = reader.GetString(),
								RootFolderName = reader.GetString(),
								Path = reader.GetString(),
								Name = reader.GetString(),
								NameForUrl = reader.GetString(),
								ExpirationTime = reader.GetNullableDateTime(),
								HitLimit = reader.GetNullableInt32(),
								HitCount = reader.GetInt32(),
								LastHitTime = reader.GetNullableDateTime(),
								CreationTime = reader.GetDateTime(),
								LastModifiedTime = reader.GetNullableDateTime(),
								UrlVersion = reader.GetNullableInt32(),
							};
					}
				}
			}
		}
	}
}
