/*
 * Moves named items from one folder of a file manager instance to another after permission, name
 * and quota checks. Move resolves source and target folders from root folder indexes and relative
 * paths, raises Moving before the per-item moves and Moved after them. On any exception it raises
 * Failed with the collected parameters and rethrows. IsPlainItemName screens each requested name
 * before anything is touched.
 */
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CA1707 // Do not use underscore in ID
using System;
using System.Linq;
using System.Web.SessionState;
using System.Dynamic;
using GleamTech.Util;
using GleamTech.IO;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState
    {
        public string[] Move(string instanceID, int rootFolderIndex, string path, int targetRootFolderIndex, string targetPath, string[] itemNames)
        {
            var state = FileManager.GetState(instanceID);
            // Filled before the try so Failed handlers receive every input, plus RootFolder and
            // TargetRootFolder once each has been resolved.
            dynamic failedActionParameters = new ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.TargetRootFolderIndex = targetRootFolderIndex;
            failedActionParameters.TargetPath = targetPath;
            failedActionParameters.ItemNames = itemNames;

            try
            {
                var rootFolder = state.RootFolders[rootFolderIndex];
                failedActionParameters.RootFolder = rootFolder;
                // A null FindSubfolder result falls back to the root folder itself.
                var sourceFolder = rootFolder.FindSubfolder(path) ?? (FileManagerFolder)rootFolder;
                var targetRootFolder = state.RootFolders[targetRootFolderIndex];
                failedActionParameters.TargetRootFolder = targetRootFolder;
                var targetFolder = targetRootFolder.FindSubfolder(targetPath) ?? (FileManagerFolder)targetRootFolder;
                var lang = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                // All three rejections use the same AccessDenied message, so the caller cannot
                // tell which check failed.
                if (!sourceFolder.CheckPermissions(FileManagerPermissions.Cut))
                    throw new ApplicationException(lang.GetString("AccessDenied"));
                if (!targetFolder.CheckPermissions(FileManagerPermissions.Paste))
                    throw new ApplicationException(lang.GetString("AccessDenied"));
                if (itemNames.Any(x => !IsPlainItemName(x)))
                    throw new ApplicationException(lang.GetString("AccessDenied"));

                //Check against infinite loop
                bool checkRecursiveMove = targetFolder == sourceFolder ||
                    (rootFolderIndex == targetRootFolderIndex
                    && FolderInformation.CombinePath("\\" + path, "\\").StartsWith(FolderInformation.CombinePath(targetFolder.Path, "\\"), StringComparison.OrdinalIgnoreCase));

                // checkRecursiveMove is true for the same folder, or, within one root, when the
                // source path lies under the target. For example, source "a\b" and target "\a"
                // give "\a\b\" starting with "\a\". It skips the quota check and is what the first
                // callback returns for every item.
                var fileOperation = new FileOperation(rootFolder.MapPath(path));

                //Quota check
                if (!targetFolder.QuotaUnlimited && !checkRecursiveMove)
                {
                    // The sizes of the items (files, or folders with all their content) are summed.
                    long totalSize = itemNames.Sum(x => fileOperation.GetSize(x));

                    // Example: quota 100, used 80, items 30 gives 110 > 100, so it throws and
                    // reports 30 requested, 20 free and a limit of 100.
                    long usedSize = new FolderInformation(targetFolder.PhysicalPath).TotalSize;

                    if ((usedSize + totalSize) > targetFolder.QuotaSizeInBytes)
                        throw new ApplicationException(lang.GetString("QuotaLimitExceeded", FileInformation.FormatSize(totalSize),
                            FileInformation.FormatSize(targetFolder.QuotaSizeInBytes - usedSize), FileInformation.FormatSize(targetFolder.QuotaSizeInBytes)));
                }

                // Raised only after every check passes, and an exception from a handler is caught
                // below and reported as Failed.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Moving,
                    new FileManagerMovingEventArgs(rootFolder, path, targetRootFolder, targetPath, itemNames));

                // Existing items at the target are overwritten only when the target folder grants
                // Edit.
                bool overwrite = targetFolder.CheckPermissions(FileManagerPermissions.Edit);
                String targetFullPath = targetRootFolder.MapPath(targetPath);
                foreach (string itemName in itemNames)
                    fileOperation.Move(itemName, targetFullPath, overwrite,
                        delegate (string source, string destination) { return checkRecursiveMove; },
                        delegate (string source, string destination) { return false; });

                FileManager.RaiseEvent(instanceID, FileManagerEvent.Moved,
                    new FileManagerMovedEventArgs(rootFolder, path, targetRootFolder, targetPath, itemNames));
            }
            catch (Exception ex)
            {
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed,
                    new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Move, failedActionParameters));
                // A bare throw keeps the original stack trace after Failed handlers have run.
                throw;
            }

            // The input names are returned unchanged as the list of moved items.
            return itemNames;
        }

        private static bool IsPlainItemName(string itemName)
        {
            // Rejects null, empty, "." and "..", and any name containing a character from
            // Path.GetInvalidFileNameChars.
            return !string.IsNullOrEmpty(itemName)
                && itemName != "."
                && itemName != ".."
                && itemName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
#pragma warning restore CA1707 // Do not use underscore in ID
