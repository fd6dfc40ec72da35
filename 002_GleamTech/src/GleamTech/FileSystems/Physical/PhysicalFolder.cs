/*
 * Wraps an IDirectoryInfo as a folder entry that Traversal can walk. Its ITraversable members list
 * child files, folders or both through the directory info, and CreateEntry wraps each child as a
 * PhysicalFile or PhysicalFolder with the same base path. HasFolders is worked out on first read
 * and cached.
 */
using System.Collections.Generic;
using System.Linq;

namespace GleamTech.FileSystems.Physical
{
    public class PhysicalFolder : PhysicalEntry, IFolder, IEntry, ITraversable
    {
        internal readonly IDirectoryInfo FolderInfo;

        private bool? _hasFolders;
        bool ITraversable.IsVisited { get; set; }

        public PhysicalFolder(IDirectoryInfo directoryInfo, string basePath)
            : base(directoryInfo, basePath)
        {
            FolderInfo = directoryInfo;
        }

        public bool HasFolders
        {
            get
            {
                if (!_hasFolders.HasValue)
                {
                    try
                    {
                        // Any stops at the first subdirectory. An enumeration error counts as
                        // having no subfolders, and the cached result is not refreshed, so folders
                        // created later go unseen on this instance.
                        _hasFolders = FolderInfo.EnumerateDirectories().Any();
                    }
                    catch
                    {
                        _hasFolders = false;
                    }
                }

                return _hasFolders.Value;
            }
        }

        IEnumerable<object> ITraversable.EnumerateEntries(string searchPattern)
        {
            return FolderInfo.EnumerateFileSystemInfos(searchPattern);
        }

        IEnumerable<object> ITraversable.EnumerateFiles(string searchPattern)
        {
            return FolderInfo.EnumerateFiles(searchPattern);
        }

        IEnumerable<object> ITraversable.EnumerateFolders(string searchPattern)
        {
            return FolderInfo.EnumerateDirectories(searchPattern);
        }

        IEntry ITraversable.CreateEntry(object source, string basePath)
        {
            var fileInfo = source as IFileInfo;
            // Anything that is not an IFileInfo is cast to IDirectoryInfo, since the enumerations
            // here yield only files and directories.
            return fileInfo != null ? new PhysicalFile(fileInfo, basePath) : new PhysicalFolder((IDirectoryInfo)source, basePath);
        }
    }
}
