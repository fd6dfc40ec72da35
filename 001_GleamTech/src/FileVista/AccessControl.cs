/*
 * Builds the effective access rule for one path from access-control entry models. The constructor
 * copies a first entry. CombineExplicit merges further entries into it: it ORs the permission
 * flags, keeps the smaller disk quota and unions the file-type sets. CombineInherited, also
 * reached through InheritFrom, folds a parent rule in. All state lives in the privately set
 * properties, which these methods change in place. CombineInherited treats the rule's current
 * flags as the child's own, so merging explicit entries after inheriting would turn inherited
 * flags into explicit ones.
 */
using System;
using GleamTech.Web.UI;
using PermissionTypes = GleamTech.Web.UI.FileManagerPermissions;
using GleamTech.FileVista.Models;
using GleamTech.FileVista.Web;
using GleamTech.IO;

namespace GleamTech.FileVista
{
	public class AccessControl : IInheritable
	{
		/// <summary>
		/// Path and Inherit come from the entry's parent list model, not the entry itself. Quota is
		/// built only when both a size and a unit are present, so it can stay null even when
		/// LimitDiskUsage is true.
		/// </summary>
		public AccessControl(AccessControlEntryModel sourceModel)
		{
			Path = sourceModel.ParentAccessControlListModel.Path;
			Inherit = sourceModel.ParentAccessControlListModel.Inherit;
			AllowedPermissions = (PermissionTypes)sourceModel.AllowedPermissions;
			DeniedPermissions = (PermissionTypes)sourceModel.DeniedPermissions;

			LimitDiskUsage = sourceModel.LimitDiskUsage;
			if (sourceModel.QuotaSize != null && sourceModel.QuotaUnit != null)
			{
				Quota = new ByteSizeValue(sourceModel.QuotaSize.Value, (ByteSizeUnit)(sourceModel.QuotaUnit.Value));
			}

			RestrictFileTypes = sourceModel.RestrictFileTypes;
			AllowedFileTypes = FileTypeSet.Parse(sourceModel.AllowedFileTypes);
			DeniedFileTypes = FileTypeSet.Parse(sourceModel.DeniedFileTypes);
		}

		public string Path { get; private set; }
		public bool Inherit { get; private set; }
		public PermissionTypes AllowedPermissions { get; private set; }
		public PermissionTypes DeniedPermissions { get; private set; }

		/// <summary>
		/// Null means no choice was expressed, which differs from an explicit false. Both Combine
		/// methods branch on this three-way state.
		/// </summary>
		public bool? LimitDiskUsage { get; private set; }
		public ByteSizeValue Quota { get; private set; }

		public bool? RestrictFileTypes { get; private set; }
		public FileTypeSet AllowedFileTypes { get; private set; }
		public FileTypeSet DeniedFileTypes { get; private set; }

		/// <summary>
		/// Permission flags are ORed, so a bit set by either entry stays set. For example, allowed
		/// 0011 merged with 0100 gives 0111.
		/// </summary>
		public void CombineExplicit(AccessControlEntryModel sourceModel)
		{
			AllowedPermissions |= (PermissionTypes)sourceModel.AllowedPermissions;
			DeniedPermissions |= (PermissionTypes)sourceModel.DeniedPermissions;

			ByteSizeValue sourceQuota = null;
			if (sourceModel.QuotaSize != null && sourceModel.QuotaUnit != null)
			{
				sourceQuota = new ByteSizeValue(sourceModel.QuotaSize.Value, (ByteSizeUnit)(sourceModel.QuotaUnit.Value));
			}

			// When both entries limit usage, the smaller quota wins: a current 10 GB and a source
			// 5 GB leave 5 GB. A null quota on either side leaves the current quota unchanged.
			if (LimitDiskUsage == true && sourceModel.LimitDiskUsage == true)
			{
				if (sourceQuota != null && Quota != null && sourceQuota.SizeInBytes < Quota.SizeInBytes)
				{
					Quota = sourceQuota;
				}
			}
			else if (sourceModel.LimitDiskUsage == true)
			{
				// The source turns limiting on only if it carries a quota. A limit with no size is
				// ignored.
				if (sourceQuota != null)
				{
					LimitDiskUsage = true;
					Quota = sourceQuota;
				}
			}
			else if (sourceModel.LimitDiskUsage != null)
			{
				// An explicit false from the source switches limiting off and drops the quota,
				// even if this rule had a limit. A null source changes nothing.
				LimitDiskUsage = false;
				Quota = null;
			}

			var sourceAllowedFileTypes = FileTypeSet.Parse(sourceModel.AllowedFileTypes);
			var sourceDeniedFileTypes = FileTypeSet.Parse(sourceModel.DeniedFileTypes);
			// The file-type merge follows the same three cases as the quota. When both entries
			// restrict, the sets are unioned, and a side that is null is skipped.
			if (RestrictFileTypes == true && sourceModel.RestrictFileTypes == true)
			{
				if (AllowedFileTypes != null && sourceAllowedFileTypes != null)
				{
					AllowedFileTypes.UnionWith(sourceAllowedFileTypes);
				}
				if (DeniedFileTypes != null && sourceDeniedFileTypes != null)
				{
					DeniedFileTypes.UnionWith(sourceDeniedFileTypes);
				}
			}
			else if (sourceModel.RestrictFileTypes == true)
			{
				if (sourceAllowedFileTypes != null)
				{
					AllowedFileTypes = sourceAllowedFileTypes;
				}
				if (sourceDeniedFileTypes != null)
				{
					DeniedFileTypes = sourceDeniedFileTypes;
				}

				// Restriction turns on only if at least one set ended up non-null.
				if (AllowedFileTypes != null || DeniedFileTypes != null)
				{
					RestrictFileTypes = true;
				}
			}
			else if (sourceModel.RestrictFileTypes != null)
			{
				RestrictFileTypes = false;
				AllowedFileTypes = null;
				DeniedFileTypes = null;
			}
		}

