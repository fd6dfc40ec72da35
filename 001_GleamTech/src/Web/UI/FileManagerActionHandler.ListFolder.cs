/*
 * Lists one folder of a file manager instance as rows of strings for the client. ListFolder finds
 * the instance state and the root folder by index and checks Traverse and List permissions. It
 * then raises a Listing event, reads subfolders and files on disk through a FileOperation on the
 * mapped path, and raises Listed. Subfolders are listed when either Traverse or List is granted,
 * but files only when List is granted. Any exception raises a Failed event carrying the call's
 * parameters and is then rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.SessionState;

using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public FileManagerActionResult ListFolder(string instanceID, int rootFolderIndex, string path, bool isRefresh)
        {
            var state = (FileManagerState)FileManager.GetState(instanceID);

            // Gathers the call parameters in a dynamic object so the Failed event can report them;
            // RootFolder is added only once the index lookup succeeds.
            dynamic failedActionParameters = new System.Dynamic.ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.IsRefresh = isRefresh;


            try
            {
                // An index outside the configured roots throws here and is reported through the
                // Failed handler.
                var rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;

                // A path with no configured subfolder falls back to the root folder's settings and
                // permissions.
                var folder = rootFolder.FindSubfolder(path)
                    ?? (FileManagerFolder)rootFolder;

                var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                var folderCheckPermissions = folder.CheckPermissions(FileManagerPermissions.Traverse);
                var folderListPermissions = folder.CheckPermissions(FileManagerPermissions.List);

                // The root itself (empty path) skips the parent check; otherwise the listing is
                // refused only when neither the parent nor the folder grants Traverse.
                if (path != "")
                {
                    var parentFolder = rootFolder.FindSubfolder(Path.GetDirectoryName(path))
                        ?? (FileManagerFolder)rootFolder;

                    if (!(parentFolder.CheckPermissions(FileManagerPermissions.Traverse)) && !(folder.CheckPermissions(FileManagerPermissions.Traverse)))
                        throw new ApplicationException(language.GetString("NoFolderTraversePermissions"));
                }

                // Listing is raised before any disk access, while Listed is raised only after both
                // enumerations complete without error.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Listing,
                    new FileManagerListingEventArgs(rootFolder, path, isRefresh));

                var fileOperation = new FileOperation(rootFolder.MapPath(path));

                var result = new FileManagerActionResult();

                result.Folders = new List<List<string>>();
                result.Files = new List<List<string>>();

                if (folderListPermissions ||
                    folderCheckPermissions)
                {
                    foreach (var folderInfo in fileOperation.EnumerateFolders("*", SearchOption.TopDirectoryOnly, state.ShowHiddenFilesAndFolders, state.ShowSystemFilesAndFolders))
                    {
                        var hasSubfolders = folderInfo.HasSubfolders;

                        string permissions = null, allowedFileTypes = null;
                        // Builds the path the subfolder is configured under, e.g. path "a" and
                        // name "b" give "a/b".
                        var relativeFolderPath = path == string.Empty ? folderInfo.Name : path + "/" + folderInfo.Name;
                        
                        // A configured subfolder sends its own permissions and allowed file types
                        // to the client; any other subfolder sends null for both.
                        if (rootFolder.ContainsSubfolder(relativeFolderPath))
                        {
                            var subfolder = rootFolder.GetSubfolder(relativeFolderPath);

                            permissions = subfolder.Permissions.ToString();
                            allowedFileTypes = subfolder.AllowedFileTypes;

                            // A configured subfolder is shown as expandable only if it grants
                            // Traverse and also has subfolders on disk.
                            hasSubfolders = subfolder.CheckPermissions(FileManagerPermissions.Traverse) && hasSubfolders;
                        }
                        else
                        {
                            // A subfolder with no configuration of its own can only be shown as
                            // expandable when the current folder grants Traverse.
                            if (!folderCheckPermissions)
                                hasSubfolders = false;
                        }

                        // Each row holds the name, permissions, allowed types, "1" or "0" for
                        // subfolders, the type text, and the date as UTC round-trip text and local
                        // general text joined by "|".
                        result.Folders.Add(new List<string>
                        {
                            folderInfo.Name,
                            permissions,
                            allowedFileTypes,
                            hasSubfolders ? "1" : "0",
                            folderInfo.FormatType(language.GetString("Folder"), state.ShowSystemTypeDescriptions),
                            folderInfo.LastWriteTimeUtc.ToString("O") + "|" + folderInfo.LastWriteTime.ToString("G")
                        });
                    }
                }

                if (folderListPermissions)
                {
                    foreach (var fileInfo in fileOperation.EnumerateFiles("*", SearchOption.TopDirectoryOnly, state.ShowHiddenFilesAndFolders, state.ShowSystemFilesAndFolders))
                    {
                        // Files that the folder's rules don't allow are left out of the list.
                        if (!folder.IsFileAllowed(fileInfo.Name)) continue;

                        result.Files.Add(new List<string>
                        {
                            FileManager.GetFileExtensionIcon(fileInfo.Extension),
                            fileInfo.Name,
                            fileInfo.Size.ToString(),
                            fileInfo.FormatType(language.GetString("File"), language.GetString("Files"), state.ShowSystemTypeDescriptions),
                            fileInfo.LastWriteTimeUtc.ToString("O") + "|" + fileInfo.LastWriteTime.ToString("G")
                        });
                    }
                }

                FileManager.RaiseEvent(instanceID, FileManagerEvent.Listed,
                    new FileManagerListedEventArgs(rootFolder, path, isRefresh));

                return result;
            }
            catch (Exception exception)
            {
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed,
                    new FileManagerFailedEventArgs(exception, FileManagerFailedAction.List, failedActionParameters));

                // A bare throw keeps the original stack trace after the Failed event has been
                // raised.
                throw;
            }
        }
    }
}
