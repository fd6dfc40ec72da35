using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.IO;
using GleamTech.Util;
using ZipEngine;

namespace GleamTech.Zip
{
    public class ZipArchiver
    {
        private readonly SwappableStream stream;

        private readonly List<ZipEntry> entries;

        private readonly ZipRootFolder rootFolder;

        /// <param name="inputStream">The input zip stream to be read from and written to.</param>
        /// <param name="tempFolder">The temporary folder location used when writing to a non-seekable output stream. Can also be used for reading big zips without extracting. If `null`, current folder will be used.</param>
        public ZipArchiver(Stream inputStream, string tempFolder = null)
        {
            // The wrapper lets Write(Stream) redirect the root folder to a new output without
            // rebuilding it.
            stream = new SwappableStream(inputStream);
            entries = new List<ZipEntry>();
            rootFolder = new ZipRootFolder(stream)
            {
                UseLocalMachineOEMCodePageForFilenames = false,
                UnknownCharacterFallbackConversion = 95 // ASCII "_"
            };
            // DefaultExtraHeaders is static, so clearing this bit affects every ZipRootFolder in
            // the process, not only this archiver.
            ZipRootFolder.DefaultExtraHeaders &= (ExtraHeaderFlags) ~1;

            // A null or empty value leaves the root folder's default temp location.
            if (!string.IsNullOrEmpty(tempFolder))
                rootFolder.TempFolder = new LocalTempFolder(tempFolder);
            // Changes are buffered in this session until Write calls EndUpdate.
            rootFolder.BeginUpdate();
        }

        /// <summary>
        /// Adds the given entry for writing. Call `Write` or `Write(Stream)` to actually write the bytes to a stream/file.
        /// </summary>
        /// <param name="zipEntry">The entry to be added. Since reading/writing happens while <see cref="Write"/> or <see cref="Write(Stream)"/> is called, 
        /// the object must be well-formed at that time (e.g. `zipFileEntry.OpenRead` must handle correctly to generate the file bytes).
        /// </param>
        /// <remarks>
        /// All entries will be written to the same zip stream. To create more than one
        /// zip files, call `Write` or `Write(Stream)` between calls to `Add`
        /// </remarks>
        public void Add(ZipEntry zipEntry)
        {
            if (zipEntry == null)
                throw ExceptionUtil.ParameterNull("zipEntry");

            if (zipEntry.RelativeName == null)
                throw ExceptionUtil.ParameterNull("zipEntry.RelativeName");

            if (string.IsNullOrWhiteSpace(zipEntry.RelativeName))
                throw ExceptionUtil.ParameterEmptyString("zipEntry.RelativeName");

            // Duplicates are accepted. In Write, a later file with the same name rewrites the
            // earlier one.
            entries.Add(zipEntry);
        }

        /// <summary>
        /// Gets the <see cref="ZipEntry" /> which has the specific <paramref name="relativeName" />, if it exists; <c>null</c> otherwise.
        /// </summary>
        /// <returns>A specific <see cref="ZipEntry" /> with given relative name. If an entry file is found, a <see cref="ZipFileEntry" /> returned.
        /// If an entry folder is found, a <see cref="ZipFolderEntry" /> returned.</returns>
        public ZipEntry Get(string relativeName)
        {
            // A file wins over a folder with the same name.
            var file = rootFolder.GetFile(relativeName);
            if (file.Exists)
            {
                var fileEntry = new ZipFileEntry();
                fileEntry.CopyFromFileSystemItem(file);
                return fileEntry;
            }

            var folder = rootFolder.GetFolder(relativeName);
            if (folder.Exists)
            {
                var folderEntry = new ZipFolderEntry();
                folderEntry.CopyFromFileSystemItem(folder);
                return folderEntry;
            }

            return null;
        }

