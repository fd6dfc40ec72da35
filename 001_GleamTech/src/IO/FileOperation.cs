using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GleamTech.IO
{
    /// <summary>
    /// The file work of the file manager's actions, done on the items of one folder (BasePath). Item
    /// names are relative to that folder; target folders are physical paths. The callers check
    /// permissions, quotas and names; the predicates they pass decide item by item.
    /// </summary>
    public class FileOperation
    {
        public FileOperation(string folderPath)
        {
            BasePath = folderPath;
        }

        public string BasePath { get; private set; }

        public string MapPath(string itemName)
        {
            return FolderInformation.CombinePath(BasePath, itemName);
        }

        public bool IsFile(string itemName)
        {
            return File.Exists(MapPath(itemName));
        }

        public IEnumerable<FolderInformation> EnumerateFolders(string searchPattern, SearchOption searchOption, bool showHidden, bool showSystem)
        {
            return new DirectoryInfo(BasePath).EnumerateDirectories(searchPattern, searchOption)
                .Where(folder => IsShown(folder, showHidden, showSystem))
                .Select(folder => new FolderInformation(folder));
        }

        public IEnumerable<FileInformation> EnumerateFiles(string searchPattern, SearchOption searchOption, bool showHidden, bool showSystem)
        {
            return new DirectoryInfo(BasePath).EnumerateFiles(searchPattern, searchOption)
                .Where(file => IsShown(file, showHidden, showSystem))
                .Select(file => new FileInformation(file));
        }

        public void CreateFolder(string folderName)
        {
            var folderPath = MapPath(folderName);
            if (Exists(folderPath))
                throw new IOException(string.Format("\"{0}\" already exists.", folderName));

            Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// checkItemName gets the item name, checkItem its physical path; the item is deleted (a
        /// folder with all its content) only when both allow it.
        /// </summary>
        public void Delete(string itemName, Func<string, bool> checkItem, Func<string, bool> checkItemName)
        {
            if (!checkItemName(itemName))
                throw new ArgumentException("Invalid item name.", "itemName");

            var itemPath = MapPath(itemName);
            if (!checkItem(itemPath))
                throw new UnauthorizedAccessException(string.Format("\"{0}\" may not be deleted.", itemName));

            if (Directory.Exists(itemPath))
                Directory.Delete(itemPath, true);
            else if (File.Exists(itemPath))
                File.Delete(itemPath);
            else
                throw new FileNotFoundException(string.Format("\"{0}\" does not exist.", itemName));
        }

        public void Rename(string itemName, string itemNewName)
        {
            var itemPath = MapPath(itemName);
            var newItemPath = MapPath(itemNewName);

            // A change of case only is a rename of the item to itself on case-insensitive disks.
            if (Exists(newItemPath) && !string.Equals(itemPath, newItemPath, StringComparison.OrdinalIgnoreCase))
                throw new IOException(string.Format("\"{0}\" already exists.", itemNewName));

            if (Directory.Exists(itemPath))
                Directory.Move(itemPath, newItemPath);
            else if (File.Exists(itemPath))
                File.Move(itemPath, newItemPath);
            else
                throw new FileNotFoundException(string.Format("\"{0}\" does not exist.", itemName));
        }

        /// <summary>
        /// Moves the item into the target folder. A target that is the item itself is refused, and
        /// so is one inside it when checkRecursion(source, target) is true. An existing target is
        /// replaced (a folder is merged) when overwrite is true, left as it is (and the item too) when
        /// skipExisting(source, target) is true, and refused otherwise.
        /// </summary>
        public void Move(string itemName, string targetFolderPath, bool overwrite, Func<string, string, bool> checkRecursion, Func<string, string, bool> skipExisting)
        {
            var itemPath = MapPath(itemName);
            var targetPath = FolderInformation.CombinePath(targetFolderPath, itemName);

            if (!Exists(itemPath))
                throw new FileNotFoundException(string.Format("\"{0}\" does not exist.", itemName));

            if (string.Equals(Path.GetFullPath(itemPath), Path.GetFullPath(targetPath), StringComparison.Ordinal)
                || (checkRecursion(itemPath, targetPath) && IsSameOrInside(targetPath, itemPath)))
                throw new IOException(string.Format("\"{0}\" cannot be moved into itself.", itemName));

            if (Exists(targetPath))
            {
                if (skipExisting(itemPath, targetPath))
                    return;
                if (!overwrite)
                    throw new IOException(string.Format("\"{0}\" already exists in the target folder.", itemName));

                if (Directory.Exists(itemPath))
                {
                    FolderInformation.DirectoryMove(itemPath, targetPath, true);
                    return;
                }

                File.Delete(targetPath);
            }

            if (Directory.Exists(itemPath))
                Directory.Move(itemPath, targetPath);
            else
                File.Move(itemPath, targetPath);
        }

        /// <summary>
        /// Copies the item (a folder with its content) into the target folder. checkItem gets each
        /// item to copy as a FileInformation or FolderInformation and leaves it out when it returns
        /// false; checkTarget(source, target) refuses the copy when false. A copy onto the item itself,
        /// or onto an existing item without overwrite, gets a new name ("name - Copy.ext",
        /// "name - Copy (2).ext", ...), given back in copiedPath.
        /// </summary>
        public void Copy(string itemName, string targetFolderPath, bool overwrite, Func<dynamic, bool> checkItem, Func<string, string, bool> checkTarget, out string copiedPath)
        {
            var itemPath = MapPath(itemName);
            if (!Exists(itemPath))
                throw new FileNotFoundException(string.Format("\"{0}\" does not exist.", itemName));

            copiedPath = FolderInformation.CombinePath(targetFolderPath, itemName);
            if (Exists(copiedPath) && (!overwrite || IsSameOrInside(copiedPath, itemPath)))
            {
                var extension = Directory.Exists(itemPath) ? string.Empty : Path.GetExtension(itemName);
                var baseName = itemName.Substring(0, itemName.Length - extension.Length) + " - Copy";
                copiedPath = FolderInformation.CombinePath(targetFolderPath, baseName + extension);
                for (var i = 2; Exists(copiedPath); i++)
                    copiedPath = FolderInformation.CombinePath(targetFolderPath, string.Format("{0} ({1}){2}", baseName, i, extension));
            }

            if (!checkTarget(itemPath, copiedPath))
                throw new IOException(string.Format("\"{0}\" cannot be copied into itself.", itemName));

            CopyItem(itemPath, copiedPath, checkItem);
        }

        private static void CopyItem(string itemPath, string targetPath, Func<dynamic, bool> checkItem)
        {
            if (File.Exists(itemPath))
            {
                if (checkItem(new FileInformation(itemPath)))
                    File.Copy(itemPath, targetPath, true);
                return;
            }

            if (!checkItem(new FolderInformation(itemPath)))
                return;

            Directory.CreateDirectory(targetPath);
            foreach (var childPath in Directory.EnumerateFileSystemEntries(itemPath))
                CopyItem(childPath, Path.Combine(targetPath, Path.GetFileName(childPath)), checkItem);
        }

        /// <summary>
        /// The size in bytes of a file, or of a folder with all its content.
        /// </summary>
        public long GetSize(string itemName)
        {
            var itemPath = MapPath(itemName);
            if (Directory.Exists(itemPath))
                return new FolderInformation(itemPath).TotalSize;

            return new FileInformation(itemPath).Size;
        }

        /// <summary>
        /// Adds the items to the zip file in this folder, made when it does not exist; an entry of the
        /// same name is replaced. Every item and folder content goes in under its path relative to
        /// this folder ("a/b.txt") when checkItem allows that path, a file only when checkFile allows
        /// it too.
        /// </summary>
        public void AddToZip(string zipFileName, string[] itemNames, Func<string, bool> checkItem, Func<string, bool> checkFile)
        {
            var zipFilePath = MapPath(zipFileName);

            using (var archive = ZipFile.Open(zipFilePath, File.Exists(zipFilePath) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                foreach (var itemName in itemNames)
                    AddToArchive(archive, MapPath(itemName), itemName, zipFilePath, checkItem, checkFile);
            }
        }

        private static void AddToArchive(ZipArchive archive, string itemPath, string entryName, string excludedPath, Func<string, bool> checkItem, Func<string, bool> checkFile)
        {
            if (!checkItem(entryName))
                return;

            if (File.Exists(itemPath))
            {
                if (itemPath == excludedPath || !checkFile(entryName))
                    return;

                var existingEntry = archive.Mode == ZipArchiveMode.Update ? archive.GetEntry(entryName) : null;
                if (existingEntry != null)
                    existingEntry.Delete();

                archive.CreateEntryFromFile(itemPath, entryName);
            }
            else if (Directory.Exists(itemPath))
            {
                // The folder's own entry keeps it in the archive when it is empty.
                if (archive.Mode != ZipArchiveMode.Update || archive.GetEntry(entryName + "/") == null)
                    archive.CreateEntry(entryName + "/");

                foreach (var childPath in Directory.EnumerateFileSystemEntries(itemPath))
                    AddToArchive(archive, childPath, entryName + "/" + Path.GetFileName(childPath), excludedPath, checkItem, checkFile);
            }
            else
                throw new FileNotFoundException(string.Format("\"{0}\" does not exist.", entryName));
        }

        /// <summary>
        /// The size in bytes that the files of the zip file take when extracted.
        /// </summary>
        public long GetExtractedZipSize(string zipFileName)
        {
            using (var archive = ZipFile.OpenRead(MapPath(zipFileName)))
                return archive.Entries.Sum(entry => entry.Length);
        }

        /// <summary>
        /// Extracts the zip file into this folder, or into its subfolder folderName (made when
        /// missing). Entries whose path checkEntry refuses are skipped, and so are existing files
        /// unless overwrite is true. Then each item that the extraction added directly to this folder
        /// (the subfolder, or the new top-level items of the archive) is handed to itemExtracted,
        /// which can take it out again.
        /// </summary>
        public void ExtractZip(string zipFileName, string folderName, bool overwrite, Action<object, ExtractedZipItem> itemExtracted, Func<string, bool> checkEntry)
        {
            var targetPath = BasePath;
            var addedItemNames = new List<string>();
            var seenItemNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(folderName))
            {
                targetPath = MapPath(folderName);
                if (!Exists(targetPath))
                    addedItemNames.Add(folderName);
                Directory.CreateDirectory(targetPath);
            }

            using (var archive = ZipFile.OpenRead(MapPath(zipFileName)))
            {
                foreach (var entry in archive.Entries)
                {
                    var entryName = entry.FullName.Replace('\\', '/').Trim('/');
                    if (entryName.Length == 0 || !checkEntry(entryName))
                        continue;

                    var entryPath = FolderInformation.CombinePath(targetPath, entryName);

                    var topItemName = entryName.Split('/')[0];
                    if (string.IsNullOrEmpty(folderName) && seenItemNames.Add(topItemName) && !Exists(MapPath(topItemName)))
                        addedItemNames.Add(topItemName);

                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(entryPath);
                        continue;
                    }

                    if (File.Exists(entryPath) && !overwrite)
                        continue;

                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    entry.ExtractToFile(entryPath, true);
                }
            }

            foreach (var itemName in addedItemNames)
            {
                var itemPath = MapPath(itemName);
                object item = File.Exists(itemPath) ? (object)new FileInformation(itemPath) : new FolderInformation(itemPath);
                var extractedItem = new ExtractedZipItem { Item1 = item, Item2 = true };

                itemExtracted(item, extractedItem);

                if (!extractedItem.Item2)
                {
                    if (item is FileInformation)
                        File.Delete(itemPath);
                    else
                        Directory.Delete(itemPath, true);
                }
            }
        }

        /// <summary>
        /// Makes the zip file of the items (as AddToZip does: includeItem decides each item, and
        /// excludeNested leaves out the content of folders) in a temporary file and returns its exact
        /// length. The writer then sends that file through the copy callback to the output stream and
        /// deletes it.
        /// </summary>
        public long CreateZipWriter(string[] itemNames, Func<string, bool> includeItem, Func<string, bool> excludeNested, out Action<Stream, Func<Stream, Stream, bool>> writer)
        {
            var zipFilePath = Path.GetTempFileName();

            using (var archive = new ZipArchive(File.Create(zipFilePath), ZipArchiveMode.Create))
            {
                foreach (var itemName in itemNames)
                    AddToArchive(archive, MapPath(itemName), itemName, null,
                        entryName => includeItem(entryName) && (entryName.IndexOf('/') < 0 || !excludeNested(entryName)),
                        entryName => true);
            }

            writer = (outputStream, copy) =>
            {
                try
                {
                    using (var zipStream = File.OpenRead(zipFilePath))
                        copy(zipStream, outputStream);
                }
                finally
                {
                    File.Delete(zipFilePath);
                }
            };

            return new FileInfo(zipFilePath).Length;
        }

        private static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        private static bool IsSameOrInside(string path, string folderPath)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return (Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar)
                .StartsWith(Path.GetFullPath(folderPath).TrimEnd(separators) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsShown(FileSystemInfo item, bool showHidden, bool showSystem)
        {
            return (showHidden || (item.Attributes & FileAttributes.Hidden) == 0)
                && (showSystem || (item.Attributes & FileAttributes.System) == 0);
        }
    }
}
