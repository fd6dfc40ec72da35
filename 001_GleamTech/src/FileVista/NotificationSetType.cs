namespace GleamTech.FileVista
{
    /// <summary>
    /// Named sets of <see cref="NotificationTypes"/> that the root folder dialog offers.
    /// </summary>
    public enum NotificationSetType
    {
        None = 0,
        All = 4095
    }
}
