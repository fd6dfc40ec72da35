/*
 * Represents an object in a bucket together with its size. It keeps the client and bucket name
 * only so that SaveDates can reach the same object again by its Key.
 */
using System;
using System.Collections.Generic;
using Amazon.S3;
using Amazon.S3.Model;

namespace GleamTech.FileSystems.AmazonS3
{
    public class AmazonS3File : AmazonS3Entry, IFile
    {
        private readonly IAmazonS3 _client;
        private readonly string _bucketName;

        public AmazonS3File(IAmazonS3 client, string bucketName, string key, string basePrefix, long size, DateTime lastModified, MetadataCollection metadata)
            : base(key, basePrefix, lastModified, metadata)
        {
            _client = client;
            _bucketName = bucketName;
            // Size keeps the value given here and is not refreshed when the object changes.
            Size = size;
        }

        public long Size { get; }

        /// <summary>
        /// The object is copied onto itself with its metadata replaced, keeping its other metadata.
        /// </summary>
        protected override void SaveDates(IDictionary<string, string> metadata)
        {
            _client.CopyObjectWithMetadata(_bucketName, Key, request =>
            {
                // Each given pair overwrites any entry of the same name on the copy request.
                foreach (var pair in metadata)
                    request.Metadata[pair.Key] = pair.Value;
            });
        }
    }
}
