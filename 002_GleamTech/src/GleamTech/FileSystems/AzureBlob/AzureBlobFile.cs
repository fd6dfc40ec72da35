/*
 * Represents a block blob whose size comes from the blob object it holds; SaveDates puts the given
 * dates into that blob's metadata.
 */
using System.Collections.Generic;
using Microsoft.Azure.Storage.Blob;

namespace GleamTech.FileSystems.AzureBlob
{
    public class AzureBlobFile : AzureBlobEntry, IFile
    {
        /// <summary>
        /// Holds the blob's properties and metadata as they were listed or fetched.
        /// </summary>
        internal readonly CloudBlockBlob Blob;

        public AzureBlobFile(CloudBlockBlob blob, string basePrefix)
            : base(blob, basePrefix, blob.Properties.Created, blob.Properties.LastModified, blob.Metadata)
        {
            Blob = blob;
        }

        public long Size => Blob.Properties.Length;

        protected override void SaveDates(IDictionary<string, string> metadata)
        {
            // Pairs are merged into the local metadata, and other entries stay in place.
            foreach (var pair in metadata)
                Blob.Metadata[pair.Key] = pair.Value;
            // This sends the blob's full metadata set to the service, not just the changed pairs.
            Blob.SetMetadata();
        }
    }
}
