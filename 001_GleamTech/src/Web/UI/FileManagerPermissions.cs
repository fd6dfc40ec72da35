using System;

namespace GleamTech.Web.UI
{
    /// <summary>
    /// What a user may do in a root folder or subfolder. The values are the bits FileVista's database
    /// holds in AccessControlEntry.AllowedPermissions/DeniedPermissions at schema 9.0.0: the 5.0 bits,
    /// bit 8192 given by 6.6 to every entry with Download, bit 16384 given by 7.1.5 to every entry with
    /// that bit (previewer printing), and the public-link bit moved to 1073741824 by 7.1.5.
    /// </summary>
    [Flags]
    public enum FileManagerPermissions
    {
        Traverse = 1,
        List = 2,
        Create = 4,
        Delete = 8,
        Rename = 16,
        Edit = 32,
        Upload = 64,
        Download = 128,
        Compress = 256,
        Extract = 512,
        Cut = 1024,
        Copy = 2048,
        Paste = 4096,
        Preview = 8192,
        Print = 16384,
        Share = 1073741824
    }
}
