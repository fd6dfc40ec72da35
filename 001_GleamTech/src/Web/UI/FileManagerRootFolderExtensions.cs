using System;
using System.Linq;

namespace GleamTech.Web.UI
{
    public static class FileManagerRootFolderExtensions
    {
        /// <summary>
        /// The folder at a full path, whose first part names the root folder (e.g. "Documents/a/b",
        /// as <see cref="FileManagerRootFolder.GetFullPath"/> writes it).
        /// </summary>
        public static FileManagerFolder GetFolder(this FileManagerRootFolder[] rootFolders, string fullPath)
        {
            var parts = (fullPath ?? string.Empty).Replace('\\', '/').Trim('/').Split(new[] { '/' }, 2);
            var rootFolder = rootFolders.FirstOrDefault(r => string.Equals(r.Name, parts[0], StringComparison.OrdinalIgnoreCase));
            if (rootFolder == null)
                throw new ArgumentException("No root folder is named \"" + parts[0] + "\".", nameof(fullPath));

            return rootFolder.GetFolder(parts.Length > 1 ? parts[1] : string.Empty);
        }
    }
}
