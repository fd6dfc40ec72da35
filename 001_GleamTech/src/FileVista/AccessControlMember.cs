/*
 * Holds one user's or group's access settings: its ID, a group flag, file manager permissions,
 * quota settings, allowed file types and notification choices. Every value is fixed by the
 * constructor and read back through get-only properties, so an instance never changes after it is
 * built.
 */
namespace GleamTech.FileVista
{
    public class AccessControlMember
    {
        private int fID;
        private bool fIsGroup;
        private GleamTech.Web.UI.FileManagerPermissions fPermissions;

        /// <summary>
        /// The quota is stored as three separate values: an unlimited flag, a size and a unit. This
        /// class keeps them side by side and does not check them against each other.
        /// </summary>
        private bool fQuotaUnlimited;
        private int fQuotaSize;
        private GleamTech.Web.UI.QuotaUnit fQuotaUnit;
        private string fAllowedFileTypes;

        private Notifications fNotifications;

        public AccessControlMember(int id, bool isGroup, GleamTech.Web.UI.FileManagerPermissions permissions, bool quotaUnlimited, int quotaSize, GleamTech.Web.UI.QuotaUnit quotaUnit, string allowedFileTypes, Notifications notifications)
        {
            fID = id;
            fIsGroup = isGroup;
            fPermissions = permissions;
            fQuotaUnlimited = quotaUnlimited;
            fQuotaSize = quotaSize;
            fQuotaUnit = quotaUnit;
            fAllowedFileTypes = allowedFileTypes;
            fNotifications = notifications;
        }

        public int ID { get { return fID; } }

        public bool IsGroup { get { return fIsGroup; } }

        public GleamTech.Web.UI.FileManagerPermissions Permissions { get { return fPermissions; } }

        public bool QuotaUnlimited { get { return fQuotaUnlimited; } }

        public int QuotaSize { get { return fQuotaSize; } }

        public GleamTech.Web.UI.QuotaUnit QuotaUnit { get { return fQuotaUnit; } }

        public string AllowedFileTypes { get { return fAllowedFileTypes; } }

        public Notifications Notifications { get { return fNotifications; } }

    }
}
