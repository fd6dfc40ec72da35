/*
 * Adapts a System.IO DirectoryInfo to IDirectoryInfo. The shared properties come from
 * FileSystemInfoWrapper, and creation, moves and listings go to the wrapped object. Listings stay
 * lazy: each result is wrapped as a FileInfoWrapper or DirectoryInfoWrapper only as the sequence
 * is enumerated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GleamTech.FileSystems.Physical
{
    public class DirectoryInfoWrapper : FileSystemInfoWrapper, IDirectoryInfo
    {
        private readonly DirectoryInfo _directoryInfo;

        /// <summary>
        /// The path need not exist yet; the directory can be made later with Create.
        /// </summary>
        public DirectoryInfoWrapper(string path)
            : this(new DirectoryInfo(path))
        {
        }

        internal DirectoryInfoWrapper(DirectoryInfo directoryInfo)
            : base(directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public void Create() => _directoryInfo.Create();

        public void MoveTo(string destDirName) => _directoryInfo.MoveTo(destDirName);

        public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfos(string searchPattern)
            => _directoryInfo.EnumerateFileSystemInfos(searchPattern).Select(Wrap);

        public IEnumerable<IFileInfo> EnumerateFiles(string searchPattern)
            => _directoryInfo.EnumerateFiles(searchPattern).Select(f => (IFileInfo)new FileInfoWrapper(f));

        public IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern)
            => _directoryInfo.EnumerateDirectories(searchPattern).Select(d => (IDirectoryInfo)new DirectoryInfoWrapper(d));

        public IEnumerable<IDirectoryInfo> EnumerateDirectories() => EnumerateDirectories("*");

        /// <summary>
        /// Picks the wrapper by runtime type: a FileInfo becomes a FileInfoWrapper, and anything
        /// else is cast to DirectoryInfo.
        /// </summary>
        private static IFileSystemInfo Wrap(FileSystemInfo info)
        {
            var fileInfo = info as FileInfo;
            return fileInfo != null ? (IFileSystemInfo)new FileInfoWrapper(fileInfo) : new DirectoryInfoWrapper((DirectoryInfo)info);
        }
    }
}