		/// <summary>
		/// Child flags override the parent's. The result is allowed = (parent allowed | child
		/// allowed) &amp; ~child denied, and denied is the mirror of that. For example, parent
		/// allows Read|Write and child denies Write, which gives allowed Read and denied Write. A
		/// bit the child allows is removed from denied even when the parent denies it.
		/// </summary>
		public void CombineInherited(AccessControl parentAccessControl)
		{
			//Raise child's denied rights with inherited rights
			var combinedAllowedPermissions = parentAccessControl.AllowedPermissions;
			combinedAllowedPermissions |= AllowedPermissions;
			combinedAllowedPermissions &= ~DeniedPermissions;

			//Lower child's allowed rights with inherited rights
			var combinedDeniedPermissions = parentAccessControl.DeniedPermissions;
			combinedDeniedPermissions |= DeniedPermissions;
			combinedDeniedPermissions &= ~AllowedPermissions;

			AllowedPermissions = combinedAllowedPermissions;
			DeniedPermissions = combinedDeniedPermissions;

			//Child LimitDiskUsage and Quota stay intact, as limitation is on parent only

			//Arrange child's restriction rules which are related to file types
			if (RestrictFileTypes == null)
			{
				// File-type rules are inherited only when the child expressed no choice (null). An
				// explicit true or false on the child stays as it is.
				if (parentAccessControl.RestrictFileTypes == true)
				{
					RestrictFileTypes = true;

					var childAllowedFileTypesProvideByParentsDeniedFileTypes = new FileTypeSet(new string[0]);

					// The parent's allowed types that the child does not deny are collected only
					// when the child already has its own allowed set. Otherwise the parent's set
					// is taken as is further down.
					if (AllowedFileTypes != null && parentAccessControl.AllowedFileTypes != null)
					{
						foreach (var fileType in parentAccessControl.AllowedFileTypes)
						{
							if (DeniedFileTypes == null || !DeniedFileTypes.Contains(fileType))
							{
								childAllowedFileTypesProvideByParentsDeniedFileTypes.Add(fileType);
							}
						}
					}

					var childDeniedFileTypesProvideByParentsAllowedFileTypes = new FileTypeSet(new string[0]);
					if (DeniedFileTypes != null && parentAccessControl.DeniedFileTypes != null)
					{
						foreach (var fileType in parentAccessControl.DeniedFileTypes)
						{
							if (AllowedFileTypes == null || !AllowedFileTypes.Contains(fileType))
							{
								childDeniedFileTypesProvideByParentsAllowedFileTypes.Add(fileType);
							}
						}
					}

					//Child's AllowedFileTypes/DeniedFileTypes stay intact -except that if parent's AllowedFileTypes/DeniedFileTypes are more explicit, then they are also added to child's AllowedFileTypes/DeniedFileTypes -, because RestrictFileTypes state on child is ends at its own level, not for children of it

					if (AllowedFileTypes != null)
					{
						AllowedFileTypes.UnionWith(childAllowedFileTypesProvideByParentsDeniedFileTypes);
					}
					else
					{
						AllowedFileTypes = parentAccessControl.AllowedFileTypes;
					}

					if (DeniedFileTypes != null)
					{
						DeniedFileTypes.UnionWith(childDeniedFileTypesProvideByParentsAllowedFileTypes);
					}
					else
					{
						DeniedFileTypes = parentAccessControl.DeniedFileTypes;
					}
				}
			}
		}

		public void InheritFrom(IInheritable parent)
		{
			// The cast requires the parent to be an AccessControl; any other IInheritable throws
			// InvalidCastException.
			CombineInherited((AccessControl)parent);
		}
	}
}
