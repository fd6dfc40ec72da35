namespace GleamTech.IO
{
    /// <summary>
    /// What FileOperation.ExtractZip hands to its callback for each item it has put directly into the
    /// folder: Item1 is the item (a FileInformation or a FolderInformation); the callback sets Item2 to
    /// false to have the item taken out again.
    /// </summary>
    public sealed class ExtractedZipItem
    {
        public dynamic Item1;
        public bool Item2;
    }
}
