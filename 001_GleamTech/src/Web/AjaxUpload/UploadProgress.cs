/*
 * Tracks the state of one Ajax file upload and keeps every live tracker in a process-wide
 * concurrent dictionary keyed by progress ID, so separate requests can add, look up, cancel and
 * remove it. The upload code calls OnUploadStarted first, then OnUploadProgressChanged for each
 * read, then OnUploadCompleted. Completion relies on the UploadInfo and UploadQueue that start
 * created. The two callbacks passed to Add run at start and at completion with the file's info and
 * its queue.
 */
using System;
using System.Collections.Concurrent;

using GleamTech.Util;

namespace GleamTech.Web.AjaxUpload
{   
    public sealed class UploadProgress
    {
        #region Static Methods
        static UploadProgress()
        {
            UploadProgress.uploadProgressDictionary = new ConcurrentDictionary<string, UploadProgress>();
        }

        public static UploadProgress Add(string progressID, string queueID, bool isLastInQueue,
            Action<UploadInfo, UploadQueue> fileStartedAction,
            Action<UploadInfo, UploadQueue> fileCompletedAction)
        {
            var uploadProgress = new UploadProgress(progressID, queueID, isLastInQueue, 
                fileStartedAction, fileCompletedAction);

            // TryAdd fails when the ID is already registered, so a second Add with the same ID
            // throws rather than replacing the live tracker, and the instance built above is
            // dropped.
            if (!UploadProgress.uploadProgressDictionary.TryAdd(progressID, uploadProgress))
                throw new ArgumentException(Exceptions.UploadProgress_DuplicateID, "progressID");

            return uploadProgress;
        }

        public static UploadProgress Get(string progressID)
        {
            UploadProgress uploadProgress;
            // When the ID is absent TryGetValue leaves the out value null, so callers get null
            // rather than an exception.
            UploadProgress.uploadProgressDictionary.TryGetValue(progressID, out uploadProgress);
            return uploadProgress;
        }

        public static UploadProgress Remove(string progressID)
        {
            UploadProgress removedItem;
            // Returns the removed tracker, or null if the ID was not registered; removal does not
            // change its status.
            UploadProgress.uploadProgressDictionary.TryRemove(progressID, out removedItem);
            return removedItem;
        }

        public static void Cancel(string progressID)
        {
            UploadProgress uploadProgress;
            // Unknown IDs are ignored without error.
            if (UploadProgress.uploadProgressDictionary.TryGetValue(progressID, out uploadProgress))
                uploadProgress.Cancel();
        }
        #endregion

        #region Private Fields
        private readonly Action<UploadInfo, UploadQueue> uploadFileStarted;
        private readonly Action<UploadInfo, UploadQueue> uploadFileCompleted;
        private readonly string uploadQueueID;
        private readonly bool isLastInUploadQueue;
        #endregion

        #region Private Static Fields
        private static readonly ConcurrentDictionary<string, UploadProgress> uploadProgressDictionary;
        #endregion

        #region Public Constructor
        public UploadProgress(string progressID, string queueID, bool isLastInQueue,
            Action<UploadInfo, UploadQueue> fileStartedAction,
            Action<UploadInfo, UploadQueue> fileCompletedAction)
        {
            ProgressID = progressID;
            uploadQueueID = queueID;
            isLastInUploadQueue = isLastInQueue;
            uploadFileStarted = fileStartedAction;
            uploadFileCompleted = fileCompletedAction;
            ProcessedFileSize = 0;
            UploadStatus = UploadStatus.Pending;
        }
        #endregion

        #region Public Properties
        public string ProgressID { get; private set; }
        public UploadInfo UploadInfo { get; private set; }
        public UploadQueue UploadQueue { get; private set; }
        public UploadStatus UploadStatus { get; private set; }
        public DateTime StartTime { get; private set; }
        public TimeSpan TimeElapsed { get; private set; }
        public long ProcessedFileSize { get; private set; }

        public void Cancel()
        {
            // An upload that has already finished keeps its Completed or Canceled status, so a
            // late cancel cannot overwrite a completed upload.
            if (UploadStatus == UploadStatus.Canceled || UploadStatus == UploadStatus.Completed)
                return;

            OnUploadCanceled();
        }
        #endregion

        #region Internal Event Methods
        internal void OnUploadStarted(string fileName, long fileSize, string fileContentType)
        {
            StartTime = DateTime.Now;

            UploadStatus = UploadStatus.Uploading;
            UploadInfo = new UploadInfo(UploadMethod.Ajax, fileName, fileSize, fileContentType);

            // The queue is looked up once at start and cached; OnUploadCompleted adds the file to
            // this same instance.
            UploadQueue = UploadQueue.Get(uploadQueueID);

            uploadFileStarted(UploadInfo, UploadQueue);
        }

        internal void OnUploadProgressChanged(int lastReadLength)
        {
            // Running total of bytes read; for example reads of 4096, 4096 and 100 bytes give
            // 8292.
            ProcessedFileSize += lastReadLength;
        }

        internal void OnUploadCompleted(byte[] hash)
        {
            TimeElapsed = DateTime.Now.Subtract(StartTime);

            UploadStatus = UploadStatus.Completed;
            UploadInfo.FileHash = CryptoManager.ToHex(hash);
            // The size reported when the upload started is replaced by the bytes actually counted.
            UploadInfo.FileSize = ProcessedFileSize;

            UploadQueue.Add(UploadInfo);

            // Only the tracker flagged as last completes the queue, after its own file has been
            // added and before the completion callback runs.
            if (isLastInUploadQueue)
                UploadQueue.Complete();
            
            uploadFileCompleted(UploadInfo, UploadQueue);
        }

        internal void OnUploadCanceled()
        {
            UploadStatus = UploadStatus.Canceled;
        }
        #endregion
    }
}
