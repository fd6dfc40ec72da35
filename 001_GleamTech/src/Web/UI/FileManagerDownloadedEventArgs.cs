/*
 * The constructor fixes the root folder, path, item names, download file name and open-in-browser
 * flag. The transfer's size, time and rate strings are filled in afterwards by code in the same
 * assembly, since their setters are internal.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerDownloadedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerDownloadedEventArgs(FileManagerRootFolder rootFolder, string path, string[] itemNames, string downloadFileName, bool openInBrowser)
            : base(rootFolder, path)
        {
            ItemNames = itemNames;
            DownloadFileName = downloadFileName;
            OpenInBrowser = openInBrowser;
        }

        /// <summary>
        /// The caller's array is stored as given, so later changes to it show through this
        /// property.
        /// </summary>
        public string[] ItemNames { get; private set; }

        public string DownloadFileName { get; private set; }

        public bool OpenInBrowser { get; private set; }

        /// <summary>
        /// The transfer's figures, set by the action that sent the download (null until it does).
        /// </summary>
        public string TotalDownloadedSizeAsString { get; internal set; }

        public string ElapsedTimeAsString { get; internal set; }

        public string TransferRateAsString { get; internal set; }
    }
}
