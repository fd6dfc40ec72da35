/*
 * Serves one file from a file manager root folder to the browser. Download looks up the instance
 * state and rejects paths and file names with dot-only segments or colons. It then resolves the
 * folder and checks its download permission and allowed file types, raises Downloading, streams
 * the file and raises Downloaded. Any exception after the state lookup raises Failed with the
 * collected parameters and is answered with an exception response.
 */
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;

using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
	public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState
	{
		public void Download(string instanceID, int rootFolderIndex, string path, string fileName, bool openInBrowser)
		{
			FileManagerState state;
			try
			{
				state = FileManager.GetState(instanceID);
			}
			catch (ApplicationException ex)
			{
				// Only an expired session (or unknown instance) gets its own response; any other state
				// error is rethrown.
				if (ex.Message == FileManager.SessionExpiredOrInstanceNotFound)
				{
					TransmitInvalidSecurityTokenResponse();
					return;
				}
				else
					throw;
			}
			
			// Filled before the try so the catch can report every request argument; RootFolder is
			// added only once the index has resolved.
			dynamic failedActionParameters = new System.Dynamic.ExpandoObject();
			failedActionParameters.State = state;
			failedActionParameters.InstanceID = instanceID;
			failedActionParameters.RootFolderIndex = rootFolderIndex;
			failedActionParameters.Path = path;
			failedActionParameters.FileName = fileName;
			failedActionParameters.OpenInBrowser = openInBrowser;
			
			try
			{
				// A null path passes, while ".." or any colon is refused.
				if (HasParentSegment(path) || (path != null && path.IndexOf(':') >= 0))
					throw new ArgumentException("Invalid path.", "path");
				
				// The name must be one plain segment: non-empty, without separators or colons, and
				// not made only of dots.
				if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0 || HasParentSegment(fileName))
					throw new ArgumentException("Invalid file name.", "fileName");
				
				FileManagerRootFolder rootFolder = state.RootFolders[rootFolderIndex];
				failedActionParameters.RootFolder = rootFolder;
				
				var folder = rootFolder.FindSubfolder(path);
				// When no subfolder matches, the root folder's permissions and allowed file types
				// are the ones checked.
				if (folder == null)
					folder = rootFolder;
				
				var language = FileManager.LanguageManager.GetLanguage(state.LanguageName);
				if (!folder.CheckPermissions(FileManagerPermissions.Download))
					throw new ApplicationException(language.GetString("YouDoNotHavePermissionToDownload"));
				
				if (!folder.IsFileAllowed(fileName))
					throw new ApplicationException(language.GetString("FileIsNotAllowedSeeAllowedFileTypes", fileName, folder.AllowedFileTypes));
				
				FileManager.RaiseEvent<FileManagerDownloadingEventArgs>(instanceID, FileManagerEvent.Downloading,
					new FileManagerDownloadingEventArgs(rootFolder, path, new string[] { fileName }, fileName, openInBrowser));
				
				var transmitter = new FileResponse(this.Context);
				
				var srcName = FolderInformation.CombinePath(rootFolder.MapPath(path), fileName);
				
				transmitter.Transmit(srcName, !openInBrowser, null, false);
				
				// Reached only if Transmit returns normally; otherwise the catch raises Failed
				// instead.
				FileManager.RaiseEvent<FileManagerDownloadedEventArgs>(instanceID, FileManagerEvent.Downloaded,
					new FileManagerDownloadedEventArgs(rootFolder, path, new string[] { fileName }, fileName, openInBrowser));
			}
			catch (Exception e)
			{
				FileManager.RaiseEvent<FileManagerFailedEventArgs>(instanceID, FileManagerEvent.Failed,
					new FileManagerFailedEventArgs(e, FileManagerFailedAction.Download, failedActionParameters));
				TransmitExceptionResponse(e);
			}
		}
		
		private static bool HasParentSegment(string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			
			foreach (var segment in value.Split('\\', '/'))
			{
				var trimmed = segment.Trim();
				// Segments of two or more dots after trimming count, so " .. " and "..." return
				// true, while "." and ".git" do not.
				if (trimmed.Length >= 2 && trimmed.TrimEnd('.').Length == 0)
					return true;
			}
			return false;
		}
	}
}
