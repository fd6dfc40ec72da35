/*
 * Lists the immediate subfolders of a path under one of a file manager instance's root folders,
 * for a client folder tree. It loads the instance state and checks traverse permission. It raises
 * Traversing before enumeration and Traversed after it, then returns one string row per child
 * folder. Any exception raises a Failed event carrying the request parameters and is then
 * rethrown.
 */
namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        public FileManagerActionResult TraverseFolder(string instanceID, int rootFolderIndex, string path, bool isRefresh)
        {
            FileManagerState state = FileManager.GetState(instanceID);

            // Parameters are gathered before the try block so the Failed event receives them even
            // when the root folder lookup throws; RootFolder is added only once that lookup
            // succeeds.
            dynamic failedActionParameters = new System.Dynamic.ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.IsRefresh = isRefresh;

            try
            {
                var rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;

                // When FindSubfolder returns null, the root folder itself is used, so the traverse
                // check below falls back to the root's permissions.
                var currentFolder = rootFolder.FindSubfolder(path) ?? rootFolder;

                var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                if (!currentFolder.CheckPermissions(FileManagerPermissions.Traverse))
                    throw new System.ApplicationException(language.GetString("Folder_Traverse_FAILED"));

                FileManager.RaiseEvent<FileManagerTraversingEventArgs>(instanceID, FileManagerEvent.Traversing, new FileManagerTraversingEventArgs(rootFolder, path, isRefresh));

                var fileOperation = new GleamTech.IO.FileOperation(rootFolder.MapPath(path));
                var result = new FileManagerActionResult()
                {
                    Folders = new System.Collections.Generic.List<System.Collections.Generic.List<string>>()
                };

                foreach (var folderInfo in fileOperation.EnumerateFolders("*", System.IO.SearchOption.TopDirectoryOnly, state.ShowHiddenFilesAndFolders, state.ShowSystemFilesAndFolders))
                {
                    var expandable = true;
                    string permissions = null;
                    string allowedFileTypes = null;

                    // Builds the child's path relative to the root: path "docs" with child "a"
                    // gives "docs/a", while an empty path gives just "a".
                    string folderPath = path != string.Empty ? path + "/" + folderInfo.Name : folderInfo.Name;

                    // Only children that have their own subfolder entry send permissions and
                    // allowed file types; all other children send null for both.
                    if (rootFolder.ContainsSubfolder(folderPath))
                    {
                        var subfolder = rootFolder.GetSubfolder(folderPath);
                        permissions = subfolder.Permissions.ToString("D");
                        allowedFileTypes = subfolder.AllowedFileTypes;
                        expandable = subfolder.CheckPermissions(FileManagerPermissions.Traverse);
                    }

                    // The row is positional: name, permissions, allowed types, then "true" only
                    // when the child may be traversed and has subfolders.
                    result.Folders.Add(new System.Collections.Generic.List<string>(){
                        folderInfo.Name,
                        permissions,
                        allowedFileTypes,
                        expandable && folderInfo.HasSubfolders ? "true" : "false"});
                }

                FileManager.RaiseEvent<FileManagerTraversedEventArgs>(instanceID, FileManagerEvent.Traversed, new FileManagerTraversedEventArgs(rootFolder, path, isRefresh));

                return result;
            }
            catch (System.Exception ex)
            {
                FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID, FileManagerEvent.Failed, new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Traverse, failedActionParameters));
                // A bare throw keeps the original stack trace after the Failed handlers run.
                throw;
            }
        }
    }
}
