namespace GleamTech.Web.UI
{
    /// <summary>
    /// Raised after a folder of the tree is expanded.
    /// </summary>
    public class FileManagerExpandedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerExpandedEventArgs(FileManagerRootFolder rootFolder, string path)
            : base(rootFolder, path)
        {
        }
    }
}
