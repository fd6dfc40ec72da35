/*
 * Wraps one existing directory: attributes and timestamps pass straight through to a
 * DirectoryInfo, while counts and sizes are computed lazily and cached. CalculateSizeAndContent
 * fills the direct file count, subfolder count and size once. CalculateTotalSize starts the
 * recursive totals from those direct figures, then walks each subfolder through a static ref-based
 * recursion. A static constructor reads a folder type description from the registry once, and Type
 * prefers it over the built-in default. Static helpers copy and move trees, join paths and test
 * for subfolders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GleamTech.IO
{
    public class FolderInformation
    {
        #region Constants

        /// <summary>
        /// Fallback that Type returns when the registry description is empty.
        /// </summary>
        private const string DefaultTypeString = "File Folder";

        #endregion

        #region Local Variables

        /// <summary>
        /// Set only by a constructor, and only to a directory that existed at that time; every
        /// property reads through it.
        /// </summary>
        internal DirectoryInfo Folder;
        /// <summary>
        /// Direct files only; totalSize covers the whole tree.
        /// </summary>
        private long size;
        private long totalSize;

        private int subfolders;
        private int files;

        private int totalSubfolders;
        private int totalFiles;

        /// <summary>
        /// Once set, these flags stop any recomputation, so later changes on disk are not
        /// reflected.
        /// </summary>
        private bool sizeCalculated;
        private bool totalSizeCalculated;

        /// <summary>
        /// Shared by all instances; it stays empty when the registry lookup fails or finds nothing.
        /// </summary>
        private static string typeString;

        #endregion

        #region Constructors

        /// <summary>
        /// A missing path, or a path naming a file, throws DirectoryNotFoundException with no
        /// message.
        /// </summary>
        public FolderInformation(string folderPath)
        {
            if (Directory.Exists(folderPath))
                Folder = new DirectoryInfo(folderPath);
            else
                throw new DirectoryNotFoundException();
        }

        /// <summary>
        /// A null argument fails with NullReferenceException at the Exists check.
        /// </summary>
        public FolderInformation(DirectoryInfo folderInfo)
        {
            if (folderInfo.Exists)
                Folder = folderInfo;
            else
                throw new DirectoryNotFoundException();
        }

        #endregion

        #region Static Constructor

        static FolderInformation()
        {
            // The field is set to empty before the try, so any registry error swallowed by the
            // empty catch leaves an empty value and FormatType falls back to its argument.
            typeString = string.Empty;

            try
            {
                typeString = GetFolderTypeString();
            }
            catch { }
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// copySubDirs also serves as File.Copy's overwrite flag, so when it is false an already
        /// existing destination file raises IOException.
        /// </summary>
        internal static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var di = Directory.CreateDirectory(destDirName);

            foreach (string file in Directory.EnumerateFiles(sourceDirName))
            {
                string destFile = Path.Combine(destDirName, Path.GetFileName(file));
                File.Copy(file, destFile, copySubDirs);
            }

            if (copySubDirs)
            {
                foreach (string subdir in Directory.EnumerateDirectories(sourceDirName))
                {
                    DirectoryCopy(subdir, Path.Combine(destDirName, Path.GetFileName(subdir)), copySubDirs);
                }
            }
        }

        /// <summary>
        /// Each file is copied and then deleted, and every subfolder is recursed regardless of
        /// copySubDirs. The source is deleted last, because a non-recursive Directory.Delete fails
        /// unless the children have already been emptied.
        /// </summary>
        internal static void DirectoryMove(string sourceDirName, string destDirName, bool copySubDirs)
        {
            Directory.CreateDirectory(destDirName);

            foreach (string file in Directory.EnumerateFiles(sourceDirName))
            {
                string destFile = Path.Combine(destDirName, Path.GetFileName(file));
                File.Copy(file, destFile, copySubDirs);
                File.Delete(file);
            }

            foreach (string subdir in Directory.EnumerateDirectories(sourceDirName))
            {
                DirectoryMove(subdir, Path.Combine(destDirName, Path.GetFileName(subdir)), copySubDirs);
            }

            Directory.Delete(sourceDirName);
        }

        /// <summary>
        /// Reads the default value of HKEY_CLASSES_ROOT\Folder, or returns empty when that key is
        /// absent.
        /// </summary>
        internal static string GetFolderTypeString()
        {
            string typeString = string.Empty;

            // Query the registry
            RegistryKey folderKey = Registry.ClassesRoot.OpenSubKey("Folder");

            if (folderKey != null)
                typeString = folderKey.GetValue("", "").ToString();

            return typeString;
        }

        /// <summary>
        /// A null argument throws NullReferenceException at Trim. Example: "C:/Data/" and "/sub/"
        /// pick '\' as the separator, become "C:\Data\" and "\sub\", are trimmed, and give
        /// "C:\Data\sub".
        /// </summary>
        public static string CombinePath(string path1, string path2)
        {
            path1 = path1.Trim();
            path2 = path2.Trim();

            // An empty or whitespace-only path2 returns the trimmed path1 without normalising its
            // separators.
            if (path2 == string.Empty)
                return path1;

            char desiredSeperator;
            char undesiredSeperator;

            string regexUndesiredSeperator;

            // A leading "/" or a double backslash selects '/'. Example: "\\server\share" plus "a"
            // gives "//server/share/a".
            if (path1.StartsWith(@"/") || path1.StartsWith(@"\\"))
            {
                desiredSeperator = '/';
                undesiredSeperator = '\\';

                regexUndesiredSeperator = @"\\{1,}";
            }
            else
            {
                desiredSeperator = '\\';
                undesiredSeperator = '/';

                regexUndesiredSeperator = @"/{1,}";
            }

            path1 = path1.Replace(undesiredSeperator, desiredSeperator);
            path2 = path2.Replace(undesiredSeperator, desiredSeperator);

            if (Regex.IsMatch(path2, regexUndesiredSeperator))
                throw new ArgumentException(@"path2 cannot contain more than one slash, backslash, combination of it in sequence.");

            // All trailing or leading separators are stripped, so exactly one separator joins the
            // two parts.
            path1 = path1.TrimEnd(desiredSeperator);
            path2 = path2.TrimStart(desiredSeperator);
            path2 = path2.TrimEnd(desiredSeperator);

            return path1 + desiredSeperator + path2;
        }

        /// <summary>
        /// Any exception, such as a missing path or denied access, is reported as false; Any stops
        /// at the first entry.
        /// </summary>
        public static bool ContainsSubfolders(string path)
        {
            try
            {
                return Directory.EnumerateDirectories(path).Any();
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The finally block sets the flag even if enumeration throws. The first caller sees the
        /// exception, and later calls return whatever partial counts had been accumulated.
        /// </summary>
        private void CalculateSizeAndContent()
        {
            if (sizeCalculated) return;

            try
            {
                foreach (FileInfo file in Folder.EnumerateFiles())
                {
                    files++;
                    size += file.Length;
                }

                subfolders = Folder.EnumerateDirectories().Count();
            }
            finally
            {
                sizeCalculated = true;
            }
        }

        /// <summary>
        /// Totals are seeded with the direct figures. Example: A holds f1 (10 bytes) and B; B holds
        /// f2 (5 bytes) and an empty C. The seed is files 1, subfolders 1, size 10. Recursing into
        /// B adds f2 and C, giving 2, 2 and 15.
        /// </summary>
        private void CalculateTotalSize()
        {
            if (totalSizeCalculated) return;

            CalculateSizeAndContent();

            totalFiles += files;
            totalSubfolders += subfolders;
            totalSize += size;

            // Errors while enumerating the top folder here are not caught and reach the caller.
            foreach (DirectoryInfo subfolder in Folder.EnumerateDirectories())
                CalculateTotalSize(subfolder, ref totalSize, ref totalSubfolders, ref totalFiles);

            totalSizeCalculated = true;
        }

        /// <summary>
        /// Accumulators are passed by ref so that one set of totals spans the whole recursion. The
        /// empty catch skips an unreadable folder but keeps whatever was counted before the
        /// failure.
        /// </summary>
        private static void CalculateTotalSize(DirectoryInfo folder, ref long totalSize, ref int totalSubfolders,
            ref int totalFiles)
        {
            try
            {
                foreach (FileInfo file in folder.EnumerateFiles())
                {
                    totalFiles++;
                    totalSize += file.Length;
                }

                foreach (DirectoryInfo subfolder in folder.EnumerateDirectories())
                {
                    totalSubfolders++;
                    CalculateTotalSize(subfolder, ref totalSize, ref totalSubfolders, ref totalFiles);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Properties - Location, Time, Name

        public FileAttributes Attributes
        {
            get { return Folder.Attributes; }
            set { Folder.Attributes = value; }
        }

        public DateTime CreationTime
        {
            get { return Folder.CreationTime; }
            set { Folder.CreationTime = value; }
        }

        public DateTime CreationTimeUtc
        {
            get { return Folder.CreationTimeUtc; }
            set { Folder.CreationTimeUtc = value; }
        }

        public DateTime LastAccessTime
        {
            get { return Folder.LastAccessTime; }
            set { Folder.LastAccessTime = value; }
        }

        public DateTime LastAccessTimeUtc
        {
            get { return Folder.LastAccessTimeUtc; }
            set { Folder.LastAccessTimeUtc = value; }
        }

        public DateTime LastWriteTime
        {
            get { return Folder.LastWriteTime; }
            set { Folder.LastWriteTime = value; }
        }

        public DateTime LastWriteTimeUtc
        {
            get { return Folder.LastWriteTimeUtc; }
            set { Folder.LastWriteTimeUtc = value; }
        }

        public string Extension
        {
            get { return Folder.Extension; }
        }

        public string Name
        {
            get { return Folder.Name; }
        }

        public string FullPath
        {
            get { return Folder.FullName; }
        }

        public string ParentPath
        {
            // Path.GetDirectoryName returns null for a root such as "C:\".
            get { return Path.GetDirectoryName(Folder.FullName); }
        }

        public string Type
        {
            get { return FormatType(DefaultTypeString, true); }
        }

        #endregion

        #region Properties - Content

        /// <summary>
        /// The first read of Size, Subfolders or Files triggers one enumeration that serves all
        /// three.
        /// </summary>
        public long Size
        {
            get
            {
                CalculateSizeAndContent();
                return size;
            }
        }

        /// <summary>
        /// Unlike Subfolders, this is not cached and queries the disk on every read.
        /// </summary>
        public bool HasSubfolders
        {
            get
            {
                try
                {
                    return Folder.EnumerateDirectories().Any();
                }
                catch
                {
                    return false;
                }
            }
        }

        public int Subfolders
        {
            get
            {
                CalculateSizeAndContent();
                return subfolders;
            }
        }

        public int Files
        {
            get
            {
                CalculateSizeAndContent();
                return files;
            }
        }

        /// <summary>
        /// TotalSize, TotalSubfolders and TotalFiles share one cached recursive pass.
        /// </summary>
        public long TotalSize
        {
            get
            {
                CalculateTotalSize();
                return totalSize;
            }
        }

        public int TotalSubfolders
        {
            get
            {
                CalculateTotalSize();
                return totalSubfolders;
            }
        }

        public int TotalFiles
        {
            get
            {
                CalculateTotalSize();
                return totalFiles;
            }
        }

        #endregion

        #region Tools

        /// <summary>
        /// The parameter shadows the static field, hence the qualified name. A non-empty registry
        /// description wins when useRegistryTypes is true; otherwise the given string is returned.
        /// </summary>
        public string FormatType(string typeString, bool useRegistryTypes)
        {
            if (useRegistryTypes && !string.IsNullOrEmpty(FolderInformation.typeString))
                return FolderInformation.typeString;

            return typeString;
        }

        #endregion
    }
}
