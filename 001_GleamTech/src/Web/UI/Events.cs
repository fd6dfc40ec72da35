/*
 * Event-argument classes for file manager actions: "-ing" classes derive from
 * FileManagerBeforeEventArgs, and "-ed" classes and the upload class derive from
 * FileManagerAfterEventArgs. Each one passes the root folder and path to its base constructor and
 * stores its own action data once, behind private setters. Some classes add alias or derived
 * properties that compute their result on each read. FileManagerFailedEventArgs stands apart: it
 * derives straight from EventArgs and recovers a folder only from the failed action's parameters.
 */
#region Imports

using System;
using GleamTech.IO;
using GleamTech.Util;

#endregion

namespace GleamTech.Web.UI
{
    public class FileManagerUploadedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerUploadedEventArgs(
            FileManagerRootFolder rootFolder, string path,
            UploadInfo uploadInfo, UploadQueue uploadQueue)
            : base(rootFolder, path)
        {
            UploadInfo = uploadInfo;
            UploadQueue = uploadQueue;
        }

        #endregion

        #region Properties

        public UploadInfo UploadInfo { get; private set; }

        public UploadQueue UploadQueue { get; private set; }

        /// <summary>
        /// Alias that returns the same object as UploadQueue.
        /// </summary>
        public UploadQueue Queue
        {
            get { return UploadQueue; }
        }

        /// <summary>
        /// The uploaded file, completed.
        /// </summary>
        public UploadItem[] Items
        {
            // Builds a new one-element array on every read, wrapping UploadInfo with status
            // Completed. Changing the returned array or item does not change this object.
            get { return new[] { new UploadItem(UploadInfo, GleamTech.Web.AjaxUpload.UploadStatus.Completed) }; }
        }

        #endregion
    }

    public class FileManagerExtractedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerExtractedEventArgs(
            FileManagerRootFolder rootFolder, string path,
            string zipFileName, string toSubfolder)
            : base(rootFolder, path)
        {
            ZipFileName = zipFileName;
            ToSubfolder = toSubfolder;
        }

        #endregion

        #region Properties

        public string ZipFileName { get; private set; }

        /// <summary>
        /// Alias that returns the same string as ZipFileName.
        /// </summary>
        public string ArchiveFileName
        {
            get { return ZipFileName; }
        }

        public string ToSubfolder { get; private set; }

        #endregion
    }

    public class FileManagerCreatedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerCreatedEventArgs(
            FileManagerRootFolder rootFolder, string path, string itemName)
            : base(rootFolder, path)
        {
            ItemName = itemName;
        }

        #endregion

        #region Properties

        public string ItemName { get; private set; }

        #endregion
    }

    /// <summary>
    /// Carries both the current and the proposed name to handlers that run before the rename.
    /// </summary>
    public class FileManagerRenamingEventArgs
        : FileManagerBeforeEventArgs
    {
        #region Constructors

        public FileManagerRenamingEventArgs(
            FileManagerRootFolder rootFolder, string path,
            string itemName, string itemNewName)
            : base(rootFolder, path)
        {
            ItemName = itemName;
            ItemNewName = itemNewName;
        }

        #endregion

        #region Properties

        public string ItemName { get; private set; }

        public string ItemNewName { get; private set; }

        #endregion
    }

    /// <summary>
    /// Before-event counterpart of FileManagerExtractedEventArgs, carrying the same archive name
    /// and target subfolder.
    /// </summary>
    public class FileManagerExtractingEventArgs
        : FileManagerBeforeEventArgs
    {
        #region Constructors

        public FileManagerExtractingEventArgs(
            FileManagerRootFolder rootFolder, string path,
            string zipFileName, string toSubfolder)
            : base(rootFolder, path)
        {
            ZipFileName = zipFileName;
            ToSubfolder = toSubfolder;
        }

        #endregion

        #region Properties

        public string ZipFileName { get; private set; }

        public string ToSubfolder { get; private set; }

        #endregion
    }

    public class FileManagerFailedEventArgs
        : EventArgs
    {
        #region Constructors

        public FileManagerFailedEventArgs(
            Exception exception,
            FileManagerFailedAction failedAction, object failedActionParameters)
        {
            Exception = exception;

            FailedAction = failedAction;

            FailedActionParameters = failedActionParameters;
        }

        #endregion

        #region Properties

        public Exception Exception { get; private set; }

        public FileManagerFailedAction FailedAction { get; private set; }

        public object FailedActionParameters { get; private set; }

        /// <summary>
        /// The failed action's name and its parameters by name.
        /// </summary>
        public FileManagerFailedActionInfo FailedActionInfo
        {
            // A new info object is created on each read from the enum member's name and the stored
            // parameters object.
            get { return new FileManagerFailedActionInfo(FailedAction.ToString(), FailedActionParameters); }
        }

        /// <summary>
        /// The folder the action was in, when its parameters name a root folder and a path.
        /// </summary>
        public FileManagerFolder Folder
        {
            get
            {
                // This direct cast throws InvalidCastException if Parameters is not a
                // Dictionary<string, object>, and a NullReferenceException if it is null.
                var parameters = (System.Collections.Generic.Dictionary<string, object>)FailedActionInfo.Parameters;
                object rootFolder, path;
                // Returns null when either key is absent or RootFolder is not a
                // FileManagerRootFolder. A Path value that is not a string reaches GetFolder as
                // null.
                if (parameters.TryGetValue("RootFolder", out rootFolder) && rootFolder is FileManagerRootFolder && parameters.TryGetValue("Path", out path))
                    return ((FileManagerRootFolder)rootFolder).GetFolder(path as string);
                return null;
            }
        }

        #endregion
    }


    public class FileManagerCopiedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerCopiedEventArgs(
            FileManagerRootFolder rootFolder, string path,
            FileManagerRootFolder targetRootFolder, string targetPath,
            string[] itemNames, string[] targetItemNames)
            : base(rootFolder, path)
        {
            TargetRootFolder = targetRootFolder;
            TargetPath = targetPath;
            ItemNames = itemNames;
            TargetItemNames = targetItemNames;
        }

        #endregion

        #region Properties

        public FileManagerRootFolder TargetRootFolder { get; private set; }

        public string TargetPath { get; private set; }

        public string[] ItemNames { get; private set; }

        public string[] TargetItemNames { get; private set; }

        /// <summary>
        /// Resolved again on every read; a null TargetRootFolder throws NullReferenceException
        /// here.
        /// </summary>
        public FileManagerFolder TargetFolder
        {
            get { return TargetRootFolder.GetFolder(TargetPath); }
        }

        #endregion
    }

    public class FileManagerDeletedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerDeletedEventArgs(
            FileManagerRootFolder rootFolder, string path, string[] itemNames)
            : base(rootFolder, path)
        {
            ItemNames = itemNames;
        }

        #endregion

        #region Properties

        public string[] ItemNames { get; private set; }

        #endregion
    }

    public class FileManagerCompressedEventArgs
        : FileManagerAfterEventArgs
    {
        #region Constructors

        public FileManagerCompressedEventArgs(
            FileManagerRootFolder rootFolder, string path,
            string[] itemNames, string zipFileName)
            : base(rootFolder, path)
        {
            ItemNames = itemNames;
            ZipFileName = zipFileName;
        }

        #endregion

        #region Properties

        public string[] ItemNames { get; private set; }

        public string ZipFileName { get; private set; }

        #endregion
    }
}