        /// <summary>
        /// Reads all <see cref="ZipEntry" /> contained in this instance.
        /// </summary>
        /// <returns>All <see cref="ZipEntry" />s contained in this instance. Entry files are returned as a <see cref="ZipFileEntry" />, while
        /// entry folders are returned as a <see cref="ZipFolderEntry" />.</returns>
        public IEnumerable<ZipEntry> GetEntries()
        {
            // Entries are built lazily, so enumeration reflects the archive's state when it is
            // consumed. Anything that is not a FileItem is returned as a folder.
            var items = rootFolder.GetItems(true);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item is FileItem file)
                {
                    var fileEntry = new ZipFileEntry();
                    fileEntry.CopyFromFileSystemItem(file);
                    yield return fileEntry;
                }
                else
                {
                    var folderEntry = new ZipFolderEntry();
                    folderEntry.CopyFromFileSystemItem(item);
                    yield return folderEntry;
                }
            }
        }

        /// <summary>
        /// Determines if the given file/folder already exists.
        /// </summary>
        /// <param name="relativeName">The relative name.</param>
        /// <returns>
        /// False, if the entry does not exist.
        /// </returns>
        public bool Exists(string relativeName)
        {
            if (rootFolder.GetFile(relativeName).Exists)
                return true;

            if (rootFolder.GetFolder(relativeName).Exists)
                return true;

            return false;
        }

        /// <summary>
        /// Deletes the specified file/folder.
        /// </summary>
        /// <param name="relativeName">The relative name.</param>
        /// <returns>
        /// False, if the entry does not exist.
        /// </returns>
        public bool Delete(string relativeName)
        {
            var file = rootFolder.GetFile(relativeName);
            if (file.Exists)
            {
                file.Delete();
                return true;
            }

            var folder = rootFolder.GetFolder(relativeName);
            if (folder.Exists)
            {
                folder.Delete();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the added entries into the underlying <c>inputStream</c> of the constructor.
        /// </summary>
        public void Write()
        {
            foreach (var zipEntry in entries)
            {
                switch (zipEntry)
                {
                    //Handle files
                    case ZipFileEntry zipFileEntry:
                        if (zipFileEntry.OpenRead == null)
                            throw ExceptionUtil.ParameterNull("zipFileEntry.OpenRead");

                        using (var inputStream = zipFileEntry.OpenRead(zipFileEntry))
                        {
                            var file = rootFolder.GetFile(zipFileEntry.RelativeName);
                            // An existing file is reopened for writing instead of being created
                            // again.
                            using (var outputStream = file.Exists ? file.OpenWrite(true) : file.CreateWrite())
                            {
                                inputStream.CopyTo(outputStream);
                            }

                            // Metadata is applied after the output stream is closed and the
                            // content is written.
                            zipEntry.CopyToFileSystemItem(file);
                        }
                        break;

                    //Handle folders
                    default:
                        var folder = rootFolder.GetFolder(zipEntry.RelativeName);
                        if (!folder.Exists)
                            folder.Create();

                        zipEntry.CopyToFileSystemItem(folder);
                        break;
                }
            }
            
            // Entries are cleared only after every entry was copied; if a copy throws, the queue
            // stays intact and the update session stays open.
            entries.Clear();

            // EndUpdate commits the pending changes, and BeginUpdate at once opens a new session
            // so later Add/Write cycles keep working on the same archive.
            rootFolder.EndUpdate();
            rootFolder.BeginUpdate();
        }

        /// <param name="outputStream">The output to write. If it is not the <c>inputStream</c> of the constructor, the current content is copied into it and it is used from then on.</param>
        public void Write(Stream outputStream)
        {
            // The check is by reference. A different stream gets the whole current content, copied
            // from position 0, and then becomes the target of all later writes, so the current
            // stream must be seekable.
            if (!ReferenceEquals(stream.CurrentStream, outputStream))
            {
                stream.CurrentStream.Position = 0;
                stream.CurrentStream.CopyTo(outputStream);
                stream.ReplaceStream(outputStream);
            }

            Write();
        }
    }

    public class ZipFolderEntry : ZipEntry
    {
        protected internal override void CopyToHeader(ZipItemLocalHeader itemLocalHeader)
        {
            base.CopyToHeader(itemLocalHeader);

            // The trailing separator marks the name as a directory inside the zip.
            itemLocalHeader.FileName = RelativeName + Path.DirectorySeparatorChar; // RelativeName doesn't have a trailing directory separator, since it's a folder
            itemLocalHeader.UncompressedSize = 0;
        }

        protected internal override void CopyToFileSystemItem(FileSystemItem fileSystemItem)
        {
            base.CopyToFileSystemItem(fileSystemItem);
                
            if (fileSystemItem is CommentableItem fileSystemFolder)
            {
                // A null comment is stored as an empty string.
                fileSystemFolder.Comment = Comment ?? string.Empty;
            }
        }

        protected internal override void CopyFromFileSystemItem(FileSystemItem fileSystemItem)
        {
            base.CopyFromFileSystemItem(fileSystemItem);

            if (fileSystemItem is CommentableItem fileSystemFolder)
            {
                this.Comment = fileSystemFolder.Comment;
            }
        }
    }

    public class ZipStreamer
    {
        private readonly List<ZipEntry> entries;

        private readonly Dictionary<string, int> childCounts;

        private readonly bool alwaysUseZip64;

        private readonly bool removeNonEmptyFolderEntries;

        private bool countsChanged;

        private long totalSize;

        /// <param name="alwaysUseZip64">Set it as false for best compatibility, setting as true will always use Zip64 extension.</param>
        /// <param name="removeNonEmptyFolderEntries">Removes the folder entries which points to non-empty folders. Emptyness is determined by immediate children and regardless of being hidden or not.</param>
        public ZipStreamer(bool alwaysUseZip64 = false, bool removeNonEmptyFolderEntries = false)
        {
            entries = new List<ZipEntry>();
            // Case-insensitive, so "Docs" and "docs" share one child count.
            childCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            this.alwaysUseZip64 = alwaysUseZip64;
            this.removeNonEmptyFolderEntries = removeNonEmptyFolderEntries;
        }

        /// <summary>
        /// Adds the given entry for writing. Call <see cref="Write" /> (Optional to provide <see cref="CalculateStoredZipSize"/> if Write is called with storedZip=true) or <see cref="CalculateStoredZipSize"/> to actually write the bytes to a stream.
        /// </summary>
        /// <param name="zipEntry">The entry to be added. Since reading/writing happens while <see cref="Write" /> is called/<see cref="CalculateStoredZipSize"/> is called,
        /// the object must be well-formed at that time (e.g. `zipFileEntry.OpenRead` must handle correctly to generate the file bytes).
        /// </param>
        /// <remarks>
        /// All entries will be written to the same zip stream. To create more than one zip
        /// files, call <see cref="CalculateStoredZipSize" /> or <see cref="Write" /> on demand.
        /// </remarks>
        public void Add(ZipEntry zipEntry)
        {
            if (zipEntry == null)
                throw ExceptionUtil.ParameterNull("zipEntry");

            if (zipEntry.RelativeName == null)
                throw ExceptionUtil.ParameterNull("zipEntry.RelativeName");

            if (string.IsNullOrWhiteSpace(zipEntry.RelativeName))
                throw ExceptionUtil.ParameterEmptyString("zipEntry.RelativeName");

            entries.Add(zipEntry);

            // A negative Size means unknown. Such a file adds nothing to the total used for the
            // Zip64 decision and size projection.
            if (zipEntry is ZipFileEntry zipFileEntry && zipFileEntry.Size >= 0)
                totalSize += zipFileEntry.Size;

            if (!(zipEntry is ZipFileEntry)) InitializeFolderCounter(zipEntry.RelativeName); // It's a folder, initialize children counter
            // Only immediate children are counted. For example, "docs/a.txt" increments "docs".
            // Top-level names have no parent and count nowhere.
            IncrementParentCounter(zipEntry.RelativeName); // directly increment parent folder children counter
        }

        /// <summary>
        /// Calculates the size of a zip stream that uses "Store" compression method for all files, without actually compressing/streaming anything.
        /// </summary>
        /// <returns>The projected stored zip size.</returns>
        public long CalculateStoredZipSize()
        {
            // Non-empty files write a single placeholder byte instead of their content, so the
            // counted stream holds only the zip overhead. This relies on Store, where the stored
            // data length equals the file size.
            var writtenByteLength = 1;
            var writeBytes = new byte[writtenByteLength];

            var noBytes = new byte[0];

            long compressedDataSize;
            long totalWrittenBytesCords = 0;
            // One header object is reused for all entries, and CopyToHeader overwrites its fields
            // per entry. Only the compression method is fixed.
            var itemLocalHeader = new ZipItemLocalHeader { CompressionMethod = ZipEngine.Compression.CompressionMethod.Store };

            using (var writeCounterStream = new WriteCounterStream())
            {
                using (var zipWriter = GetNewZipWriter(writeCounterStream))
                {
                    // RemoveAll changes the entry list permanently, so a later Write or
                    // calculation sees the reduced list.
                    if (removeNonEmptyFolderEntries)
                        RemoveNonEmptyFolderEntries(); // Remove non-empty folder entries

                    foreach (var zipEntry in entries)
                    {
                        var zipFileEntry = zipEntry as ZipFileEntry;
                        // Every file size must be known here, because the projection adds sizes
                        // instead of reading data.
                        if (zipFileEntry != null && zipFileEntry.Size < 0)
                            throw new Exception(string.Format("Item size for \"{0}\" needs to be known beforehand for calculating expected zip size.", zipEntry.RelativeName));

                        zipEntry.CopyToHeader(itemLocalHeader);
                        zipWriter.WriteItemLocalHeader(itemLocalHeader);

                        if (zipFileEntry != null)
                        {
                            // An empty file writes no bytes, so there is no placeholder to
                            // subtract for it.
                            if (zipFileEntry.Size == 0)
                                zipWriter.WriteItemData(noBytes);
                            else
                            {
                                zipWriter.WriteItemData(writeBytes);
                                totalWrittenBytesCords += writtenByteLength;
                            }
                        }
                    }
                }

                // BytesWritten counts headers, descriptors and one placeholder byte per non-empty
                // file, so the placeholders are subtracted and the real sizes from totalSize are
                // added. Example: files of 100 and 0 bytes write one placeholder, giving
                // BytesWritten - 1 + 100.
                compressedDataSize = writeCounterStream.BytesWritten - totalWrittenBytesCords;
            }

            return totalSize + compressedDataSize;
        }

        /// <summary>
        /// Writes the added entries into the given <c>outputStream</c>.
        /// </summary>
        /// <param name="outputStream">The output stream to write.</param>
        public void Write(Stream outputStream, bool storedZip)
        {
            // Without storedZip, the compression method stays at the header's default.
            var itemLocalHeader = new ZipItemLocalHeader();
            if (storedZip)
                itemLocalHeader.CompressionMethod = ZipEngine.Compression.CompressionMethod.Store;

            using (var zipWriter = GetNewZipWriter(outputStream))
            {
                if (removeNonEmptyFolderEntries)
                    RemoveNonEmptyFolderEntries(); // Remove non-empty folder entries

                foreach (var zipEntry in entries)
                {
                    zipEntry.CopyToHeader(itemLocalHeader);
                    zipWriter.WriteItemLocalHeader(itemLocalHeader);

                    if (zipEntry is ZipFileEntry zipFileEntry)
                    {
                        if (zipFileEntry.OpenRead == null)
                            throw ExceptionUtil.ParameterNull("zipFileEntry.OpenRead");

                        // Each input is disposed right after its data is written, so at most one
                        // entry source is open at a time.
                        using (var inputStream = zipFileEntry.OpenRead(zipFileEntry))
                        {
                            zipWriter.WriteItemData(inputStream);
                        }
                    }
                }
            }
        }

        private void InitializeFolderCounter(string relativeName)
        {
            // An existing count is kept, so children added before their folder entry are not reset
            // to zero.
            if (!childCounts.TryGetValue(relativeName, out var previousCount))
            {
                //Item not found add it with count of zero.
                childCounts[relativeName] = 0;
            }
            countsChanged = true;
        }

        private void IncrementParentCounter(string relativeName)
        {
            var parentName = Path.GetDirectoryName(relativeName);
            if (string.IsNullOrEmpty(parentName))
                return;

            if (childCounts.TryGetValue(parentName, out var previousCount))
            {
                //Item found. Increment counter.
                childCounts[parentName] = previousCount + 1;
            }
            else
            {
                //Not found so first one.
                childCounts.Add(parentName, 1);
            }
            countsChanged = true;
        }

        private int GetChildCount(string relativeName) => childCounts.TryGetValue(relativeName, out var entryCount) ? entryCount : 0;

        private void RemoveNonEmptyFolderEntries()
        {
            // countsChanged is never reset, so after the first Add this always runs.
            if (!countsChanged)
                return;
            //Remove non-empty folder entries if exists, using saved counts.
            entries.RemoveAll((item) =>
                item is ZipFileEntry == false &&
                GetChildCount(item.RelativeName) > 0
            );
        }

        private ZipStreamWriter GetNewZipWriter(Stream outputStream)
        {
            // Zip64 is decided once, when the writer is created, from the entries and known sizes
            // added so far.
            var useZip64 = alwaysUseZip64 ||
                totalSize >= uint.MaxValue || // uint.MaxValue = 0xffffffff is used as sentinel value for bigger 4Gb
                entries.Count >= 65535; // 0xffff is used as sentinel value for more than 65535 entries.

            return new ZipStreamWriter(outputStream, useZip64)
            {
                AllowUncompressedData = true,
                UseLocalMachineOEMCodePageForFilenames = false,
                UnknownCharacterFallbackConversion = 95 // ASCII "_"
            };
        }
    }
}
