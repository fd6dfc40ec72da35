using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using GleamTech.FileSystems;
using GleamTech.IO;

namespace GleamTech.Web.UI
{
    [Serializable]
    public class FileManagerFolder
    {
        protected QuotaUnit quotaUnit;
        protected string allowedFileTypes;
        protected string allowedFileTypesPattern;
        
        private Regex allowedFileTypesRegex;

        public FileManagerFolder(string name, string path)
        {
            Name = name;
            Path = path;
            QuotaUnlimited = true;
            AllowedFileTypes = string.Empty;
        }

        public FileManagerFolder(string name, string path, FileManagerPermissions permissions, bool quotaUnlimited, int quotaSize, QuotaUnit quotaUnit, string allowedFileTypes)
        {
            Name = name;
            Path = path;
            Permissions = permissions;
            QuotaUnlimited = quotaUnlimited;
            QuotaSize = quotaSize;
            this.quotaUnit = quotaUnit;
            // Converts the quota to bytes as quotaSize * 1024^(unit index + 1), so enum value 0
            // means kilobytes: 5 with index 1 gives 5 * 1024^2 = 5242880.
            QuotaSizeInBytes = (long)(quotaSize * Math.Pow(1024, (int)quotaUnit + 1));
            AllowedFileTypes = allowedFileTypes;
        }

        private readonly FileManagerRootFolder rootFolder;

        /// <summary>
        /// A folder within a root folder (<see cref="FileManagerRootFolder.GetFolder"/>): its
        /// <see cref="Path"/> is the path under the root folder ("/a/b"), not a physical one.
        /// </summary>
        internal FileManagerFolder(FileManagerRootFolder rootFolder, string path)
            : this(System.IO.Path.GetFileName((path ?? string.Empty).TrimEnd('/')), "/" + (path ?? string.Empty).Trim('/'))
        {
            this.rootFolder = rootFolder;

            var configuredFolder = rootFolder.FindSubfolder(Path.Trim('/')) ?? rootFolder;
            Permissions = configuredFolder.Permissions;
            AllowedFileTypes = configuredFolder.AllowedFileTypes;
            DeniedFileTypes = configuredFolder.DeniedFileTypes;
        }

        /// <summary>
        /// The name of the root folder of a folder got from <see cref="FileManagerRootFolder.GetFolder"/>.
        /// </summary>
        public string RootName
        {
            get { return rootFolder != null ? rootFolder.Name : Name; }
        }

        /// <summary>
        /// The path with the root folder's name in front (<see cref="FileManagerRootFolder.GetFullPath"/>).
        /// </summary>
        public string FullPath
        {
            get { return (string)FileManagerRootFolder.GetFullPath(RootName, rootFolder != null ? Path : string.Empty); }
        }

        /// <summary>
        /// The file system of the root folder's location, opened at this folder.
        /// </summary>
        public FileSystem GetFileSystem()
        {
            var fileSystem = rootFolder.Location.GetFileSystem();
            var relativePath = Path.Trim('/');
            if (relativePath.Length > 0)
                fileSystem.ChangeFolder(new BackSlashPath(relativePath.Replace('/', '\\')));
            return fileSystem;
        }

        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/> unless this folder has all the permissions.
        /// </summary>
        public void DemandPermissions(FileManagerPermissions permissions)
        {
            if (!CheckPermissions(permissions))
                throw new UnauthorizedAccessException(string.Format(Res.GetFileManager("Error_AccessDenied"), FullPath));
        }

        /// <summary>
        /// Throws unless the subfolder can be seen in this folder (the folder can be listed).
        /// </summary>
        public void DemandFolderDiscovery(string folderName)
        {
            DemandPermissions(FileManagerPermissions.List);
        }

