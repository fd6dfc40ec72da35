namespace GleamTech.Web.UI
{
    /// <summary>
    /// The events a FileManager instance keeps handlers for, keyed by this kind.
    /// </summary>
    public enum FileManagerEvent
    {
        Failed,
        Traversing,
        Traversed,
        Listing,
        Listed,
        Creating,
        Created,
        Deleting,
        Deleted,
        Renaming,
        Renamed,
        Copying,
        Copied,
        Moving,
        Moved,
        Compressing,
        Compressed,
        Extracting,
        Extracted,
        Uploading,
        Uploaded,
        Downloading,
        Downloaded
    }
}
