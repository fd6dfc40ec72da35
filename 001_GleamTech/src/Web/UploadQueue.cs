using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GleamTech.Web
{
    /// <summary>
    /// The files of one upload batch, which the browser sends as separate requests carrying the same
    /// QueueID. A queue lives in a process-wide table from its first file until it is completed (its
    /// last file is saved) or removed (its last file failed).
    /// </summary>
    public sealed class UploadQueue
    {
        private static readonly ConcurrentDictionary<string, UploadQueue> queues = new ConcurrentDictionary<string, UploadQueue>();

        private readonly List<UploadInfo> uploadInfos = new List<UploadInfo>();

        private UploadQueue(string id)
        {
            ID = id;
        }

        public static UploadQueue Get(string id)
        {
            return queues.GetOrAdd(id, newID => new UploadQueue(newID));
        }

        public static void Remove(UploadQueue uploadQueue)
        {
            UploadQueue removed;
            if (uploadQueue != null)
                queues.TryRemove(uploadQueue.ID, out removed);
        }

        public string ID { get; private set; }

        public bool IsCompleted { get; private set; }

        public IEnumerable<UploadInfo> UploadInfos
        {
            get { lock (uploadInfos) return uploadInfos.ToArray(); }
        }

        public void Add(UploadInfo uploadInfo)
        {
            lock (uploadInfos)
                uploadInfos.Add(uploadInfo);
        }

        public void Complete()
        {
            IsCompleted = true;
            Remove(this);
        }
    }
}
