namespace GleamTech.Web.UI
{
    /// <summary>
    /// Raised after a download, with the same item names, download file name and browser flag that
    /// the downloading event carried.
    /// </summary>
    public class FileManagerDownloadedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerDownloadedEventArgs(FileManagerRootFolder rootFolder, string path, string[] itemNames, string downloadFileName, bool openInBrowser)
            : base(rootFolder, path)
        {
            ItemNames = itemNames;
            DownloadFileName = downloadFileName;
            OpenInBrowser = openInBrowser;
        }

        public string[] ItemNames { get; private set; }

        public string DownloadFileName { get; private set; }

        public bool OpenInBrowser { get; private set; }
    }
}
