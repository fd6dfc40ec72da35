/*
 * Holds one user's notification settings as two flag sets, allowed and denied, built from an
 * access control entry model. CombineExplicit merges further explicit entries into both sets,
 * CombineInherited folds in a parent entry so that this entry's own choices win, and
 * CheckNotification answers whether a notification type is on, with deny beating allow.
 */
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public class NotificationEntry
    {
        #region Properties

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public string Email { get; private set; }

        public NotificationTypes AllowedNotifications { get; private set; }

        public NotificationTypes DeniedNotifications { get; private set; }

        #endregion

        #region Constructors

        public NotificationEntry(AccessControlEntryModel sourceModel)
        {
            Name = sourceModel.UserModel.Name;
            FullName = sourceModel.UserModel.FullName;
            Email = sourceModel.UserModel.Email;

            AllowedNotifications = (NotificationTypes)sourceModel.AllowedNotifications;
            DeniedNotifications = (NotificationTypes)sourceModel.DeniedNotifications;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Both sets only grow, so a type allowed by one entry and denied by another ends up in
        /// both, and CheckNotification then treats it as denied.
        /// </summary>
        public void CombineExplicit(AccessControlEntryModel sourceModel)
        {
            this.AllowedNotifications |= (NotificationTypes)sourceModel.AllowedNotifications;
            this.DeniedNotifications |= (NotificationTypes)sourceModel.DeniedNotifications;
        }

        /// <summary>
        /// Example: the parent allows OnCreate and OnDelete and denies OnUpload, while this entry
        /// allows OnUpload and denies OnDelete; the result allows OnCreate and OnUpload and denies
        /// OnDelete.
        /// </summary>
        public void CombineInherited(NotificationEntry parentNotificationEntry)
        {
            NotificationTypes allowedNotifications = parentNotificationEntry.AllowedNotifications;
            allowedNotifications |= this.AllowedNotifications;
            allowedNotifications &= ~this.DeniedNotifications;

            NotificationTypes deniedNotifications = parentNotificationEntry.DeniedNotifications;
            deniedNotifications |= this.DeniedNotifications;
            deniedNotifications &= ~this.AllowedNotifications;

            this.AllowedNotifications = allowedNotifications;
            this.DeniedNotifications = deniedNotifications;
        }

        /// <summary>
        /// With combined flags every requested bit must be allowed and not denied, so one denied
        /// bit makes the whole check false.
        /// </summary>
        public bool CheckNotification(NotificationTypes notificationType)
        {
            NotificationTypes result = AllowedNotifications & ~DeniedNotifications;

            return (result & notificationType) == notificationType;
        }

        #endregion
    }
}
