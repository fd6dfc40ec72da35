/*
 * Takes a snapshot of one queued file from its UploadInfo, with the sizes already formatted as
 * text for display.
 */
using GleamTech.IO;
using GleamTech.Web.AjaxUpload;

namespace GleamTech.Web
{
    /// <summary>
    /// A file of an upload queue as the upload events report it.
    /// </summary>
    public class UploadItem
    {
        public UploadItem(UploadInfo uploadInfo, UploadStatus status, string statusMessage = null)
        {
            Name = uploadInfo.FileName;
            SizeAsString = FileInformation.FormatSize(uploadInfo.FileSize);
            // Only a completed file reports its full size as uploaded. Every other status shows
            // the formatted size of zero bytes, so no partial progress is carried.
            UploadedSizeAsString = status == UploadStatus.Completed ? SizeAsString : FileInformation.FormatSize(0);
            Status = status;
            StatusMessage = statusMessage;
        }

        public string Name { get; private set; }

        public string SizeAsString { get; private set; }

        public string UploadedSizeAsString { get; private set; }

        public UploadStatus Status { get; private set; }

        public string StatusMessage { get; private set; }
    }
}
