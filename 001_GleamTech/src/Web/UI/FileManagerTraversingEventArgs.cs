/*
 * Holds an IsRefresh flag beside the root folder and path given to the base class, as the listing
 * event data does.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerTraversingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerTraversingEventArgs(FileManagerRootFolder rootFolder, string path, bool isRefresh)
            : base(rootFolder, path)
        {
            IsRefresh = isRefresh;
        }

        public bool IsRefresh { get; private set; }
    }
}
