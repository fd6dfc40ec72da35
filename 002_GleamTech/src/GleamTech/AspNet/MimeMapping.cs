namespace GleamTech.AspNet
{
    /// <summary>
    /// Content types the library gives to items that have no file extension to look up.
    /// </summary>
    public static class MimeMapping
    {
        private const string FolderMimeType = "application/x-directory";

        /// <summary>
        /// The content type of the empty marker object that keeps a folder in a blob or object store.
        /// </summary>
        public static string GetFolderMimeType()
        {
            return FolderMimeType;
        }
    }
}
