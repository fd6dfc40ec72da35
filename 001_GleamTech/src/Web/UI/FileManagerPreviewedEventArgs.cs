namespace GleamTech.Web.UI
{
    /// <summary>
    /// Raised after a file is shown in a previewer; PreviewerType names the previewer.
    /// </summary>
    public class FileManagerPreviewedEventArgs : FileManagerAfterEventArgs
    {
        public FileManagerPreviewedEventArgs(FileManagerRootFolder rootFolder, string path, string itemName, string previewerType)
            : base(rootFolder, path)
        {
            ItemName = itemName;
            PreviewerType = previewerType;
        }

        public string ItemName { get; private set; }

        public string PreviewerType { get; private set; }
    }
}
