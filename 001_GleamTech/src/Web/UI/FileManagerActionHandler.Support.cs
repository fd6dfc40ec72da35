using System;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// The request item under which UploadHandler_Initializing keeps the state of an upload.
        /// </summary>
        internal const string ItemKey = "FileManagerActionContext";

        /// <summary>
        /// The upload response starts with one of these: the saved size follows the first, a JSON
        /// string with the reason the second.
        /// </summary>
        internal const string UploadSavedResponsePrefix = "UploadSaved:";
        internal const string UploadFailedResponsePrefix = "UploadFailed:";

        /// <summary>
        /// An item to delete must be named by a single plain name of the folder.
        /// </summary>
        private static bool CheckItemToDelete(string itemName)
        {
            return IsPlainItemName(itemName) && !HasParentSegment(itemName);
        }

        /// <summary>
        /// A zip entry is extracted only when its path stays inside the target folder.
        /// </summary>
        private static bool CheckExtractedItem(string entryName)
        {
            return !HasParentSegment(entryName) && entryName.IndexOf(':') < 0;
        }

        /// <summary>
        /// A folder cannot be copied to itself or into one of its own subfolders.
        /// </summary>
        private static bool CheckTargetItem(string sourcePath, string targetPath)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return !Directory.Exists(sourcePath)
                || !(Path.GetFullPath(targetPath).TrimEnd(separators) + Path.DirectorySeparatorChar)
                    .StartsWith(Path.GetFullPath(sourcePath).TrimEnd(separators) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Answers a download whose file manager state is gone (the session expired) with 403 and the
        /// JSON string of the reason, framed as WriteFramedJson does.
        /// </summary>
        private void TransmitInvalidSecurityTokenResponse()
        {
            Response.StatusCode = 403;
            WriteFramedJson(Context, HttpUtility.JavaScriptStringEncode(FileManager.SessionExpiredOrInstanceNotFound, true), false);
        }

        /// <summary>
        /// Answers a failed download with 500 and the JSON string of the message.
        /// </summary>
        private void TransmitExceptionResponse(Exception exception)
        {
            WriteFramedJson(Context, HttpUtility.JavaScriptStringEncode(exception.Message, true));
        }
    }
}
