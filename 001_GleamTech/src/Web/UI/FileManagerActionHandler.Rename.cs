/*
 * Renames one file or folder for a file manager instance. The method resolves the instance state,
 * root folder and target folder, then checks the rename permission and that both names are single
 * entries. For files it also checks that both names have an allowed extension. It raises Renaming,
 * renames on disk, raises Renamed and returns the new name. Any exception raises Failed with the
 * collected inputs and is then rethrown.
 */
using System;
using System.Dynamic;
using System.Web.SessionState;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
	public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
	{
        public string Rename(string instanceID, int rootFolderIndex, string path, string itemName, string itemNewName)
        {
            var state = FileManager.GetState(instanceID);
            // Filled before the try block, so the Failed event still receives the inputs if the
            // state or root folder lookup throws; RootFolder is added only once it resolves.
            dynamic failedActionParameters = new ExpandoObject();

            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.ItemName = itemName;
            failedActionParameters.ItemNewName = itemNewName;

            try
            {
                var rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;
                // An unresolved path falls back to the root folder for the permission and
                // extension checks.
                var pathFolder = (rootFolder.FindSubfolder(path) ?? rootFolder);
                var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                if (!pathFolder.CheckPermissions(FileManagerPermissions.Rename))
                    throw new ApplicationException(language.GetString("AccessIsNotAllowed"));

                // Rejects null, empty, "." and "..", and names containing invalid file name
                // characters such as "a/b".
                if (!IsSingleItemName(itemName) || !IsSingleItemName(itemNewName))
                    throw new ApplicationException(language.GetString("AccessIsNotAllowed"));

                var fileOperation = new FileOperation(rootFolder.MapPath(path));

                // Extension rules apply only to files; folders skip them.
                if (fileOperation.IsFile(itemName))
                {
                    if (!pathFolder.IsFileAllowed(itemName))
                    {
                        string message = language.GetString("TheFileDoesNotHaveAnAllowedExtension", itemName, pathFolder.AllowedFileTypes);
                        throw new ApplicationException(message);
                    }

                    // Checking both names blocks renaming a file into, or out of, a disallowed
                    // type.
                    if (!pathFolder.IsFileAllowed(itemNewName))
                    {
                        string message = language.GetString("TheFileDoesNotHaveAnAllowedExtension", itemNewName, pathFolder.AllowedFileTypes);
                        throw new ApplicationException(message);
                    }
                }

                // If a Renaming handler throws, the rename never happens and the catch raises
                // Failed.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Renaming, new FileManagerRenamingEventArgs(rootFolder, path, itemName, itemNewName));
                fileOperation.Rename(itemName, itemNewName);
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Renamed, new FileManagerRenamedEventArgs(rootFolder, path, itemName, itemNewName));

                return itemNewName;
            }
            catch (Exception ex)
            {
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed, new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Rename, failedActionParameters));
                // A bare rethrow keeps the original stack trace.
                throw;
            }
        }

        private static bool IsSingleItemName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }
	}
}
