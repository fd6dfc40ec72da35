/*
 * Describes an access control list tied to one root folder and a path within it, with an Inherit
 * flag and the entries that belong to it. Id is the mapped primary key, while the root folder and
 * entry list references carry no Field attribute.
 */
namespace GleamTech.FileVista.Models
{
    using Data;
    using GleamTech.Web.UI;
    using System.Collections.Generic;
    using System.Data;

    public class AccessControlListModel
    {
        private int _id;
        private int _rootFolderId;
        private string _path;
        private bool _inherit;

        private RootFolderModel _parentRootFolderModel;
        private List<AccessControlEntryModel> _accessControlEntryModels;

        /// <summary>
        /// RootPath and Separator are read from FileManagerAccessControl when this class's static
        /// fields are initialized and are not re-read after that.
        /// </summary>
        internal static string RootPath = FileManagerAccessControl.Root;
        internal static char Separator = FileManagerAccessControl.Separator;

        [Field(Type = DbType.Int32, PrimaryKey = true)]
        public int Id
        {
            get => _id;

            set => _id = value;
        }

        [Field(Type = DbType.Int32)]
        public int RootFolderId
        {
            get => _rootFolderId;

            set => _rootFolderId = value;
        }

        [Field(Type = DbType.String, Size = 255)]
        public string Path
        {
            get => _path;

            set => _path = value;
        }

        [Field(Type = DbType.Boolean)]
        public bool Inherit
        {
            get => _inherit;

            set => _inherit = value;
        }

        public RootFolderModel ParentRootFolderModel
        {
            get => _parentRootFolderModel;

            set => _parentRootFolderModel = value;
        }

        /// <summary>
        /// The list is null until something assigns it.
        /// </summary>
        public List<AccessControlEntryModel> AccessControlEntryModels
        {
            get => _accessControlEntryModels;

            set => _accessControlEntryModels = value;
        }
    }
}
