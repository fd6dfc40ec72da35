/*
 * File system failure categories; General is 0 and is the default, and the rest name specific
 * conditions.
 */
using System.Security;

namespace GleamTech.FileSystems
{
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
