/*
 * Extracts a zip archive inside a file manager root folder after checking the caller's
 * permissions, the names given and the folder's size quota. It raises an Extracting event before
 * the work and an Extracted event after it. Per-item filtering rules are applied through a
 * callback that the extraction code invokes. Any exception raises a Failed event carrying the
 * request inputs, and is then rethrown to the caller.
 */
using System;
using System.Dynamic;
using System.Web.SessionState;
using GleamTech.IO;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState
    {
        public string[] ExtractZip(string instanceID, int rootFolderIndex, string path, string zipFileName, string folderName)
        {
            var state = FileManager.GetState(instanceID);

            // These parameters are filled before the try block, so the Failed event still receives
            // the caller's inputs even if looking up the root folder throws.
            dynamic failedActionParameters = new ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.ZipFileName = zipFileName;
            failedActionParameters.FolderName = folderName;

            try
            {
                var rootFolder = state.RootFolders[rootFolderIndex];
                // RootFolder is added only after the index lookup succeeds, so for an out-of-range
                // index the failed-event payload has no RootFolder.
                failedActionParameters.RootFolder = rootFolder;
                // A path with no matching subfolder falls back to the root folder itself for
                // permission and quota checks.
                var folder = rootFolder.FindSubfolder(path) ?? rootFolder;
                var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                if (!folder.CheckPermissions(FileManagerPermissions.Extract))
                    throw new ApplicationException(language.GetString("UnauthorizedAction"));

                // Both the archive name and the target folder name are checked, and either one
                // failing aborts the request before any disk work.
                if (HasParentSegment(zipFileName) || HasParentSegment(folderName))
                    throw new ApplicationException(language.GetString("UnauthorizedAction"));

                var fileOperation = new FileOperation(rootFolder.MapPath(path));

                if (!folder.QuotaUnlimited)
                {
                    var zipSize = fileOperation.GetExtractedZipSize(zipFileName);
                    var folderInformation = new FolderInformation(folder.PhysicalPath);
                    var folderSize = folderInformation.TotalSize;
                    // With a 100 MB quota, 80 MB already used and an archive that expands to 30
                    // MB, the total is 110 MB, so the request fails and the message reports 30 MB
                    // needed, 20 MB free and 100 MB total.
                    if (folderSize + zipSize > folder.QuotaSizeInBytes)
                    {
                        var message = language.GetString("ExceededFolderSpace", FileInformation.FormatSize(zipSize), FileInformation.FormatSize(folder.QuotaSizeInBytes - folderSize), FileInformation.FormatSize(folder.QuotaSizeInBytes));
                        throw new ApplicationException(message);
                    }
                }

                FileManager.RaiseEvent(instanceID, FileManagerEvent.Extracting, new FileManagerExtractingEventArgs(rootFolder, path, zipFileName, folderName));

                var hasEditPermission = folder.CheckPermissions(FileManagerPermissions.Edit);

                fileOperation.ExtractZip(zipFileName, folderName, hasEditPermission, (item, move) =>
                {
                    // For quota-limited folders, each item the extraction reports is checked
                    // against the folder's filtering rules, and a non-empty validation message
                    // sets move.Item2 to false.
                    if (!folder.QuotaUnlimited)
                    {
                        string itemPath = FolderInformation.CombinePath(fileOperation.BasePath, move.Item1.Name);

                        // A file's size is read directly, while a folder's size is the total of
                        // its contents at itemPath.
                        long size = item as FileInformation != null ? ((FileInformation)item).Size : new FolderInformation(itemPath).TotalSize;
                        string newFolderPath = FolderInformation.CombinePath(folder.PhysicalPath, move.Item1.Name);

                        string validateResult = folder.ValidateFilteringRules(itemPath, newFolderPath, item as FolderInformation != null, size);

                        if (!string.IsNullOrEmpty(validateResult))
                        {
                            move.Item2 = false;
                        }
                    }
                }, CheckExtractedItem);

                // This event is raised only when extraction finished without an exception.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Extracted, new FileManagerExtractedEventArgs(rootFolder, path, zipFileName, folderName));
            }
            catch (Exception ex)
            {
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed, new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Extract, failedActionParameters));
                // A bare throw rethrows the original exception with its stack trace after the
                // Failed event.
                throw;
            }

            return null;
        }
    }
}
