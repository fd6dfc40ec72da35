/*
 * Deletes named items from a folder in the file manager for one instance. It resolves the session
 * state and root folder, then checks the delete permission on the target folder. It raises a
 * Deleting event, deletes each item through a FileOperation on the mapped physical path, and
 * raises a Deleted event. Any exception raises a Failed event with the request parameters and is
 * then rethrown.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        #region Delete

        public string[] Delete(string instanceID, int rootFolderIndex, string path, string[] itemNames)
        {
            FileManagerState state = FileManager.GetState(instanceID);

            // These parameters are collected before the try block so that the Failed event can
            // report them even when the root folder lookup throws.
            dynamic failedActionParameters = new ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.ItemNames = itemNames;

            try
            {
                FileManagerRootFolder rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;
                // If no subfolder matches the path, the root folder is used, so the permission and
                // item checks then apply to the root.
                var folder = rootFolder.FindSubfolder(path) ?? rootFolder;

                Language language = FileManager.LanguageManager.GetLanguage(state.LanguageName);
                if (!folder.CheckPermissions(FileManagerPermissions.Delete))
                    throw new ApplicationException(language.GetString("FileManager.Action.Delete.PermissionDenied"));

                FileManager.RaiseEvent<FileManagerDeletingEventArgs>(instanceID, FileManagerEvent.Deleting, new FileManagerDeletingEventArgs(rootFolder, path, itemNames));

                var folderOperation = new FileOperation(rootFolder.MapPath(path));
                foreach (string itemName in itemNames)
                    folderOperation.Delete(itemName, folder.CheckItem, CheckItemToDelete);

                FileManager.RaiseEvent<FileManagerDeletedEventArgs>(instanceID, FileManagerEvent.Deleted, new FileManagerDeletedEventArgs(rootFolder, path, itemNames));

                // The names are returned as given, without filtering.
                return itemNames;
            }
            catch (Exception ex)
            {
                FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID, FileManagerEvent.Failed, new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Delete, failedActionParameters));
                // A bare throw keeps the original stack trace after the Failed event is raised.
                throw;
            }
        }

        #endregion
    }
}
