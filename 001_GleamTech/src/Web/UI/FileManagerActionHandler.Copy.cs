/*
 * Handles a copy request from a file manager instance by resolving the source and target folders
 * from the instance's session state and checking Copy and Paste permissions, item names and the
 * target's quota. It then copies each item to the target folder, checking each file's type along
 * the way. Copying and Copied events bracket the work. Any exception inside the try block raises a
 * Failed event carrying the request details gathered so far, then propagates to the caller.
 */
using GleamTech.Util;
using GleamTech.IO;
using System;
using System.Dynamic;
using System.Linq;
using System.IO;
using System.Web.SessionState;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public string[] Copy(string instanceID, int rootFolderIndex, string path,
            int targetRootFolderIndex, string targetPath, string[] itemNames)
        {
            // State is fetched before the try block, so a failure here raises no Failed event.
            var state = FileManager.GetState(instanceID);

            // Request details passed along with a failure event
            dynamic failedActionParameters = new ExpandoObject();
            // Fields are filled as they become known, so a Failed handler sees RootFolder or
            // TargetRootFolder only if their index lookups succeeded.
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
                // When FindSubfolder returns null, the folder falls back to the root, so its
                // permissions and quota apply.
                var folder = rootFolder.FindSubfolder(path) ?? rootFolder;
                var targetRootFolder = state.RootFolders[targetRootFolderIndex];
                failedActionParameters.TargetRootFolder = targetRootFolder;
                var targetFolder = targetRootFolder.FindSubfolder(targetPath) ?? targetRootFolder;

                // Retrieve the language used for error messages
                var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                // The source must allow Copy and the target must allow Paste; either denial aborts
                // the copy before anything is touched.
                if (!folder.CheckPermissions(FileManagerPermissions.Copy))
                    throw new ApplicationException(language.GetString("Error.AccessDenied"));

                if (!targetFolder.CheckPermissions(FileManagerPermissions.Paste))
                    throw new ApplicationException(language.GetString("Error.AccessDenied"));

                // Item names must name entries directly inside the source folder
                if (itemNames == null || !itemNames.All(IsPlainCopyItemName))
                    throw new ApplicationException(language.GetString("Error.AccessDenied"));

                // Create a file operation seeded with the path of the source folder
                var fileOperation = new FileOperation(rootFolder.MapPath(path));

                // Quota check
                if (!targetFolder.QuotaUnlimited)
                {
                    // Sizes are summed over the requested items inside the source folder, which is
                    // what the quota is compared against.
                    var sizeToCopy = itemNames.Sum(itemName => fileOperation.GetSize(itemName));
                    var folderInformation = new FolderInformation(targetFolder.PhysicalPath);
                    var currentSize = folderInformation.TotalSize;

                    // Will the copied items push storage space over the quota?
                    if (currentSize + sizeToCopy > targetFolder.QuotaSizeInBytes)
                    {
                        // The message arguments are the size to copy, the space left and the
                        // quota. For example, a 100 MB quota with 90 MB used and 20 MB to copy
                        // gives 110 > 100, reporting 20 MB, 10 MB and 100 MB.
                        string errorMessage = language.GetString("Error.QuotaInsufficient",
                            FileInformation.FormatSize(sizeToCopy), FileInformation.FormatSize(targetFolder.QuotaSizeInBytes - currentSize), FileInformation.FormatSize(targetFolder.QuotaSizeInBytes));
                        throw new ApplicationException(errorMessage);

                    }
                }

                // Copying is raised only after every check passes. If a handler throws, the catch
                // block raises Failed.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Copying, new FileManagerCopyingEventArgs(
                    rootFolder, path, targetRootFolder, targetPath, itemNames));

                // Existing target items may be overwritten only when the target folder grants
                // Edit.
                bool overwrite = targetFolder.CheckPermissions(FileManagerPermissions.Edit);
                var targetPhysicalPath = targetRootFolder.MapPath(targetPath);
                // Each slot i holds the name under which itemNames[i] was copied.
                var copiedItemNames = new string[itemNames.Length];

                for (int i = 0; i < itemNames.Length; i++)
                {
                    var itemName = itemNames[i];

                    string copiedPath;
                    // The callback runs for items met during the copy. Folders pass through, but a
                    // disallowed file type throws and stops the whole loop. Items copied in
                    // earlier iterations are not undone here.
                    fileOperation.Copy(itemName, targetPhysicalPath, overwrite, (f) =>
                        {
                            // Check if the path represents a file and if the user has permissions to copy this file type
                            if (f is FileInformation && !rootFolder.IsAllowed((FileInformation)f, FileManagerPermissions.Copy))
                                throw new ApplicationException(language.GetString("Error.ItemIsRestricted", f.Name));

                            return true;
                        }, CheckTargetItem, out copiedPath);

                    // Store the name under which this item was copied
                    copiedItemNames[i] = System.IO.Path.GetFileName(copiedPath);
                }

                // Copied receives both the requested names and the resulting names.
                FileManager.RaiseEvent(instanceID, FileManagerEvent.Copied, new FileManagerCopiedEventArgs(
                    rootFolder, path, targetRootFolder, targetPath, itemNames, copiedItemNames));

                return itemNames;
            }
            catch (Exception ex)
            {
                // Notify FileManager of failure
                FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID, FileManagerEvent.Failed,
                    new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Copy, failedActionParameters));
                // A bare throw keeps the original stack trace after the Failed event is raised.
                throw;
            }
        }

        /// <summary>
        /// Rejects null, empty, "." and "..", then anything containing invalid file name characters
        /// or a directory part. For example, "a/b.txt" fails because GetFileName returns "b.txt".
        /// </summary>
        private static bool IsPlainCopyItemName(string itemName)
        {
            if (string.IsNullOrEmpty(itemName) || itemName == "." || itemName == "..")
                return false;

            return itemName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && System.IO.Path.GetFileName(itemName) == itemName;
        }
    }
}
