/*
 * Checks an upload request against the target folder's permissions, allowed file types, overwrite
 * rules and quota, and reports upload progress. ValidateUpload raises the Uploading event when
 * every check passes; on any exception it raises Failed and rethrows. UploadHandler_Initializing
 * reads instanceID, rootFolderIndex and path from the query string and stores them, with the
 * resolved state and root folder, in the request's Items under ItemKey.
 */
using System.IO;
using System.Web.SessionState;
using GleamTech.Web.AjaxUpload;
using GleamTech.Util;
using System.Dynamic;
using GleamTech.IO;
using System;

namespace GleamTech.Web.UI
{
	public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
	{
		public bool ValidateUpload(string instanceID, int rootFolderIndex, string path, string fileName, long? fileSize)
		{
			var state = FileManager.GetState(instanceID);

			// The parameters are built before the try block so the Failed event gets whatever fields
			// were set before an exception occurred.
			dynamic failedActionParameters = new ExpandoObject();
			failedActionParameters.State = state;
			failedActionParameters.InstanceID = instanceID;
			failedActionParameters.RootFolderIndex = rootFolderIndex;
			failedActionParameters.Path = path;
			failedActionParameters.FileName = fileName;
			failedActionParameters.FileSize = fileSize;

			try
			{
				var rootFolder = state.RootFolders[rootFolderIndex];
				failedActionParameters.RootFolder = rootFolder;

				// If the path does not resolve to a subfolder, the root folder's permissions, file
				// types and quota are checked instead.
				var folder = (rootFolder.FindSubfolder(path) ?? rootFolder);
				var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

				if (!folder.CheckPermissions(FileManagerPermissions.Upload))
					throw new ApplicationException(language.GetString("FileManager_ValidateUpload_PermissionError"));

				if (!folder.IsFileAllowed(fileName))
				{
					var message = language.GetString("FileManager_ValidateUpload_FileTypeError", fileName,
						folder.AllowedFileTypes);
					throw new ApplicationException(message);
				}

				//Deny overwriting of existing files when user has no [edit] permission
				if (!folder.CheckPermissions(FileManagerPermissions.Edit))
				{
					// The overwrite check only runs for users without Edit permission, so users
					// who have it may replace existing files.
					if (File.Exists(Path.Combine(rootFolder.MapPath(path), fileName)))
						throw new ApplicationException(language.GetString("FileManager_ValidateUpload_FileReplaceError"));
				}

				//Check quota if not unlimited
				if (!folder.QuotaUnlimited)
				{
					var folderInformation = new FolderInformation(folder.PhysicalPath);
					var folderSize = folderInformation.TotalSize;
					// A missing size counts as zero, so only the folder's current size is
					// compared. Example: a 100 MB quota, 95 MB used and a 10 MB upload gives 105 >
					// 100, and the message reports 5 MB remaining.
					var uploadSize = fileSize ?? 0;

					if (folderSize + uploadSize > folder.QuotaSizeInBytes)
					{
						throw new ApplicationException(language.GetString("FileManager_ValidateUpload_QuotaError",
							FileInformation.FormatSize(uploadSize),
							FileInformation.FormatSize(folder.QuotaSizeInBytes - folderSize),
							FileInformation.FormatSize(folder.QuotaSizeInBytes)));
					}
				}

				FileManager.RaiseEvent(instanceID, FileManagerEvent.Uploading, 
					new FileManagerUploadingEventArgs(rootFolder, path, fileName, fileSize));

				return true;
			}
			catch (Exception ex)
			{
				// The exception is rethrown after the Failed event, so the caller still sees the
				// error.
				FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed,
					new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Upload, failedActionParameters));

				throw;
			}
		}

		public long[] GetAjaxUploadProgress(string progressID)
		{
			var uploadProgress = UploadProgress.Get(progressID);

			// A null result means there is nothing to report: the ID is unknown, or the upload has
			// not started or has finished. Otherwise the array holds the total size, then the
			// bytes processed so far.
			if (uploadProgress == null || 
				uploadProgress.UploadStatus == UploadStatus.Pending || 
				uploadProgress.UploadStatus == UploadStatus.Ready || 
				uploadProgress.UploadStatus == UploadStatus.Completed)
			{
				return null;
			}

			return new[] { uploadProgress.UploadInfo.FileSize, uploadProgress.ProcessedFileSize };
		}

		public bool KeepSessionAlive()
		{
			return true;
		}

		internal static void UploadHandler_Initializing(object sender, UploadInitializingEventArgs e)
		{
			var instanceID = e.Context.Request.QueryString["instanceID"];
			// Convert.ToInt32 turns a missing value into 0 and throws FormatException on
			// non-numeric text.
			var rootFolderIndex = Convert.ToInt32(e.Context.Request.QueryString["rootFolderIndex"]);
			var path = e.Context.Request.QueryString["path"];

			var state = FileManager.GetState(instanceID);

			dynamic context = new ExpandoObject();
			context.State = state;
			context.InstanceID = instanceID;
			context.RootFolderIndex = rootFolderIndex;
			context.Path = path;

			context.RootFolder = state.RootFolders[rootFolderIndex];

			e.Context.Items[ItemKey] = context;
		}
	}
}
