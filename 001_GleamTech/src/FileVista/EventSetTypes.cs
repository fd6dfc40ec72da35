namespace GleamTech.FileVista
{
    /// <summary>
    /// Named sets of <see cref="EventTypes"/> that the settings and event filter dialogs offer.
    /// </summary>
    public enum EventSetTypes
    {
        None = EventTypes.None,
        All = 32767
    }
}
