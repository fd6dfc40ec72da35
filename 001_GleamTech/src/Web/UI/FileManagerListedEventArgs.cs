/*
 * Adds an IsRefresh flag, set only by the constructor, to the root folder and path the base class
 * keeps.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerListedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerListedEventArgs(FileManagerRootFolder rootFolder, string path, bool isRefresh)
            : base(rootFolder, path)
        {
            IsRefresh = isRefresh;
        }

        public bool IsRefresh { get; private set; }
    }
}
