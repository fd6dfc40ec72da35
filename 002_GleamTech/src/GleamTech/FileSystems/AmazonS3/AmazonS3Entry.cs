using System;
using Amazon.S3.Model;

namespace GleamTech.FileSystems.AmazonS3
{
    /// <summary>
    /// A file (object) or folder (key prefix) in a bucket; RelativeName is its key under the key
    /// prefix of its file system, with backslashes. S3 keeps only a last-modified time, so dates
    /// that are set are kept in the object's metadata and read from there when the metadata was
    /// loaded (a single file is loaded with it, a listing is not).
    /// </summary>
    public abstract class AmazonS3Entry : MetadataEntry
    {
        protected AmazonS3Entry(string key, string basePrefix, DateTime lastModified, MetadataCollection metadata)
            : base(key, basePrefix, name => metadata?[name], null, lastModified)
        {
            Key = key;
        }

        internal string Key { get; }
    }
}
