/*
 * Keeps the root folder and path through its base class, along with an IsRefresh flag that cannot
 * change after construction.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerListingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerListingEventArgs(FileManagerRootFolder rootFolder, string path, bool isRefresh)
            : base(rootFolder, path)
        {
            IsRefresh = isRefresh;
        }

        public bool IsRefresh { get; private set; }
    }
}
