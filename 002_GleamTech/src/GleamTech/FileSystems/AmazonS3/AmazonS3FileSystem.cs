using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using GleamTech.AspNet;
using GleamTech.IO;

namespace GleamTech.FileSystems.AmazonS3
{
    /// <summary>
    /// File system over a bucket of Amazon S3. Folders are key prefixes ending with "/"; an empty
    /// folder is kept by an empty marker object named after its prefix. Files are renamed, copied
    /// and moved by copies on the server when both sides are reached with the same endpoint and
    /// account; a new file is written to a temporary file and uploaded in one request (up to the
    /// 5 GB that S3 takes so) when its stream is closed. Bodies are sent plain, signed whole, not in
    /// signed chunks, which not every S3-compatible server reads.
    /// </summary>
    public class AmazonS3FileSystem : FileSystem
    {
        private readonly AmazonS3Location _location;
        private readonly AmazonS3Client _client;

        public AmazonS3FileSystem(AmazonS3Location location, string displayPath)
            : base(location, displayPath, null)
        {
            _location = location;

            var config = new AmazonS3Config();
            if (location.Region != null)
                config.RegionEndpoint = RegionEndpoint.GetBySystemName(location.Region);
            if (location.ServiceUrl != null)
            {
                // A service URL replaces the region's endpoint; the region is still used to sign.
                config.ServiceURL = location.ServiceUrl;
                config.AuthenticationRegion = location.Region;
                config.ForcePathStyle = true;
            }

            _client = location.AccessKeyId != null
                ? new AmazonS3Client(new BasicAWSCredentials(location.AccessKeyId, location.SecretAccessKey), config)
                : new AmazonS3Client(config);
        }

        protected override void OnChangeFolder(BackSlashPath folderRelativeName)
        {
            // Keys are made from the current path on each call; nothing is cached.
        }

        protected override bool DoExists()
        {
            return Run(BackSlashPath.Empty, () => PrefixExists(BasePrefix));
        }

        /// <summary>
        /// Creates the bucket when it is missing, then the marker of the current folder.
        /// </summary>
        protected override void DoCreate()
        {
            Run(BackSlashPath.Empty, () =>
            {
                if (!PrefixExists(string.Empty))
                    _client.PutBucket(_location.BucketName);
                CreateMarker(BasePrefix);
                return true;
            });
        }

        protected override IEnumerable<IEntry> DoGetEntries(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            return SearchTraversal(searchOption, searchFolderRelativeName, searchPattern).EnumerateEntries(TraversalAlgorithm.BreadthFirst);
        }

        protected override IEnumerable<IFile> DoGetFiles(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            return SearchTraversal(searchOption, searchFolderRelativeName, searchPattern).EnumerateFiles(TraversalAlgorithm.BreadthFirst);
        }

        protected override IEnumerable<IFolder> DoGetFolders(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            return SearchTraversal(searchOption, searchFolderRelativeName, searchPattern).EnumerateFolders(TraversalAlgorithm.BreadthFirst);
        }

        protected override IFile DoGetFile(BackSlashPath relativeName, bool throwIfNotExists)
        {
            var key = GetKey(relativeName);
            try
            {
                var response = _client.GetObjectMetadata(_location.BucketName, key);
                return new AmazonS3File(_client, _location.BucketName, key, BasePrefix, response.ContentLength, response.LastModified, response.Metadata);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                if (throwIfNotExists)
                    throw new FileSystemException(FileSystemExceptionKind.FileNotFound, ex, CurrentDisplayPath.Append(relativeName));

                return null;
            }
            catch (AmazonServiceException ex)
            {
                throw GetFileSystemException(ex, relativeName);
            }
        }

        protected override IFolder DoGetFolder(BackSlashPath relativeName, bool throwIfNotExists)
        {
            var prefix = GetPrefix(GetKey(relativeName));
            if (Run(relativeName, () => PrefixExists(prefix)))
                return new AmazonS3Folder(_client, _location.BucketName, prefix, BasePrefix);

            if (throwIfNotExists)
                throw new FileSystemException(FileSystemExceptionKind.FolderNotFound, null, CurrentDisplayPath.Append(relativeName));

            return null;
        }

        protected override bool DoFileExists(BackSlashPath relativeName)
        {
            return DoGetFile(relativeName, false) != null;
        }

        protected override bool DoFolderExists(BackSlashPath relativeName)
        {
            return Run(relativeName, () => PrefixExists(GetPrefix(GetKey(relativeName))));
        }

