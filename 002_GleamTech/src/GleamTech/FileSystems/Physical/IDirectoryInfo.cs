/*
 * Directory view over IFileSystemInfo. It creates and moves a directory and enumerates files,
 * directories or both by search pattern, and a second EnumerateDirectories overload takes no
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace GleamTech.FileSystems.Physical
{
    public interface IDirectoryInfo : IFileSystemInfo
    {
        void Create();

        void MoveTo(String destDirName);

        IEnumerable<IFileSystemInfo> EnumerateFileSystemInfos(String searchPattern);

        IEnumerable<IFileInfo> EnumerateFiles(String searchPattern);

        IEnumerable<IDirectoryInfo> EnumerateDirectories(String searchPattern);
        
        IEnumerable<IDirectoryInfo> EnumerateDirectories();
    }
}
