/*
 * Describes a shared link to a file or folder under a root folder and reports whether it can still
 * be served. The constructor resolves the current-user placeholder in the root folder's name and
 * path, then builds FullPath from the physical root, subfolder and name. Expiry, hit limit,
 * disabled flag and password are each exposed separately, so callers must check every one they
 * care about before serving the link.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GleamTech.IO;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    public class DirectLink
    {
        private DateTime? expirationTime;
        private int? hitLimit;
        private byte[] passwordBytes;
        private byte[] passwordSaltBytes;

        public DirectLink(
            int id,
            string userName,
            int rootFolderID,
            string rootFolderName,
            string rootFolderPath,
            string subfolder,
            string name,
            string nameForUrl,
            bool isFolder,
            bool? isInline,
            DateTime? expirationTime,
            int? hitLimit,
            int hitCount,
            byte[] passwordBytes,
            byte[] passwordSaltBytes,
            bool isDisabled)
        {
            ID = id;
            UserName = userName;
            RootFolderID = rootFolderID;
            // The placeholder is used as a regular expression pattern and matched ignoring case,
            // so each occurrence in the stored name or path becomes this link owner's user name.
            RootFolderName = Regex.Replace(rootFolderName, Literals.CurrentUser, userName, RegexOptions.IgnoreCase);
            RootFolderPath = Regex.Replace(rootFolderPath, Literals.CurrentUser, userName, RegexOptions.IgnoreCase);
            Subfolder = subfolder;
            Name = name;
            NameForUrl = nameForUrl;
            IsFolder = isFolder;
            // A null inline setting is treated as false.
            IsInline = isInline ?? false;
            this.expirationTime = expirationTime;
            this.hitLimit = hitLimit;
            HitCount = hitCount;
            this.passwordBytes = passwordBytes;
            this.passwordSaltBytes = passwordSaltBytes;
            IsDisabled = isDisabled;
            
            // FullPath is fixed at construction, while Exists checks the disk again on every read.
            FullPath = FolderInformation.CombinePath(FolderInformation.CombinePath(
                FileManagerFolder.GetPhysicalPath(RootFolderPath), Subfolder), Name);
        }

        public int ID { get; private set; }
        public string UserName { get; private set; }
        public int RootFolderID { get; private set; }
        public string RootFolderName { get; private set; }
        public string RootFolderPath { get; private set; }
        public string Subfolder { get; private set; }
        public string Name { get; private set; }
        public string NameForUrl { get; private set; }
        public string FullPath { get; private set; }
        public int HitCount { get; private set; }
        
        public bool Exists
        {
            get { return IsFolder ? Directory.Exists(FullPath) : File.Exists(FullPath); }
        }

        public bool IsFolder { get; private set; }
        public bool IsInline { get; private set; }
        public bool IsExpired
        {
            // Compares against local time. A link with no expiration time never expires.
            get { return expirationTime.HasValue && (DateTime.Now > expirationTime); }
        }

        public bool IsDisabled { get; private set; }

        public bool IsHitLimitReached
        {
            get
            {
                // The limit counts as reached once HitCount equals it. For example, with a limit
                // of 5 and HitCount 5 this is true. A null limit is never reached.
                return hitLimit.HasValue && (HitCount >= hitLimit);
            }
        }

        public bool IsPasswordProtected
        {
            // Only the hash is tested here. The salt is not checked.
            get { return passwordBytes != null; }
        }

        /// <summary>
        /// Call only when IsPasswordProtected is true, because a null stored hash makes
        /// Convert.ToBase64String throw.
        /// </summary>
        public bool CheckPassword(string password)
        {
            // The hash input is the plain password followed by the salt's Base64 text. The result
            // is compared with the stored hash by their Base64 forms, so equal strings mean equal
            // bytes.
            var computedPasswordBytes = User.CreateHash(password + Convert.ToBase64String(passwordSaltBytes));
            return Convert.ToBase64String(passwordBytes) == Convert.ToBase64String(computedPasswordBytes);
        }
    }
}
