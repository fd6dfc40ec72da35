using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.S3;
using Amazon.S3.Model;

namespace GleamTech.FileSystems.AmazonS3
{
    /// <summary>
    /// A key prefix ending with "/". Listing asks for the keys under the prefix with "/" as the
    /// delimiter, so deeper keys come back as subfolder prefixes. The empty marker object that keeps
    /// an empty folder is not listed as a file.
    /// </summary>
    public class AmazonS3Folder : AmazonS3Entry, IFolder, ITraversable
    {
        private readonly IAmazonS3 _client;
        private readonly string _bucketName;
        private bool? _hasFolders;

        bool ITraversable.IsVisited { get; set; }

        public AmazonS3Folder(IAmazonS3 client, string bucketName, string prefix, string basePrefix)
            : base(prefix, basePrefix, DateTime.MinValue, null)
        {
            _client = client;
            _bucketName = bucketName;
        }

        public bool HasFolders
        {
            get
            {
                if (!_hasFolders.HasValue)
                    _hasFolders = List().OfType<string>().Any();

                return _hasFolders.Value;
            }
        }

        /// <summary>
        /// A prefix has no object of its own to keep dates in.
        /// </summary>
        protected override void SaveDates(IDictionary<string, string> metadata)
        {
            throw new NotSupportedException("Amazon S3 keeps no dates for a folder.");
        }

        IEnumerable<object> ITraversable.EnumerateEntries(string searchPattern)
        {
            return List().Where(source => SearchPattern.IsMatch(GetName(source), searchPattern));
        }

        IEnumerable<object> ITraversable.EnumerateFiles(string searchPattern)
        {
            return List().OfType<S3Object>().Where(source => SearchPattern.IsMatch(GetName(source), searchPattern));
        }

        IEnumerable<object> ITraversable.EnumerateFolders(string searchPattern)
        {
            return List().OfType<string>().Where(source => SearchPattern.IsMatch(GetName(source), searchPattern));
        }

        IEntry ITraversable.CreateEntry(object source, string basePath)
        {
            var s3Object = source as S3Object;
            return s3Object != null
                ? new AmazonS3File(_client, _bucketName, s3Object.Key, basePath, s3Object.Size, s3Object.LastModified, null)
                : (IEntry)new AmazonS3Folder(_client, _bucketName, (string)source, basePath);
        }

        /// <summary>
        /// Subfolder prefixes (strings) and objects, page by page as enumeration reaches them.
        /// </summary>
        private IEnumerable<object> List()
        {
            var request = new ListObjectsV2Request { BucketName = _bucketName, Prefix = Key, Delimiter = "/" };
            ListObjectsV2Response response;
            do
            {
                response = _client.ListObjectsV2(request);
                foreach (var prefix in response.CommonPrefixes)
                    yield return prefix;
                foreach (var s3Object in response.S3Objects.Where(s3Object => s3Object.Key != Key))
                    yield return s3Object;

                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);
        }

        private string GetName(object source)
        {
            var key = (source as S3Object)?.Key ?? (string)source;
            return key.Substring(Key.Length).TrimEnd('/');
        }
    }
}
