using System;
using System.Dynamic;
using System.IO;
using System.Web.SessionState;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler: JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Streams the selected items under one folder as a single zip. It raises Downloading
        /// before the transfer, Downloaded after it, and Failed on any error in between.
        /// </summary>
        public void DownloadAsZip(string instanceID, int rootFolderIndex, string path,
            string[] itemNames, string zipFileName)
        {
            FileManagerState state;

            try
            {
                state = FileManager.GetState(instanceID);
            }
            catch (ApplicationException ex)
            {
                // Only an expired session (or unknown instance) becomes a Forbidden response. Any
                // other state error is rethrown before the parameters exist, so no Failed event is
                // raised for it.
                if (ex.Message == FileManager.SessionExpiredOrInstanceNotFound)
                {
                    TransmitInvalidSecurityTokenResponse();
                    return;
                }

                throw;
            }

            // The parameters are built before the main try so the Failed event always carries the
            // request arguments, even if the root index is out of range.
            dynamic failedActionParameters = new ExpandoObject();
            failedActionParameters.State = state;
            failedActionParameters.InstanceID = instanceID;
            failedActionParameters.RootFolderIndex = rootFolderIndex;
            failedActionParameters.Path = path;
            failedActionParameters.ItemNames = itemNames;
            failedActionParameters.ZipFileName = zipFileName;

            try
            {
                var root = state.RootFolders[rootFolderIndex];

                failedActionParameters.RootFolder = root;

                // An unmatched path falls back to the root, so the permission checks below then
                // apply to the root folder.
                var source = (root.FindSubfolder(path)
                    ?? (FileManagerFolder)root);

                Language language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

                if (!source.CheckPermissions(FileManagerPermissions.Download))
                    throw new ApplicationException(language.GetString("4"));


                var sourceOperation = new FileOperation(root.MapPath(path));

                FileManager.RaiseEvent<FileManagerDownloadingEventArgs>(instanceID,
                    FileManagerEvent.Downloading,
                    new FileManagerDownloadingEventArgs(root, path,
                        itemNames, zipFileName, false));


                bool searchTraverse = source.CheckPermissions(FileManagerPermissions.Traverse);

                Action<Stream, Func<Stream, Stream, bool>> writerAction;
            
                // Only items that pass the Download check are written. The returned length is that
                // of the archive made, sent as Content-Length.
                long estimatedZipFileLength = sourceOperation.CreateZipWriter(itemNames,
                    item => source.CheckPermissions(FileManagerPermissions.Download),
                    item => !source.CheckPermissions(FileManagerPermissions.Traverse),
                    out writerAction);


                FileResponse response = new FileResponse(this.Context);
                response.Transmit(writerAction, zipFileName, estimatedZipFileLength, null);


                // This is reached only if Transmit returns without throwing.
                FileManager.RaiseEvent<FileManagerDownloadedEventArgs>(instanceID,
                    FileManagerEvent.Downloaded,
                    new FileManagerDownloadedEventArgs(root, path,
                        itemNames, zipFileName, false));
            }
            catch (Exception ex)
            {
                FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID,
                    FileManagerEvent.Failed,
                    new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Download,
                                failedActionParameters));
                TransmitExceptionResponse(ex);
            }
        }
    }
}
