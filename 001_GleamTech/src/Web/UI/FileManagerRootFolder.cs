using System;
using System.Collections.Generic;
using System.Web;
using GleamTech.IO;

namespace GleamTech.Web.UI
{
    [Serializable]
    public class FileManagerRootFolder : FileManagerFolder
    {
        private readonly SortedDictionary<string, FileManagerFolder> subfolders;

        public FileManagerRootFolder()
            : base(string.Empty, string.Empty)
        {
            // Subfolder keys are compared without regard to case under the current culture, so two
            // names differing only in case cannot both be added.
            subfolders = new SortedDictionary<string, FileManagerFolder>(StringComparer.CurrentCultureIgnoreCase);

            // -1 is the ID given to every new root folder.
            ID = -1;
        }

        public FileManagerRootFolder(string name, string path)
            : base(name, path)
        {
            subfolders = new SortedDictionary<string, FileManagerFolder>(StringComparer.CurrentCultureIgnoreCase);

            ID = -1;
        }

        public FileManagerRootFolder(string name, string path, FileManagerPermissions permissions, bool quotaUnlimited, int quotaSize, QuotaUnit quotaUnit, string allowedFileTypes)
            : base(name, path, permissions, quotaUnlimited, quotaSize, quotaUnit, allowedFileTypes)
        {
            subfolders = new SortedDictionary<string, FileManagerFolder>(StringComparer.CurrentCultureIgnoreCase);

            ID = -1;
        }

        public int ID { get; set; }

        /// <summary>
        /// Add a new subfolder with the a permission set to this root folder.
        /// </summary>
        public FileManagerFolder AddSubfolder(string relativeName, FileManagerPermissions permissions, bool quotaUnlimited, int quotaSize, QuotaUnit quotaUnit, string allowedFileTypes)
        {
            var folder = new FileManagerFolder(
                relativeName,
                FolderInformation.CombinePath(Path, relativeName),
                permissions, quotaUnlimited, 
                quotaSize, quotaUnit, allowedFileTypes);

            // Throws when a subfolder with the same relative name, ignoring case, already exists.
            subfolders.Add(relativeName, folder);

            return folder;
        }

        public bool RemoveSubfolder(string relativeName)
        {
            return subfolders.Remove(relativeName);
        }

        /// <summary>
        /// Finds the closest match in the subfolders collection for the given <c>relativeName</c>.
        /// </summary>
        public FileManagerFolder FindSubfolder(string relativeName)
        {
            FileManagerFolder folder;
            // An exact key match wins. Otherwise the last key in sorted order that is a "key/"
            // prefix of the name is returned, or null when none matches.
            if (subfolders.TryGetValue(relativeName, out folder))
                return folder;

            foreach (string key in subfolders.Keys)
            {
                if (relativeName.StartsWith(key + "/", StringComparison.CurrentCultureIgnoreCase))
                    folder = subfolders[key];
            }

            return folder;
        }

        public FileManagerFolder GetSubfolder(string relativeName)
        {
            FileManagerFolder folder;
            // Exact match only; returns null when the subfolder is absent.
            subfolders.TryGetValue(relativeName, out folder);

            return folder;
        }

        public bool ContainsSubfolder(string relativeName)
        {
            return subfolders.ContainsKey(relativeName);
        }

        /// <summary>
        /// Whether the folder holding the file (the closest configured subfolder, or this root)
        /// grants the permissions and allows the file's type.
        /// </summary>
        public bool IsAllowed(FileInformation file, FileManagerPermissions permissions)
        {
            var rootPath = System.IO.Path.GetFullPath(PhysicalPath).TrimEnd('/', '\\');
            var relativeName = System.IO.Path.GetFullPath(file.ParentPath).Substring(rootPath.Length).Trim('/', '\\').Replace('\\', '/');
            var folder = FindSubfolder(relativeName) ?? this;

            return folder.CheckPermissions(permissions) && folder.IsFileAllowed(file.Name);
        }
    }
}
