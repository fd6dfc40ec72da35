/*
 * Holds a zip entry's name, timestamps and comment, and copies them to and from a `ZipLocalHeader`
 * or a `FileSystemItem`. `DateTime.MinValue` means "not set": outgoing copies turn it into today's
 * date for the modified time, or write it for null created and accessed times.
 * `CopyFromFileSystemItem` maps it back to null. Subclasses override the copy methods and call the
 * base first.
 */
using System;
using System.IO;

namespace GleamTech.Zip
{
    public abstract class ZipEntry
    {
        // If value is DateTime.MinValue, DateTime.Today will be stored instead
        public DateTime DateModified { get { return _aK; } set { _aK = value; } }

        // Directory separators properly set to Path.DirectorySeparatorChar
        public string RelativeName {
            get { return _GO; }
            // A null value throws here. Both separator kinds become the platform separator, and
            // leading and trailing separators are removed, so on Windows "/docs/a.txt" becomes
            // "docs\a.txt".
            set { _GO = value.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar); }
        }

        public DateTime? DateCreated { get { return _aG; } set { _aG = value; } }
        public DateTime? DateAccessed { get { return _Ag; } set { _Ag = value; } }

        public string Comment { get { return _cL; } set { _cL = value; } }

        protected internal virtual void CopyToHeader(ZipLocalHeader itemLocalHeader)
        {
            // `ToLocalTime` treats a value of Unspecified kind as UTC and converts it, while a
            // value that is already Local stays as it is.
            itemLocalHeader.LastWriteDateTime = DateModified == DateTime.MinValue ? DateTime.Today : DateModified.ToLocalTime();
            itemLocalHeader.CreationDateTime = DateCreated ?? DateTime.MinValue;
            itemLocalHeader.LastAccessDateTime = DateAccessed ?? DateTime.MinValue;
            // The base header copy includes the comment, but the file-system copy below does not.
            // That one is left to subclasses.
            itemLocalHeader.Comment = Comment ?? string.Empty;
        }

        protected internal virtual void CopyToFileSystemItem(FileSystemItem fileSystemItem)
        {
            fileSystemItem.LastWriteDateTime = DateModified == DateTime.MinValue ? DateTime.Today : DateModified.ToLocalTime();
            fileSystemItem.CreationDateTime = DateCreated ?? DateTime.MinValue;
            fileSystemItem.LastAccessDateTime = DateAccessed ?? DateTime.MinValue;
        }

        protected internal virtual void CopyFromFileSystemItem(FileSystemItem fileSystemItem)
        {
            RelativeName = fileSystemItem.FullName;
            // Unlike the outgoing copies, this keeps the source time as given, with no local-time
            // conversion.
            DateModified = fileSystemItem.LastWriteDateTime == DateTime.MinValue ? DateTime.Today : fileSystemItem.LastWriteDateTime;
            DateCreated = fileSystemItem.CreationDateTime == DateTime.MinValue ? null : (DateTime?)fileSystemItem.CreationDateTime;
            DateAccessed = fileSystemItem.LastAccessDateTime == DateTime.MinValue ? null : (DateTime?)fileSystemItem.LastAccessDateTime;
        }

        public override string ToString()
        {
            return RelativeName;
        }

        private string _GO;
        private DateTime _aK = DateTime.MinValue;
        private DateTime? _aG;
        private DateTime? _Ag;
        private string _cL;
    }
}
