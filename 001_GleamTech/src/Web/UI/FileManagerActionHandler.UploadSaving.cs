/*
 * Prepares the saving of one uploaded file by reading a per-request data object from the HTTP
 * context items, writing the upload's info and queue onto it, and using its state, root folder and
 * folder path to find the target folder. It then runs the upload permission, file type, path
 * containment, overwrite and quota checks in that order, each throwing an ApplicationException
 * with a localized message. Only after every check passes does it open the stream the upload is
 * written into. The two helpers read and write members by name on that data object through C#
 * runtime binder call sites, because its type is not known statically.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web.SessionState;
using Microsoft.CSharp.RuntimeBinder;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        internal static void OnUploadSaving(object sender, UploadSavingEventArgs e)
        {
            var uploadData = e.Context.Items[StringTable.Get(44663)];
            // Upload info and queue are stored before any check runs, so they stay on the shared
            // data even when a later check throws.
            SetDynamicMember(uploadData, StringTable.Get(44708), e.UploadInfo);
            SetDynamicMember(uploadData, StringTable.Get(44729), e.UploadQueue);

            var state = GetDynamicMember<FileManagerState>(uploadData, StringTable.Get(43605));
            var rootFolder = GetDynamicMember<FileManagerRootFolder>(uploadData, StringTable.Get(12088));
            var folderPath = GetDynamicMember<string>(uploadData, StringTable.Get(12109));
            // A folder path that matches no subfolder falls back to the root folder for the
            // permission, type and quota checks.
            var folder = rootFolder.FindSubfolder(folderPath) ?? rootFolder;

            var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

            if (!folder.CheckPermissions(FileManagerPermissions.Upload))
                throw new ApplicationException(language.GetString(StringTable.Get(43687)));

            if (!folder.IsFileAllowed(e.UploadInfo.FileName))
                throw new ApplicationException(language.GetString(StringTable.Get(44034),
                    e.UploadInfo.FileName, folder.AllowedFileTypes));

            var targetFolderPath = Path.GetFullPath(rootFolder.MapPath(folderPath));
            var fileExistsPath = Path.GetFullPath(Path.Combine(targetFolderPath, e.UploadInfo.FileName));

            var fileDirectoryPath = Path.GetDirectoryName(fileExistsPath);
            // Refuse any name whose full path does not sit directly in the target folder, such as
            // one with "..\" or its own directory part; this check runs after GetFullPath has
            // collapsed those segments, so it must not move before the GetFullPath calls above.
            if (fileDirectoryPath == null
                || !string.Equals(
                    fileDirectoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    targetFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
                throw new ApplicationException(language.GetString(StringTable.Get(44034),
                    e.UploadInfo.FileName, folder.AllowedFileTypes));

            // Without Edit permission an existing file cannot be replaced; with it,
            // FileMode.Create below truncates the old file.
            if (!folder.CheckPermissions(FileManagerPermissions.Edit) && File.Exists(fileExistsPath))
                throw new ApplicationException(language.GetString(StringTable.Get(44586)));

            if (!folder.QuotaUnlimited)
            {
                // Folder size is measured before writing, so a file about to be overwritten still
                // counts toward it.
                var folderInfo = new FolderInformation(folder.PhysicalPath);
                var folderSize = folderInfo.TotalSize;
                var fileSize = e.UploadInfo.FileSize;

                // Example: a 100 MB quota, a 90 MB folder and a 15 MB file give 105 > 100, so the
                // upload is refused with 15 MB, 10 MB remaining and 100 MB shown.
                if (folderSize + fileSize > folder.QuotaSizeInBytes)
                {
                    var quotaExceededMessage = language.GetString(StringTable.Get(44194),
                        FileInformation.FormatSize(fileSize),
                        FileInformation.FormatSize(folder.QuotaSizeInBytes - folderSize),
                        FileInformation.FormatSize(folder.QuotaSizeInBytes));

                    throw new ApplicationException(quotaExceededMessage);
                }
            }

            // The opened stream is handed to the upload info for the caller to write into; this
            // method does not close it.
            e.UploadInfo.FileStream = new FileStream(fileExistsPath, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// The target is bound as dynamic and the value by its compile-time type T, with
        /// accessibility judged from this class.
        /// </summary>
        private static void SetDynamicMember<T>(object target, string memberName, T value)
        {
            var binder = Binder.SetMember(CSharpBinderFlags.None, memberName, typeof(FileManagerActionHandler),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                });
            var site = CallSite<Func<CallSite, object, T, object>>.Create(binder);
            site.Target(site, target, value);
        }

        /// <summary>
        /// Reads the member as object through one call site, then converts it to T through a
        /// second; a value that cannot convert raises a runtime binder exception.
        /// </summary>
        private static T GetDynamicMember<T>(object target, string memberName)
        {
            var getBinder = Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(FileManagerActionHandler),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                });
            var getSite = CallSite<Func<CallSite, object, object>>.Create(getBinder);

            var convertBinder = Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(FileManagerActionHandler));
            var convertSite = CallSite<Func<CallSite, object, T>>.Create(convertBinder);

            return convertSite.Target(convertSite, getSite.Target(getSite, target));
        }
    }
}
