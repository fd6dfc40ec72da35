/*
 * Carries a file name and an optional size beside the root folder and path kept by the base class.
 */
namespace GleamTech.Web.UI
{
    public class FileManagerUploadingEventArgs : FileManagerBeforeEventArgs
    {
        public FileManagerUploadingEventArgs(FileManagerRootFolder rootFolder, string path, string fileName, long? fileSize)
            : base(rootFolder, path)
        {
            FileName = fileName;
            FileSize = fileSize;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// Nullable, so a caller may pass no size.
        /// </summary>
        public long? FileSize { get; private set; }
    }
}