        /// <summary>
        /// Throws unless the file can be seen in this folder (the folder can be listed and the
        /// file is of an allowed type).
        /// </summary>
        public void DemandFileDiscovery(string fileName)
        {
            DemandPermissions(FileManagerPermissions.List);
            if (!IsFileAllowed(fileName))
                throw new UnauthorizedAccessException(string.Format(Res.GetFileManager("Error_FileTypeNotAllowed"), fileName, AllowedFileTypes));
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public FileManagerPermissions Permissions { get; set; }

        public string Quota
        {
            set
            {
                var quota = value.Trim();
                // An empty or whitespace-only quota leaves the current quota settings unchanged.
                if (quota == string.Empty) return;
                
                try
                {
                    // The last two characters are taken as the unit name and the rest as the
                    // number, so "500 MB" gives size 500 and unit "MB", parsed case-insensitively.
                    QuotaSize = int.Parse(quota.Substring(0, quota.Length - 2).Trim());
                    quotaUnit = (QuotaUnit)Enum.Parse(typeof(QuotaUnit), quota.Substring(quota.Length - 2, 2), true);

                    QuotaUnlimited = false;
                    QuotaSizeInBytes = (long)(QuotaSize * Math.Pow(1024, (int)quotaUnit + 1));
                }
                catch
                {
                    // Any parse failure, including a value shorter than two characters or an
                    // unknown unit, is reported as a single invalid-quota error.
                    throw new ApplicationException(Res.GetFileManager("Error_InvalidQuota"));
                }
            }
        }
        
        public string AllowedFileTypes
        {
            get
            {
                return allowedFileTypes;
            }
            set
            {
                // Null, empty or whitespace becomes "*.*", which disables filtering.
                allowedFileTypes = string.IsNullOrWhiteSpace(value) ? "*.*" : value.Trim();

                if (allowedFileTypes == "*.*")
                {
                    allowedFileTypesRegex = null;
                    return;
                }

                // Patterns are separated by semicolons; "*.jpg;*.png" becomes ^(.*\.jpg|.*\.png)$,
                // matching the whole file name regardless of case.
                var patterns = allowedFileTypes.Split(';');
                
                allowedFileTypesPattern = @"^(";

                for (int i = 0; i < patterns.Length; i++)
                {
                    // Dots are escaped before stars are expanded, so the ".*" produced for a star
                    // is not escaped again.
                    allowedFileTypesPattern += patterns[i].Replace(@".", @"\.").Replace("*", ".*").Trim();

                    if (i < patterns.Length - 1)
                        allowedFileTypesPattern += @"|";
                }

                allowedFileTypesPattern += @")$";

                allowedFileTypesRegex = new Regex(allowedFileTypesPattern,
                                                  RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        /// <summary>
        /// File types refused in this folder even when <see cref="AllowedFileTypes"/> lets them in,
        /// written like it ("*.exe;*.bat"); null or empty when none are.
        /// </summary>
        public string DeniedFileTypes
        {
            get { return deniedFileTypes; }
            set
            {
                deniedFileTypes = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                deniedFileTypesRegex = deniedFileTypes == null ? null : new Regex("^(" + string.Join("|",
                    deniedFileTypes.Split(';').Select(pattern => pattern.Replace(@".", @"\.").Replace("*", ".*").Trim())) + ")$",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        private string deniedFileTypes;
        private Regex deniedFileTypesRegex;

        /// <summary>
        /// Returns the full OS path.
        /// </summary>
        public string PhysicalPath
        {
            get { return GetPhysicalPath(Path); }
        }

        /// <summary>
        /// Returns the full OS path for the given <c>path</c>.
        /// </summary>
        public static string GetPhysicalPath(string path)
        {
            // Only paths starting with "~/" or "~\" are mapped through the current HTTP context;
            // any other path is returned unchanged and taken to be physical already.
            if (path.StartsWith("~/") || path.StartsWith(@"~\"))
            {
                var context = HttpContext.Current;

                return context.Server.MapPath(path);
            }

            return path;
        }

        /// <summary>
        /// This is set to true when the folder has no quotas.
        /// </summary>
        public bool QuotaUnlimited { get; protected set; }

        /// <summary>
        /// Returns the size of the quota assigned to this folder.
        /// </summary>
        public int QuotaSize { get; protected set; }

        /// <summary>
        /// Returns the unit type of the quota assigned to this folder.
        /// </summary>
        public string QuotaUnit
        {
            get { return quotaUnit.ToString(); }
        }

        /// <summary>
        /// Returns the size of the quota assigned to this folder in bytes.
        /// </summary>
        public long QuotaSizeInBytes { get; protected set; }

        /// <summary>
        /// Returns True if the this folder has the given <c>permissions</c>.
        /// </summary>
        public bool CheckPermissions(FileManagerPermissions permissions)
        {
            // True only when every requested flag is set; asking for no flags always returns true.
            return (Permissions & permissions) == permissions;
        }

        /// <summary>
        /// Removes <c>permissions</c> from this folder's permissions.
        /// </summary>
        public void RemovePermissions(FileManagerPermissions permissions)
        {
            Permissions = Permissions & ~permissions;
        }

        /// <summary>
        /// Combines the switches to this folder with the ones supplied.
        /// </summary>
        public void Combine(FileManagerPermissions permissions, bool quotaUnlimited, int quotaSize, QuotaUnit quotaUnit, string allowedFileTypes)
        {
            // Combining can only narrow permissions, because it keeps the flags common to both
            // sets.
            Permissions &= permissions;

            var newQuotaSizeInBytes = (long)(quotaSize * Math.Pow(1024, (int)quotaUnit + 1));

            // An unlimited quota becomes limited only when the supplied one is limited; a limited
            // quota is replaced only by a smaller byte size.
            if (QuotaUnlimited)
            {
                QuotaUnlimited &= quotaUnlimited;

                if (!QuotaUnlimited)
                {
                    QuotaSize = quotaSize;
                    this.quotaUnit = quotaUnit;
                    QuotaSizeInBytes = newQuotaSizeInBytes;
                }
            }
            else if (QuotaSizeInBytes > newQuotaSizeInBytes)
            {
                QuotaSize = quotaSize;
                this.quotaUnit = quotaUnit;
                QuotaSizeInBytes = newQuotaSizeInBytes;
            }

            // This assigns through the AllowedFileTypes setter, so the matching regex is rebuilt
            // here.
            if (!String.IsNullOrEmpty(allowedFileTypes))
                AllowedFileTypes = allowedFileTypes;
        }

        public string MapPath(string relativePath)
        {
            // A segment made only of dots (such as "..") would climb out of this folder.
            if (relativePath.Split('/', '\\').Any(segment => segment.Trim().Length > 1 && segment.Trim().Trim('.').Length == 0))
                throw new ArgumentException("Invalid path.", "relativePath");

            // A root folder whose location is not physical (Amazon S3, Azure Blob) has no path here.
            if (string.IsNullOrEmpty(PhysicalPath))
                throw new ApplicationException(string.Format(Res.GetFileManager("Error_NotPhysical"), Name));

            return FolderInformation.CombinePath(PhysicalPath, relativePath);
        }

        /// <summary>
        /// Whether this folder's rules let an item of it (given by its physical path) be acted on: a
        /// file must be of an allowed type.
        /// </summary>
        public bool CheckItem(string itemPath)
        {
            return Directory.Exists(itemPath) || IsFileAllowed(System.IO.Path.GetFileName(itemPath));
        }

        /// <summary>
        /// Checks an item that has been put at itemPath, to be kept as newPath, against this folder's
        /// rules: a file must be of an allowed type, and the folder must stay within its quota.
        /// Returns the reason for refusing the item, or null.
        /// </summary>
        public string ValidateFilteringRules(string itemPath, string newPath, bool isFolder, long size)
        {
            var itemName = System.IO.Path.GetFileName(newPath);

            if (!isFolder && !IsFileAllowed(itemName))
                return string.Format(Res.GetFileManager("Error_FileTypeNotAllowed"), itemName, AllowedFileTypes);

            if (!QuotaUnlimited && new FolderInformation(PhysicalPath).TotalSize > QuotaSizeInBytes)
                return string.Format(Res.GetFileManager("Error_QuotaExceeded"), itemName, FileInformation.FormatSize(size), FileInformation.FormatSize(QuotaSizeInBytes));

            return null;
        }

        public bool IsFileAllowed(string fileName)
        {
            if (deniedFileTypesRegex != null && deniedFileTypesRegex.IsMatch(fileName))
                return false;

            // A null regex means all file types are allowed.
            if (allowedFileTypesRegex == null)
                return true;

            return allowedFileTypesRegex.IsMatch(fileName);
        }
    }
}
