using System;

namespace GleamTech.FileVista
{
    /// <summary>
    /// The events a user can be mailed about, as held in AccessControlEntry.Allowed/DeniedNotifications:
    /// the 5.0 bits (Update5_0's Notifications) and Preview, given by Update6_6 to every entry with Download.
    /// </summary>
    [Flags]
    public enum NotificationTypes
    {
        OnFailure = 1,
        OnBrowse = 2,
        OnCreate = 4,
        OnDelete = 8,
        OnRename = 16,
        OnCopy = 32,
        OnMove = 64,
        OnCompress = 128,
        OnExtract = 256,
        OnUpload = 512,
        OnDownload = 1024,
        OnPreview = 2048
    }
}
