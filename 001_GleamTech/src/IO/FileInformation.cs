/*
 * Wraps a System.IO.FileInfo for a file that exists when the wrapper is built, and turns its data
 * into display text. Attribute and timestamp properties read and write straight through to the
 * wrapped FileInfo. The static constructor probes the Windows registry once for the whole process,
 * and its flag decides whether FormatType may ask FindRegistryTypeDescription for a description.
 * The Type property builds its text through FormatType only on first use and then caches it.
 * FormatSize is static and needs no instance.
 */
#region Imports

using System;
using System.IO;
using Microsoft.Win32;

#endregion

namespace GleamTech.IO
{
    public class FileInformation
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance using the full path of the file.
        /// </summary>
        /// <param name="filePath">The full path of the file.</param>
        public FileInformation(string filePath)
        {
            // File.Exists returns false for a null, empty or malformed path as well as for a
            // missing file, so each of these cases surfaces here as FileNotFoundException.
            if (!File.Exists(filePath))
                throw new FileNotFoundException();

            _fileInfo = new FileInfo(filePath);
        }

        /// <summary>
        /// Creates a new instance using the given <see cref="System.IO.FileInfo" />.
        /// </summary>
        /// <param name="fileInfo">The file information object.</param>
        public FileInformation(FileInfo fileInfo)
        {
            // A null fileInfo fails on this line with NullReferenceException rather than
            // FileNotFoundException.
            if (!fileInfo.Exists)
                throw new FileNotFoundException();

            _fileInfo = fileInfo;
        }

        #endregion

        #region Properties

        public FileAttributes Attributes
        {
            get { return _fileInfo.Attributes; }
            set { _fileInfo.Attributes = value; }
        }

        public DateTime CreationTime
        {
            get { return _fileInfo.CreationTime; }
            set { _fileInfo.CreationTime = value; }
        }

        public DateTime CreationTimeUtc
        {
            get { return _fileInfo.CreationTimeUtc; }
            set { _fileInfo.CreationTimeUtc = value; }
        }

        public DateTime LastAccessTime
        {
            get { return _fileInfo.LastAccessTime; }
            set { _fileInfo.LastAccessTime = value; }
        }

        public DateTime LastAccessTimeUtc
        {
            get { return _fileInfo.LastAccessTimeUtc; }
            set { _fileInfo.LastAccessTimeUtc = value; }
        }

        public DateTime LastWriteTime
        {
            get { return _fileInfo.LastWriteTime; }
            set { _fileInfo.LastWriteTime = value; }
        }

        public DateTime LastWriteTimeUtc
        {
            get { return _fileInfo.LastWriteTimeUtc; }
            set { _fileInfo.LastWriteTimeUtc = value; }
        }

        public string Extension
        {
            get { return _fileInfo.Extension; }
        }

        public string Name
        {
            get { return _fileInfo.Name; }
        }

        public string FullPath
        {
            get { return _fileInfo.FullName; }
        }

        public string ParentPath
        {
            // Derived from the full name on each call, so it always agrees with FullPath.
            get { return Path.GetDirectoryName(_fileInfo.FullName); }
        }

        public string Type
        {
            get
            {
                // The cache is marked by the boolean flag rather than a null check. The registry
                // lookup therefore runs at most once per instance, even when it returns an empty
                // string, and later registry changes are not seen by this instance.
                if (!_typeGenerated)
                {
                    _type = FormatType(_defaultExtensionlessTypeString, _defaultTypeString, true);
                    _typeGenerated = true;
                }

                return _type;
            }
        }

        public long Size
        {
            get { return _fileInfo.Length; }
        }

        #endregion

        #region Methods

        private const string _defaultTypeString = "{0} File";
        private const string _defaultExtensionlessTypeString = "File";

        private FileInfo _fileInfo;
        private string _type;
        private bool _typeGenerated;
        /// <summary>
        /// Shared by all instances and written only by the static constructor. FormatType consults
        /// it before any registry lookup.
        /// </summary>
        private static bool _registryOpenable;

        static FileInformation()
        {
            _registryOpenable = false;
            try
            {
                // The flag turns true whenever OpenSubKey returns without throwing, whether or not
                // the key exists; only an exception, such as a denied or unavailable registry,
                // leaves it false.
                using (var registryKey = Registry.ClassesRoot.OpenSubKey(@"Windows.FileType"))
                    _registryOpenable = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Two-step lookup under HKEY_CLASSES_ROOT. The extension key's default value names a
        /// second key, and that key's default value is the description. The result is an empty
        /// string if either key is absent or a default value is missing.
        /// </summary>
        internal static string FindRegistryTypeDescription(string extension)
        {
            string registryTypeDescription = string.Empty;
            using (var registryKey = Registry.ClassesRoot.OpenSubKey(extension))
            {
                if (registryKey != null)
                {
                    string subKeyName = registryKey.GetValue(string.Empty, string.Empty).ToString();
                    using (var subRegistryKey = Registry.ClassesRoot.OpenSubKey(subKeyName))
                    {
                        if (subRegistryKey != null)
                            registryTypeDescription = subRegistryKey.GetValue(string.Empty, string.Empty).ToString();
                    }
                }
            }

            return registryTypeDescription;
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the largest unit is reached. For
        /// 5,000,000 it divides twice (4882.81, then 4.768), giving index 2 and two decimals: "4.77
        /// MB". Values under 1024, including negatives, stay in bytes with no decimals.
        /// </summary>
        public static string FormatSize(long size)
        {
            var sizeSuffixes = new string[] { "B", "KB", "MB", "GB", "TB" };
            var decimalPrecisions = new int[] { 0, 0, 2, 2, 2 };
            int highestIndex = sizeSuffixes.Length - 1;

            int sizeSuffixIndex = 0;
            double localSize = size;

            // The index cap keeps any size of 1024 TB or more in TB rather than running past the
            // end of the suffix array.
            while (localSize >= 1024 && sizeSuffixIndex < highestIndex)
            {
                localSize /= 1024;
                sizeSuffixIndex++;
            }

            return localSize.ToString("f" + decimalPrecisions[sizeSuffixIndex]) + " " +
                   sizeSuffixes[sizeSuffixIndex];
        }

        /// <summary>
        /// An empty extension returns extensionlessTypeString unchanged. Otherwise the extension,
        /// without its leading dot and in upper case, fills the {0} slot of typeString, so ".pdf"
        /// with the default strings becomes "PDF File".
        /// </summary>
        public string FormatType(string extensionlessTypeString, string typeString, bool useRegistryTypes)
        {
            string extension = _fileInfo.Extension;

            string type;

            if (string.IsNullOrEmpty(extension))
            {
                type = extensionlessTypeString;
            }
            else
            {
                // The registry is used only if the caller asks for it and the static probe
                // succeeded. An empty registry result falls back to the same formatted string as
                // the non-registry path.
                if (useRegistryTypes && _registryOpenable)
                {
                    type = FindRegistryTypeDescription(extension);
                    if (type == string.Empty)
                        type = string.Format(typeString, extension.TrimStart('.').ToUpperInvariant());
                    return type;
                }

                type = string.Format(typeString, extension.TrimStart('.').ToUpperInvariant());
            }
            return type;
        }

        #endregion
    }
}
