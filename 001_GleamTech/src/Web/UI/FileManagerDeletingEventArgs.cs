/*
 * Passes the root folder and path to its base class and keeps item names that only the constructor
 * sets.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerDeletingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerDeletingEventArgs(FileManagerRootFolder rootFolder, string path, string[] itemNames)
            : base(rootFolder, path)
        {
            ItemNames = itemNames;
        }

        public string[] ItemNames { get; private set; }
    }
}