        /// <summary>
        /// An object is written whole, so only read access is given here; CreateFile rewrites one.
        /// </summary>
        protected override Stream DoOpenFile(IFile file, FileAccessOption fileAccess)
        {
            if (fileAccess != FileAccessOption.Read)
                throw new NotSupportedException("An object of Amazon S3 is opened for reading only.");

            var response = Run(file.RelativeName, () => _client.GetObject(_location.BucketName, ((AmazonS3File)file).Key));
            return new DisposeCallbackStream(response.ResponseStream, null, response.Dispose);
        }

        protected override Stream DoCreateFile(BackSlashPath relativeName)
        {
            var key = GetKey(relativeName);
            var temporaryFile = Path.GetTempFileName();
            var stream = new FileStream(temporaryFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

            return new DisposeCallbackStream(stream, null, () =>
            {
                try
                {
                    Run(relativeName, () => _client.PutObject(new PutObjectRequest
                    {
                        BucketName = _location.BucketName,
                        Key = key,
                        FilePath = temporaryFile,
                        UseChunkEncoding = false
                    }));
                }
                finally
                {
                    File.Delete(temporaryFile);
                }
            });
        }

        protected override FileSystemLock DoCreateLock(BackSlashPath relativeName)
        {
            throw new NotSupportedException("Amazon S3 has no locks.");
        }

        protected override void DoCreateFolder(BackSlashPath relativeName)
        {
            Run(relativeName, () => CreateMarker(GetPrefix(GetKey(relativeName))));
        }

        protected override void DoRenameFile(IFile file, BackSlashPath newRelativeName)
        {
            if (DoFileExists(newRelativeName))
                throw new FileSystemException(FileSystemExceptionKind.FileAlreadyExists, null, CurrentDisplayPath.Append(newRelativeName));

            Run(newRelativeName, () => MoveObject(((AmazonS3File)file).Key, _location.BucketName, GetKey(newRelativeName)));
        }

        /// <summary>
        /// Every object under the folder's prefix, its marker too, is moved under the new prefix.
        /// </summary>
        protected override void DoRenameFolder(IFolder folder, BackSlashPath newRelativeName)
        {
            if (DoFolderExists(newRelativeName))
                throw new FileSystemException(FileSystemExceptionKind.FolderAlreadyExists, null, CurrentDisplayPath.Append(newRelativeName));

            var prefix = ((AmazonS3Folder)folder).Key;
            var newPrefix = GetPrefix(GetKey(newRelativeName));
            Run(newRelativeName, () =>
            {
                foreach (var key in ListKeys(prefix).ToList())
                {
                    CopyObject(key, _location.BucketName, newPrefix + key.Substring(prefix.Length));
                    _client.DeleteObject(_location.BucketName, key);
                }
                return true;
            });
        }

        /// <summary>
        /// Files are copied on the server when the target is reached with the same endpoint, region
        /// and account; folders are not copied or moved here.
        /// </summary>
        protected override bool CanCopyOrMoveFileTo(FileSystem targetFileSystem)
        {
            var target = (targetFileSystem as AmazonS3FileSystem)?._location;
            return target != null && target.ServiceUrl == _location.ServiceUrl && target.Region == _location.Region && target.AccessKeyId == _location.AccessKeyId;
        }

        protected override bool CanCopyOrMoveFolderTo(FileSystem targetFileSystem)
        {
            return false;
        }

        protected override void DoCopyFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var target = (AmazonS3FileSystem)targetFileSystem;
            Run(targetRelativeName, () => CopyObject(((AmazonS3File)file).Key, target._location.BucketName, target.GetKey(targetRelativeName)));
        }

        protected override void DoCopyFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.AmazonS3.
        }

