namespace GleamTech.Web.AjaxUpload
{
    /// <summary>
    /// The state of one Ajax upload: Pending until its file part starts, Ready when nothing is being
    /// sent, then Uploading, and Completed or Canceled at the end.
    /// </summary>
    public enum UploadStatus
    {
        Pending,
        Ready,
        Uploading,
        Completed,
        Canceled
    }
}
