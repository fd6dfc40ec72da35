/*
 * Data model for a public link to a file or folder. It records the owner and root folder ids, the
 * path, an optional expiry time, hit limit and password, a hit counter and a disabled flag, with
 * Field attributes giving each stored value's DbType and size.
 */
using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    public class PublicLinkModel
    {
        [Field(PrimaryKey = true, Type = DbType.Int32)]
        public int Id { get; set; }

        [Field(Type = DbType.Int32)]
        public int UserId { get; set; }

        [Field(Type = DbType.Int32)]
        public int RootFolderId { get; set; }

        [Field(Type = DbType.String, Size = 255)]
        public string Path { get; set; }

        [Field(Type = DbType.String, Size = 255)]
        public string Name { get; set; }

        [Field(Type = DbType.String, Size = 255)]
        public string NameForUrl { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsFolder { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool ForceSave { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// Nullable, unlike HitCount, so the limit can be left unset while hits are still counted.
        /// </summary>
        [Field(Type = DbType.Int32)]
        public int? HitLimit { get; set; }

        [Field(Type = DbType.Int32)]
        public int HitCount { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastHitTime { get; set; }

        /// <summary>
        /// Size 64, the same as the Password column in UserModel.
        /// </summary>
        [Field(Type = DbType.String, Size = 64)]
        public string Password { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsDisabled { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime CreationTime { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastModifiedTime { get; set; }

        [Field(Type = DbType.Int32)]
        public int? UrlVersion { get; set; }

        //External references
        public string UserName { get; set; }
        /// <summary>
        /// These names and this location carry no Field attribute, unlike the ids above, and
        /// correspond to the Name and Location of UserModel and RootFolderModel.
        /// </summary>
        public string RootFolderName { get; set; }
        public string RootFolderLocation { get; set; }
    }
}
