/*
 * Creates a folder for a file manager instance and reports each outcome through events. The
 * instance state gives the root folder by index. The code checks the create permission, the folder
 * name and the path, then raises a Creating event, creates the folder and raises a Created event,
 * in that order. If any of this throws, a Failed event gets the collected request values and the
 * exception is rethrown.
 */
namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        public string CreateFolder(string instanceID, int rootFolderIndex, string path, string folderName)
        {
            var state = FileManager.GetState(instanceID);
            // These values are filled before the try so a Failed event still carries them.
            // RootFolder is added only after the index lookup succeeds, so an out-of-range index
            // is reported without it.
            dynamic failedActionParameters = new System.Dynamic.ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.NewName = folderName;

            try
            {
                var rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;

                // When the path matches no subfolder, the permission check uses the root folder
                // itself.
                var targetFolder = rootFolder.FindSubfolder(path) ?? rootFolder;
                var resx = FileManager.LanguageManager.GetLanguage(state.LanguageName);
                if (!targetFolder.CheckPermissions(FileManagerPermissions.Create))
                    throw new System.ApplicationException(resx.GetString("PermissionNotGrantedForOperation"));

                if (!IsPlainFolderName(folderName))
                    throw new System.ArgumentException("Invalid folder name.", "folderName");
                if (HasParentSegment(path))
                    throw new System.ArgumentException("Invalid path.", "path");

                FileManager.RaiseEvent(instanceID, FileManagerEvent.Creating,
                    new FileManagerCreatingEventArgs(rootFolder, path, folderName));

                var fileOperation = new GleamTech.IO.FileOperation(rootFolder.MapPath(path));
                fileOperation.CreateFolder(folderName);

                FileManager.RaiseEvent(instanceID, FileManagerEvent.Created,
                    new FileManagerCreatedEventArgs(rootFolder, path, folderName));

                return folderName;
            }
            catch (System.Exception ex)
            {
                FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID, FileManagerEvent.Failed,
                    new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Create, failedActionParameters));
                // A bare throw passes the original exception and its stack trace on to the caller
                // once the Failed event has run.
                throw;
            }
        }

        /// <summary>
        /// Rejects null or empty names, "." or ".." even with spaces around them (" .. " fails),
        /// and names that hold invalid file name characters, a slash, a backslash or a colon.
        /// </summary>
        private static bool IsPlainFolderName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Trim() == "." || name.Trim() == "..")
                return false;
            return name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(':') < 0;
        }
    }
}