        protected override void DoMoveFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var target = (AmazonS3FileSystem)targetFileSystem;
            Run(targetRelativeName, () => MoveObject(((AmazonS3File)file).Key, target._location.BucketName, target.GetKey(targetRelativeName)));
        }

        protected override void DoMoveFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.AmazonS3.
        }

        protected override void DoDeleteFile(IFile file)
        {
            Run(file.RelativeName, () => DeleteObject(((AmazonS3File)file).Key));
        }

        /// <summary>
        /// As on disk, only an empty folder is deleted: one that holds nothing but its marker.
        /// </summary>
        protected override void DoDeleteFolder(IFolder folder)
        {
            var prefix = ((AmazonS3Folder)folder).Key;
            Run(folder.RelativeName, () =>
            {
                if (ListKeys(prefix).Any(key => key != prefix))
                    throw new FileSystemException("The folder '" + CurrentDisplayPath.Append(folder.RelativeName) + "' is not empty.", null);

                return DeleteObject(prefix);
            });
        }

        protected override void DoDispose()
        {
            _client.Dispose();
        }

        private string BasePrefix => GetPrefix(GetKey(BackSlashPath.Empty));

        private string GetKey(BackSlashPath relativeName)
        {
            // A parent of a one-part path keeps an empty part.
            return string.Join("/", GetPath(relativeName).ToArray().Where(part => part.Length > 0));
        }

        private static string GetPrefix(string key)
        {
            return key.Length == 0 ? key : key + "/";
        }

        /// <summary>
        /// The empty prefix is the bucket itself, which exists when it can be listed.
        /// </summary>
        private bool PrefixExists(string prefix)
        {
            try
            {
                var response = _client.ListObjectsV2(new ListObjectsV2Request { BucketName = _location.BucketName, Prefix = prefix, MaxKeys = 1 });
                return prefix.Length == 0 || response.S3Objects.Any();
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        private bool CreateMarker(string prefix)
        {
            if (prefix.Length == 0 || PrefixExists(prefix))
                return false;

            _client.PutObject(new PutObjectRequest
            {
                BucketName = _location.BucketName,
                Key = prefix,
                ContentBody = string.Empty,
                ContentType = MimeMapping.GetFolderMimeType(),
                UseChunkEncoding = false
            });
            return true;
        }

        private IEnumerable<string> ListKeys(string prefix)
        {
            var request = new ListObjectsV2Request { BucketName = _location.BucketName, Prefix = prefix };
            ListObjectsV2Response response;
            do
            {
                response = _client.ListObjectsV2(request);
                foreach (var s3Object in response.S3Objects)
                    yield return s3Object.Key;

                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);
        }

        private CopyObjectResponse CopyObject(string key, string targetBucketName, string targetKey)
        {
            return _client.CopyObject(new CopyObjectRequest
            {
                SourceBucket = _location.BucketName,
                SourceKey = key,
                DestinationBucket = targetBucketName,
                DestinationKey = targetKey
            });
        }

        private bool MoveObject(string key, string targetBucketName, string targetKey)
        {
            CopyObject(key, targetBucketName, targetKey);
            return DeleteObject(key);
        }

        /// <summary>
        /// A folder stays when its last item goes, as on disk: its marker is made then.
        /// </summary>
        private bool DeleteObject(string key)
        {
            _client.DeleteObject(_location.BucketName, key);

            var parentKey = key.TrimEnd('/');
            return CreateMarker(parentKey.Substring(0, parentKey.LastIndexOf('/') + 1));
        }

        private Traversal<AmazonS3Entry, AmazonS3File, AmazonS3Folder> SearchTraversal(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            var searchFolder = (AmazonS3Folder)DoGetFolder(searchFolderRelativeName, true);
            return new Traversal<AmazonS3Entry, AmazonS3File, AmazonS3Folder>(searchFolder, BasePrefix, searchOption, searchPattern)
                .OnError((folder, exception) =>
                {
                    // As on disk, only errors on the search folder itself are raised.
                    if (folder != searchFolder)
                        return TraversalErrorAction.Continue;

                    if (exception is AmazonServiceException serviceException)
                        throw GetFileSystemException(serviceException, searchFolderRelativeName);
                    return TraversalErrorAction.Throw;
                });
        }

        private T Run<T>(BackSlashPath relativeName, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (AmazonServiceException ex)
            {
                throw GetFileSystemException(ex, relativeName);
            }
        }

        /// <summary>
        /// Maps an error of the service to a FileSystemException about the path under the display
        /// path, so the bucket is not shown.
        /// </summary>
        private FileSystemException GetFileSystemException(AmazonServiceException exception, BackSlashPath relativeName)
        {
            var displayPath = CurrentDisplayPath.Append(new BackSlashPath(relativeName ?? string.Empty));

            if (exception.ErrorCode == "NoSuchBucket")
                return new FileSystemException(FileSystemExceptionKind.FolderNotFound, exception, CurrentDisplayPath);

            if (exception.StatusCode == HttpStatusCode.NotFound)
                return new FileSystemException(FileSystemExceptionKind.FileNotFound, exception, displayPath);

            if (exception.StatusCode == HttpStatusCode.Forbidden)
                return new FileSystemException(FileSystemExceptionKind.AccessDenied, exception, displayPath, _location.AccessKeyId);

            return new FileSystemException(exception.Message, exception);
        }
    }
}
