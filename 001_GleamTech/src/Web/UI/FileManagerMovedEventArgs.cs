/*
 * Names a source root folder and path, a target root folder and path, and the items involved.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerMovedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerMovedEventArgs(
                FileManagerRootFolder rootFolder, string path,
                FileManagerRootFolder targetRootFolder, string targetPath,
                string[] itemNames)
            : base(rootFolder, path)
        {
            TargetRootFolder = targetRootFolder;
            TargetPath = targetPath;
            ItemNames = itemNames;
        }

        public FileManagerRootFolder TargetRootFolder { get; private set; }

        public string TargetPath { get; private set; }

        public string[] ItemNames { get; private set; }

        public FileManagerFolder TargetFolder
        {
            // Builds a new folder on every read through GetFolder, so its permissions and file
            // types follow the subfolder setup at that moment; it throws if TargetRootFolder is
            // null.
            get { return TargetRootFolder.GetFolder(TargetPath); }
        }
    }
}
