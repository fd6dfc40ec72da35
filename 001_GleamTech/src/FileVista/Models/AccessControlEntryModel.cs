/*
 * Describes one access control entry: the list it belongs to, the user or group it targets,
 * optional disk quota and file type limits, and paired allow and deny integers for permissions and
 * notifications. Each scalar property carries a Field attribute naming its DbType. The three model
 * references at the end carry none and are plain object links filled by whatever code loads the
 * entry.
 */
namespace GleamTech.FileVista.Models
{
    using Data;
    using System.Data;

    public class AccessControlEntryModel
    {
        private int _accessControlListId;
        /// <summary>
        /// UserId and GroupId are both nullable, so an entry can hold either id, both or neither;
        /// the class itself does not choose between them or check that one is set.
        /// </summary>
        private int? _userId;
        private int? _groupId;
        /// <summary>
        /// These nullable flags and quota values let null stand apart from false or zero, so a row
        /// can leave a setting unset rather than switched off.
        /// </summary>
        private bool? _limitDiskUsage;
        private int? _quotaSize;
        private int? _quotaUnit;
        private bool? _restrictFileTypes;
        private string _allowedFileTypes;
        private string _deniedFileTypes;
        /// <summary>
        /// The four permission and notification values are non-nullable ints, so a new instance
        /// starts with all of them at 0.
        /// </summary>
        private int _allowedPermissions;
        private int _deniedPermissions;
        private int _allowedNotifications;
        private int _deniedNotifications;

        /// <summary>
        /// The class does not keep these references in step with their ids: setting UserId leaves
        /// UserModel as it was, and setting UserModel leaves UserId as it was.
        /// </summary>
        private AccessControlListModel _parentAccessControlListModel;
        private UserModel _userModel;
        private GroupModel _groupModel;

        [Field(Type = DbType.Int32)]
        public int AccessControlListId
        {
            get => _accessControlListId;

            set => _accessControlListId = value;
        }

        [Field(Type = DbType.Int32)]
        public int? UserId
        {
            get => _userId;

            set => _userId = value;
        }

        [Field(Type = DbType.Int32)]
        public int? GroupId
        {
            get => _groupId;

            set => _groupId = value;
        }

        [Field(Type = DbType.Boolean)]
        public bool? LimitDiskUsage
        {
            get => _limitDiskUsage;

            set => _limitDiskUsage = value;
        }

        [Field(Type = DbType.Int32)]
        public int? QuotaSize
        {
            get => _quotaSize;

            set => _quotaSize = value;
        }

        [Field(Type = DbType.Int32)]
        public int? QuotaUnit
        {
            get => _quotaUnit;

            set => _quotaUnit = value;
        }

        [Field(Type = DbType.Boolean)]
        public bool? RestrictFileTypes
        {
            get => _restrictFileTypes;

            set => _restrictFileTypes = value;
        }

        /// <summary>
        /// Both file type lists are stored as single strings limited to 500 characters by their
        /// Field size; nothing here parses or checks their contents.
        /// </summary>
        [Field(Type = DbType.String, Size = 500)]
        public string AllowedFileTypes
        {
            get => _allowedFileTypes;

            set => _allowedFileTypes = value;
        }

        [Field(Type = DbType.String, Size = 500)]
        public string DeniedFileTypes
        {
            get => _deniedFileTypes;

            set => _deniedFileTypes = value;
        }

        [Field(Type = DbType.Int32)]
        public int AllowedPermissions
        {
            get => _allowedPermissions;

            set => _allowedPermissions = value;
        }

        [Field(Type = DbType.Int32)]
        public int DeniedPermissions
        {
            get => _deniedPermissions;

            set => _deniedPermissions = value;
        }

        [Field(Type = DbType.Int32)]
        public int AllowedNotifications
        {
            get => _allowedNotifications;

            set => _allowedNotifications = value;
        }

        [Field(Type = DbType.Int32)]
        public int DeniedNotifications
        {
            get => _deniedNotifications;

            set => _deniedNotifications = value;
        }

        public AccessControlListModel ParentAccessControlListModel
        {
            get => _parentAccessControlListModel;

            set => _parentAccessControlListModel = value;
        }

        public UserModel UserModel
        {
            get => _userModel;

            set => _userModel = value;
        }

        public GroupModel GroupModel
        {
            get => _groupModel;

            set => _groupModel = value;
        }
    }
}
