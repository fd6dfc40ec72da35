using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Storage.Blob;

namespace GleamTech.FileSystems.AzureBlob
{
    /// <summary>
    /// A blob name prefix ending with "/". Listing is hierarchical, so deeper blobs come back as
    /// subfolder directories. The empty marker blob that keeps an empty folder is not listed as a
    /// file.
    /// </summary>
    public class AzureBlobFolder : AzureBlobEntry, IFolder, ITraversable
    {
        internal readonly CloudBlobDirectory Directory;

        private bool? _hasFolders;

        bool ITraversable.IsVisited { get; set; }

        public AzureBlobFolder(CloudBlobDirectory directory, string basePrefix)
            : base(directory, basePrefix, null, null, null)
        {
            Directory = directory;
        }

        public bool HasFolders
        {
            get
            {
                if (!_hasFolders.HasValue)
                    _hasFolders = List().OfType<CloudBlobDirectory>().Any();

                return _hasFolders.Value;
            }
        }

        /// <summary>
        /// A prefix has no blob of its own to keep dates in.
        /// </summary>
        protected override void SaveDates(IDictionary<string, string> metadata)
        {
            throw new NotSupportedException("Azure Blob storage keeps no dates for a folder.");
        }

        IEnumerable<object> ITraversable.EnumerateEntries(string searchPattern)
        {
            return List().Where(item => SearchPattern.IsMatch(GetName(item), searchPattern));
        }

        IEnumerable<object> ITraversable.EnumerateFiles(string searchPattern)
        {
            return List().OfType<CloudBlockBlob>().Where(item => SearchPattern.IsMatch(GetName(item), searchPattern));
        }

        IEnumerable<object> ITraversable.EnumerateFolders(string searchPattern)
        {
            return List().OfType<CloudBlobDirectory>().Where(item => SearchPattern.IsMatch(GetName(item), searchPattern));
        }

        IEntry ITraversable.CreateEntry(object source, string basePath)
        {
            var blob = source as CloudBlockBlob;
            return blob != null ? new AzureBlobFile(blob, basePath) : (IEntry)new AzureBlobFolder((CloudBlobDirectory)source, basePath);
        }

        /// <summary>
        /// Subfolders and block blobs with their metadata, page by page as enumeration reaches them.
        /// </summary>
        private IEnumerable<IListBlobItem> List()
        {
            return Directory.ListBlobs(false, BlobListingDetails.Metadata)
                .Where(item => item is CloudBlobDirectory || (item is CloudBlockBlob blob && blob.Name != Directory.Prefix));
        }

        private string GetName(IListBlobItem item)
        {
            return item.GetRelativeName().Substring(Directory.Prefix.Length).TrimEnd('/');
        }
    }
}
