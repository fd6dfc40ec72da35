/*
 * Base of the on-disk file and folder entries. It wraps an IFileSystemInfo and works out the
 * entry's path relative to a base path once, at construction. Dates and the hidden, read-only and
 * system flags are read live from the wrapped info on each access.
 */
using System;
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    /// <summary>
    /// A file or folder on disk; RelativeName is its path under the base path of its file system.
    /// Date and attribute changes are written at once, so BeginUpdate and EndUpdate have nothing to
    /// batch.
    /// </summary>
    public abstract class PhysicalEntry : IEntry
    {
        private readonly IFileSystemInfo _info;

        protected PhysicalEntry(IFileSystemInfo fileSystemInfo, string basePath)
        {
            _info = fileSystemInfo;
            var fullName = fileSystemInfo.FullName;
            // The base path is trimmed of trailing separators and matched without regard to case.
            // For example, base "C:\Data\" and full name "C:\Data\Docs\a.txt" give "Docs\a.txt". A
            // path outside the base keeps its full name.
            var trimmedBase = (basePath ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, '\\', '/');
            RelativeName = fullName.StartsWith(trimmedBase, StringComparison.OrdinalIgnoreCase)
                ? fullName.Substring(trimmedBase.Length).TrimStart(Path.DirectorySeparatorChar, '\\', '/')
                : fullName;
        }

        public string Name => _info.Name;

        public string RelativeName { get; }

        /// <summary>
        /// For "Docs\a.txt" this is "Docs".
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(RelativeName) ?? string.Empty;

        public bool IsFolder => this is IFolder;

        public DateTime? DateCreated
        {
            get => _info.CreationTime;
            // A null date is ignored rather than written.
            set { if (value != null) _info.CreationTime = value.Value; }
        }

        public DateTime? DateAccessed
        {
            get => _info.LastAccessTime;
            set { if (value != null) _info.LastAccessTime = value.Value; }
        }

        public DateTime DateModified
        {
            get => _info.LastWriteTime;
            set => _info.LastWriteTime = value;
        }

        /// <summary>
        /// A name starting with a dot also counts as hidden, whatever its attributes.
        /// </summary>
        public bool? IsHidden => (_info.Attributes & FileAttributes.Hidden) != 0 || _info.Name.StartsWith(".");

        public bool? IsReadOnly => (_info.Attributes & FileAttributes.ReadOnly) != 0;

        public bool? IsSystem => (_info.Attributes & FileAttributes.System) != 0;

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }
    }
}
