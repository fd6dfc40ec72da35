/*
 * Holds the root folder and path from its base class, plus an item's current name and its new
 * name, both fixed at construction.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerRenamedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerRenamedEventArgs(FileManagerRootFolder rootFolder, string path, string itemName, string itemNewName)
            : base(rootFolder, path)
        {
            ItemName = itemName;
            ItemNewName = itemNewName;
        }

        public string ItemName { get; private set; }

        public string ItemNewName { get; private set; }
    }
}
