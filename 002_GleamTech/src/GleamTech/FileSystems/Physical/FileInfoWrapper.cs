/*
 * Adapts a System.IO FileInfo to IFileInfo on top of FileSystemInfoWrapper, adding the directory
 * name, size, copy, replacing move and stream opening.
 */
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    public class FileInfoWrapper : FileSystemInfoWrapper, IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public FileInfoWrapper(string path)
            : this(new FileInfo(path))
        {
        }

        internal FileInfoWrapper(FileInfo fileInfo)
            : base(fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public string DirectoryName => _fileInfo.DirectoryName;

        public long Length => _fileInfo.Length;

        /// <summary>
        /// Returns a wrapper of the new copy, not of this file, so later calls on the result act on
        /// the destination.
        /// </summary>
        public IFileInfo CopyTo(string destFileName, bool overwrite) => new FileInfoWrapper(_fileInfo.CopyTo(destFileName, overwrite));

        public void MoveTo(string destFileName, bool overwrite)
        {
            // FileInfo.MoveTo cannot replace a file, so an existing target is deleted first.
            if (overwrite && File.Exists(destFileName))
                File.Delete(destFileName);

            _fileInfo.MoveTo(destFileName);
        }

        public FileStream Open(FileMode mode, FileAccess access, FileShare share) => _fileInfo.Open(mode, access, share);

        /// <summary>
        /// Builds the FileStream from the full path with a 4096-byte buffer, so FileOptions such as
        /// asynchronous or write-through access can be passed.
        /// </summary>
        public FileStream Open(FileMode mode, FileAccess access, FileShare share, FileOptions options)
            => new FileStream(_fileInfo.FullName, mode, access, share, 4096, options);
    }
}
