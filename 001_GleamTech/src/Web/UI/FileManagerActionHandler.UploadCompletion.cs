/*
 * Handles the end of a file upload for the file manager. On success it writes a size reply and
 * raises the Uploaded event. On failure it writes a JSON-encoded error reply, closes and deletes
 * any partly written file inside the target folder, and raises the Failed event. Both handlers
 * read upload state stored earlier under ItemKey in the request's Context.Items.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using GleamTech.Util;
using GleamTech.Web;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        internal static void OnUploadSaved(object sender, UploadSavedEventArgs e)
        {
            // The reply is the prefix followed directly by the byte size, for example the prefix
            // then 2048.
            e.Context.Response.Write(UploadSavedResponsePrefix + e.UploadInfo.FileSize);

            // InstanceID, RootFolder and Path are read through dynamic, so a missing member fails
            // only at runtime.
            dynamic uploadState = e.Context.Items[ItemKey];

            FileManager.RaiseEvent(uploadState.InstanceID, FileManagerEvent.Uploaded,
                new FileManagerUploadedEventArgs(uploadState.RootFolder, uploadState.Path, e.UploadInfo, e.UploadQueue));
        }

        internal static void OnUploadFailed(object sender, UploadFailedEventArgs e)
        {
            var errorText = e.Exception.Message;

            // Serializing a string gives a quoted JSON literal, so quotes or newlines in the
            // message are escaped.
            var serializer = new DataContractJsonSerializer(errorText.GetType());
            var streamOut = new MemoryStream();

            serializer.WriteObject(streamOut, errorText);

            var jsonErrorText = Encoding.UTF8.GetString(streamOut.ToArray());

            WriteFramedJson(e.Context, UploadFailedResponsePrefix + jsonErrorText, false);

            dynamic uploadState = e.Context.Items[ItemKey];

            if (e.UploadInfo != null && e.UploadInfo.FileStream != null)
            {
                // The stream is closed before the delete, since deleting a file with an open
                // handle can fail.
                e.UploadInfo.FileStream.Dispose();

                FileManagerRootFolder rootFolder = uploadState.RootFolder;
                string path = uploadState.Path;

                var folderPath = rootFolder.MapPath(path);
                var filePath = Path.Combine(folderPath, e.UploadInfo.FileName);
                if (IsUploadPathInsideFolder(folderPath, filePath) && File.Exists(filePath))
                    File.Delete(filePath);
            }

            FileManager.RaiseEvent(uploadState.InstanceID, FileManagerEvent.Failed,
                new FileManagerFailedEventArgs(e.Exception, FileManagerFailedAction.Upload, uploadState));
        }

        private static bool IsUploadPathInsideFolder(string folderPath, string filePath)
        {
            var fullFolderPath = Path.GetFullPath(folderPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
