namespace GleamTech.Web.UI
{
    /// <summary>
    /// The action that failed, carried by the Failed event.
    /// </summary>
    public enum FileManagerFailedAction
    {
        Traverse,
        List,
        Create,
        Delete,
        Rename,
        Copy,
        Move,
        Compress,
        Extract,
        Upload,
        Download
    }
}
