/*
 * Compresses selected items of a file manager folder into a zip file in that same folder, as an
 * action method that returns the item names it was given. It checks names, permissions, quota and
 * zip size limit before raising the Compressing event, writing the zip, then raising Compressed.
 * Any failure raises Failed with the collected parameters and is rethrown. IsPathWithinFolder
 * supplies the name check.
 */
using System;
using System.IO;
using System.Linq;
using GleamTech.IO;
using GleamTech.Util;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace GleamTech.Web.UI
{
	public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
	{
		public string[] AddToZip(string instanceID, int rootFolderIndex, string path, string[] itemNames, string zipFileName)
		{
			FileManagerState state = FileManager.GetState(instanceID);

			// Filled before the try so the Failed event still gets the request values if resolving
			// the root folder throws; RootFolder is added only once resolved.
			dynamic failedActionParameters = new System.Dynamic.ExpandoObject();
			
			failedActionParameters.State = state;
			failedActionParameters.InstanceID = instanceID;
			failedActionParameters.RootFolderIndex = rootFolderIndex;
			failedActionParameters.Path = path;
			failedActionParameters.ItemNames = itemNames;
			failedActionParameters.ZipFileName = zipFileName;
			
			try
			{
				FileManagerRootFolder rootFolder = state.RootFolders[rootFolderIndex];
				failedActionParameters.RootFolder = rootFolder;
				// An unknown subpath falls back to the root folder for permission and file type
				// checks, while physical paths still come from MapPath(path).
				FileManagerFolder folder = rootFolder.FindSubfolder(path) ?? rootFolder;
				
				Language language = FileManager.LanguageManager.GetLanguage(state.LanguageName);

				string folderPhysicalPath = rootFolder.MapPath(path);
				if (!IsPathWithinFolder(folderPhysicalPath, zipFileName))
					throw new ArgumentException("Invalid zip file name.", "zipFileName");
				foreach (string itemName in itemNames)
				{
					if (!IsPathWithinFolder(folderPhysicalPath, itemName))
						throw new ArgumentException("Invalid item name.", "itemNames");
				}

				if (!folder.CheckPermissions(FileManagerPermissions.Compress))
					throw new ApplicationException(language.GetString("ErrCheckPermissionsCompress"));

				if (!folder.IsFileAllowed(zipFileName))
					throw new ApplicationException(
						language.GetString("ErrNotAllowedExtension", zipFileName, folder.AllowedFileTypes));

				// Without Edit permission an existing file of the same name may not be
				// overwritten, so its presence is an error.
				if (!folder.CheckPermissions(FileManagerPermissions.Edit))
				{
					if (File.Exists(Path.Combine(rootFolder.MapPath(path), zipFileName)))
						throw new ApplicationException(language.GetString("ErrCheckFileExists"));
				}
				
				GleamTech.IO.FileOperation fileOperation =
					new GleamTech.IO.FileOperation(rootFolder.MapPath(path));
				
				//Check quota & zip file size
				if (!folder.QuotaUnlimited || !state.MaxZipFileSizeUnlimited)
				{
					// Summed once and used by both limits below.
					long totalItemSize = itemNames.Sum(itemName => fileOperation.GetSize(itemName));

					if (!folder.QuotaUnlimited)
					{
						var folderInformation = new FolderInformation(folder.PhysicalPath);
						long usedSize = folderInformation.TotalSize;

						// For example, a 100 MB quota with 90 MB used and 20 MB of items gives 110
						// > 100, so the message reports 20 MB requested, 10 MB free and 100 MB
						// total.
						if (usedSize + totalItemSize > folder.QuotaSizeInBytes)
						{
							string errorMessage = language.GetString("ErrQuotaExceeded",
								FileInformation.FormatSize(totalItemSize),
								FileInformation.FormatSize(folder.QuotaSizeInBytes - usedSize),
								FileInformation.FormatSize(folder.QuotaSizeInBytes));
							
							throw new ApplicationException(errorMessage);
						}
					}
					
					if (!state.MaxZipFileSizeUnlimited)
					{
						if (totalItemSize > state.MaxZipFileSizeInBytes)
						{
							string errorMessage = language.GetString("ErrMaxZipFileSizeExceeded",
								FileInformation.FormatSize(totalItemSize),
								FileInformation.FormatSize(state.MaxZipFileSizeInBytes));
							
							throw new ApplicationException(errorMessage);
						}
					}
				}
				
				//Add to zip file
				FileManager.RaiseEvent(instanceID, FileManagerEvent.Compressing, new FileManagerCompressingEventArgs(
					rootFolder, path, itemNames, zipFileName));

				bool traverseAllowed = folder.CheckPermissions(FileManagerPermissions.Traverse);

				// Both predicates return true for any entry string without a slash; entries with a
				// slash need Traverse permission for the first and an allowed file type for the
				// second.
				fileOperation.AddToZip(
					zipFileName, itemNames,
					itemString =>
						!(itemString.IndexOf("/", StringComparison.Ordinal) > -1) ||
						traverseAllowed,
					itemString =>
						!(itemString.IndexOf("/", StringComparison.Ordinal) > -1) ||
						folder.IsFileAllowed(itemString));

				FileManager.RaiseEvent(instanceID, FileManagerEvent.Compressed, new FileManagerCompressedEventArgs(
					rootFolder, path, itemNames, zipFileName));

				return itemNames;
			}
			catch (Exception ex)
			{
				FileManager.RaiseEvent(instanceID, FileManagerEvent.Failed,
					new FileManagerFailedEventArgs(ex, FileManagerFailedAction.Compress, failedActionParameters));

				// A bare throw keeps the original stack trace after the event is raised.
				throw;
			}
		}

		/// <summary>
		/// Resolves both paths to full form and appends a separator to the folder, so a sibling
		/// such as Root\AB does not pass as inside Root\A; "..\B\x.zip" under Root\A resolves to
		/// Root\B\x.zip and fails.
		/// </summary>
		private static bool IsPathWithinFolder(string folderPath, string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			string fullFolderPath = Path.GetFullPath(folderPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(folderPath, name));

			return fullPath.StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
