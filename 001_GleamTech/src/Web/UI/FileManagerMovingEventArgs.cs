/*
 * Carries the same source, target and item names as the moved event data, set once by the
 * constructor, but offers no TargetFolder; a handler can call
 * TargetRootFolder.GetFolder(TargetPath) instead.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerMovingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerMovingEventArgs(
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
    }
}
