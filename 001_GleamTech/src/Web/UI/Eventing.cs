/*
 * Argument types for file manager events. "After" arguments carry the root folder and path of a
 * finished action, and Traversed adds whether it was a refresh. "Before" arguments derive from
 * CancelEventArgs, so a handler can call Cancel with a message that the raising code reads back
 * through IsCanceled and Message. The Copying and Compressing arguments add the target location or
 * zip name and the affected item names.
 */
using System;

namespace GleamTech.Web.UI
{
    #region EventArgs

    public class FileManagerAfterEventArgs : EventArgs
    {
        public FileManagerAfterEventArgs(FileManagerRootFolder rootFolder, string path)
        {
            RootFolder = rootFolder;
            Path = path;
        }

        public FileManagerRootFolder RootFolder { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// The folder the action was in, within its root folder.
        /// </summary>
        public FileManagerFolder Folder
        {
            // Looks up the folder again on each access instead of storing it.
            get { return RootFolder.GetFolder(Path); }
        }
    }

    public class FileManagerTraversedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerTraversedEventArgs(FileManagerRootFolder rootFolder, string path, bool isRefresh)
            : base(rootFolder, path)
        {
            IsRefresh = isRefresh;
        }

        public bool IsRefresh { get; private set; }
    }

    public class CancelEventArgs : EventArgs
    {
        public bool IsCanceled { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Once canceled, the arguments cannot be un-canceled. Calling Cancel again only replaces
        /// the message.
        /// </summary>
        public void Cancel(string message)
        {
            IsCanceled = true;
            Message = message;
        }
    }

    /// <summary>
    /// Derives from CancelEventArgs rather than the after arguments, so RootFolder and Path are
    /// declared again here.
    /// </summary>
    public class FileManagerBeforeEventArgs : CancelEventArgs
    {
        public FileManagerBeforeEventArgs(FileManagerRootFolder rootFolder, string path)
        {
            RootFolder = rootFolder;
            Path = path;
        }

        public FileManagerRootFolder RootFolder { get; private set; }
        public string Path { get; private set; }
    }

    public class FileManagerCopyingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerCopyingEventArgs(
            FileManagerRootFolder rootFolder, string path, FileManagerRootFolder targetRootFolder,
            string targetPath, string[] itemNames)
            : base(rootFolder, path)
        {
            // The target location is kept separate from the source RootFolder and Path inherited
            // from the base class.
            TargetRootFolder = targetRootFolder;
            TargetPath = targetPath;
            ItemNames = itemNames;
        }

        public FileManagerRootFolder TargetRootFolder { get; private set; }
        public string TargetPath { get; private set; }
        public string[] ItemNames { get; private set; }
    }

    public class FileManagerCompressingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerCompressingEventArgs(
            FileManagerRootFolder rootFolder, string path, string[] itemNames, string zipFileName)
            : base(rootFolder, path)
        {
            // The item names array is stored as given, so changes to it made elsewhere are seen
            // here.
            ItemNames = itemNames;
            ZipFileName = zipFileName;
        }

        public string[] ItemNames { get; private set; }
        public string ZipFileName { get; private set; }
    }

    #endregion
}
