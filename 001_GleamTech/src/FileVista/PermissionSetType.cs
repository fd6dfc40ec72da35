/*
 * Named presets of FileManagerPermissions, each value a bit mask made by OR-ing flags, so one
 * stored number can hold a whole preset.
 */
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Named sets of <see cref="FileManagerPermissions"/> that the root folder dialog offers.
    /// </summary>
    public enum PermissionSetType
    {
        /// <summary>
        /// Zero: no permission bit set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Only reading flags: traverse, list, download, preview and print; nothing that changes
        /// files.
        /// </summary>
        ReadOnly = FileManagerPermissions.Traverse | FileManagerPermissions.List | FileManagerPermissions.Download | FileManagerPermissions.Preview | FileManagerPermissions.Print,
        /// <summary>
        /// Holds ReadOnly's five bits plus those that change or share files; a flag not listed here
        /// is not part of Full.
        /// </summary>
        Full = FileManagerPermissions.Traverse | FileManagerPermissions.List | FileManagerPermissions.Create | FileManagerPermissions.Delete | FileManagerPermissions.Rename
            | FileManagerPermissions.Edit | FileManagerPermissions.Upload | FileManagerPermissions.Download | FileManagerPermissions.Compress | FileManagerPermissions.Extract
            | FileManagerPermissions.Cut | FileManagerPermissions.Copy | FileManagerPermissions.Paste | FileManagerPermissions.Preview | FileManagerPermissions.Print
            | FileManagerPermissions.Share
    }
}
