/*
 * File view over IFileSystemInfo: directory name, length, copy and move with an overwrite flag,
 * and opening a FileStream with or without FileOptions. CopyTo returns the copy.
 */
using System;
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    public interface IFileInfo : IFileSystemInfo
    {
        String DirectoryName { get; }
        
        Int64 Length { get; }

        IFileInfo CopyTo(String destFileName, Boolean overwrite);

        void MoveTo(String destFileName, Boolean overwrite);

        FileStream Open(FileMode mode, FileAccess access, FileShare share);

        FileStream Open(FileMode mode, FileAccess access, FileShare share, FileOptions options);
    }
}
