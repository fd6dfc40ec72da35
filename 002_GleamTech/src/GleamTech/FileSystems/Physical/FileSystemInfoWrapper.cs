/*
 * Gives IFileSystemInfo over a FileSystemInfo, passing names, attributes and timestamps straight
 * through to it. The file and directory wrappers derive from it and hand their own object to the
 * constructor. Exists and GetAttributesWithException refresh the object first, so they report the
 * disk as it is now.
 */
using System;
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    /// <summary>
    /// IFileSystemInfo over a FileInfo or DirectoryInfo.
    /// </summary>
    public abstract class FileSystemInfoWrapper : IFileSystemInfo
    {
        private readonly FileSystemInfo _info;

        protected FileSystemInfoWrapper(FileSystemInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Refresh is needed because FileSystemInfo caches its state; without it, a file created or
        /// deleted after the wrapper was made would give the old answer.
        /// </summary>
        public bool Exists { get { _info.Refresh(); return _info.Exists; } }
        public string Name => _info.Name;
        public string Extension => _info.Extension;
        public string FullName => _info.FullName;
        public FileAttributes Attributes { get => _info.Attributes; set => _info.Attributes = value; }
        public DateTime CreationTime { get => _info.CreationTime; set => _info.CreationTime = value; }
        public DateTime CreationTimeUtc { get => _info.CreationTimeUtc; set => _info.CreationTimeUtc = value; }
        public DateTime LastAccessTime { get => _info.LastAccessTime; set => _info.LastAccessTime = value; }
        public DateTime LastAccessTimeUtc { get => _info.LastAccessTimeUtc; set => _info.LastAccessTimeUtc = value; }
        public DateTime LastWriteTime { get => _info.LastWriteTime; set => _info.LastWriteTime = value; }
        public DateTime LastWriteTimeUtc { get => _info.LastWriteTimeUtc; set => _info.LastWriteTimeUtc = value; }

        public void Delete() => _info.Delete();

        /// <summary>
        /// Unlike Attributes, throws FileNotFoundException when nothing exists at the path.
        /// </summary>
        public FileAttributes GetAttributesWithException()
        {
            _info.Refresh();
            // Any one of the three checks finding something is enough to go on, and
            // File.GetAttributes then works for a directory as well as a file.
            if (!_info.Exists && !File.Exists(_info.FullName) && !Directory.Exists(_info.FullName))
                throw new FileNotFoundException("Nothing exists at the path.", _info.FullName);

            return File.GetAttributes(_info.FullName);
        }

        public void RemoveAttributes(FileAttributes attributes)
        {
            // Writes only when at least one of the given bits is set. For example, ReadOnly|Hidden
            // minus ReadOnly leaves Hidden, while removing Archive from it writes nothing.
            if ((_info.Attributes & attributes) != 0)
                _info.Attributes &= ~attributes;
        }
    }
}
