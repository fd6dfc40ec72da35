using System.Security;
using GleamTech.Compatibility;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// General is zero and covers errors that fit none of the specific kinds.
    /// </summary>
    public enum FileSystemExceptionKind
    {
        General,
        FolderNotFound,
        FileNotFound,
        FolderAlreadyExists,
        FileAlreadyExists,
        DestinationIsSubfolder,
        DestinationIsSameFolder,
        DestinationIsSameFile,
        AccessDenied
    }
}
