/*
 * Adds a size and stream factories to a zip entry. `CopyFromFileSystemItem` fills them from a
 * file-system source, and `CopyToHeader` writes the name and size into the local header. A size of
 * -1 means unknown and becomes a null uncompressed size.
 */
using System.IO;

namespace GleamTech.Zip
{
    public class ZipFileEntry : ZipEntry
    {
        public long Size { get { return _RF; } set { _RF = value; } }

        /// <summary>
        /// The delegate is called with the entry to produce a readable stream on demand.
        /// </summary>
        public OpenReadDelegate OpenRead { get { return _vP; } set { _vP = value; } }

        public OpenWriteDelegate OpenWrite { get { return _xq; } set { _xq = value; } }

        public ZipFileEntry()
        {
            Size = -1;
        }

        protected internal override void CopyToHeader(ZipLocalHeader itemLocalHeader)
        {
            base.CopyToHeader(itemLocalHeader);
            itemLocalHeader.FileName = RelativeName;
            itemLocalHeader.UncompressedSize = (Size < 0 ? (long?)null : Size);
        }

        protected internal override void CopyToFileSystemItem(FileSystemItem fileSystemItem)
        {
            base.CopyToFileSystemItem(fileSystemItem);

            // The comment is written only when the target is a `CommentableItem`.
            var fileSystemFile = fileSystemItem as CommentableItem;
            if (fileSystemFile != null)
                fileSystemFile.Comment = Comment ?? string.Empty;
        }

        protected internal override void CopyFromFileSystemItem(FileSystemItem fileSystemItem)
        {
            base.CopyFromFileSystemItem(fileSystemItem);

            var fileSystemFile = fileSystemItem as CommentableItem;
            
            if (fileSystemFile != null)
            {
                Comment = fileSystemFile.Comment;
                // A `CommentableItem` that is not also a `ZipItemSource` throws
                // `InvalidCastException` here.
                Size = ((ZipItemSource)fileSystemFile).Size;
                // The lambda captures the source and ignores its entry argument, so each call
                // opens a new stream from that source.
                OpenRead = entry => ((ZipItemSource)fileSystemFile).OpenRead();
            }
        }
        private long _RF = -1;

        private OpenReadDelegate _vP;
        private OpenWriteDelegate _xq;

        public delegate Stream OpenReadDelegate(ZipFileEntry zipFileEntry);
        public delegate Stream OpenWriteDelegate(ZipFileEntry zipFileEntry);
    }
}
