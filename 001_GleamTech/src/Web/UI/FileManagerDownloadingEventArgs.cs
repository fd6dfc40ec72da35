/*
 * Holds the same constructor-set values as the downloaded event data (root folder, path, item
 * names, file name and open-in-browser flag) but has no transfer figures.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerDownloadingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerDownloadingEventArgs(FileManagerRootFolder rootFolder, string path, string[] itemNames, string downloadFileName, bool openInBrowser)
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
