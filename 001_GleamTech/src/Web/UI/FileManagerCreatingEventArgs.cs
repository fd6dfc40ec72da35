/*
 * Holds the root folder and path given to its base class, plus an item name that only the
 * constructor can set.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerCreatingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerCreatingEventArgs(FileManagerRootFolder rootFolder, string path, string itemName)
            : base(rootFolder, path)
        {
            ItemName = itemName;
        }

        public string ItemName { get; private set; }
    }
}
