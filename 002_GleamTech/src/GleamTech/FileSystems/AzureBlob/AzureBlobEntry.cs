using System;
using System.Collections.Generic;
using Microsoft.Azure.Storage.Blob;

namespace GleamTech.FileSystems.AzureBlob
{
    /// <summary>
    /// A file (blob) or folder (name prefix) in a container; RelativeName is its name under the name
    /// prefix of its file system, with backslashes. Dates that are set are kept in the blob's
    /// metadata and read from there before the blob's own times.
    /// </summary>
    public abstract class AzureBlobEntry : MetadataEntry
    {
        protected AzureBlobEntry(IListBlobItem item, string basePrefix, DateTimeOffset? created, DateTimeOffset? lastModified, IDictionary<string, string> metadata)
            : base(item.GetRelativeName(), basePrefix, name => metadata != null && metadata.TryGetValue(name, out var value) ? value : null,
                created?.LocalDateTime, lastModified?.LocalDateTime ?? DateTime.MinValue)
        {
        }
    }
}
