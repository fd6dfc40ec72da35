using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GleamTech.IO;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;

namespace GleamTech.FileSystems.AzureBlob
{
    /// <summary>
    /// File system over a container of Azure Blob storage. Folders are blob name prefixes ending
    /// with "/"; an empty folder is kept by an empty marker blob named after its prefix. Files are
    /// renamed, copied and moved by copies on the server within the same account; a new file is
    /// uploaded in blocks as its stream is written and committed when the stream is closed.
    /// </summary>
    public class AzureBlobFileSystem : FileSystem
    {
        private readonly AzureBlobLocation _location;
        private readonly CloudBlobContainer _container;

        public AzureBlobFileSystem(AzureBlobLocation location, string displayPath)
            : base(location, displayPath, null)
        {
            _location = location;

            var credentials = new StorageCredentials(location.AccountName, location.AccountKey);
            var account = !string.IsNullOrEmpty(location.BlobEndpoint)
                ? new CloudStorageAccount(credentials, new Uri(location.BlobEndpoint), null, null, null)
                : new CloudStorageAccount(credentials, string.IsNullOrEmpty(location.EndpointSuffix) ? null : location.EndpointSuffix, location.UseHttps);
            _container = account.CreateCloudBlobClient().GetContainerReference(location.Container);
        }

        protected override void OnChangeFolder(BackSlashPath folderRelativeName)
        {
            // Blob names are made from the current path on each call; nothing is cached.
        }

        protected override bool DoExists()
        {
            return Run(BackSlashPath.Empty, () => GetDirectory(BackSlashPath.Empty).DirectoryExists());
        }

        /// <summary>
        /// Creates the container when it is missing, then the marker of the current folder.
        /// </summary>
        protected override void DoCreate()
        {
            Run(BackSlashPath.Empty, () =>
            {
                _container.CreateIfNotExists();
                return CreateDirectory(GetDirectory(BackSlashPath.Empty));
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
            var blob = _container.GetBlockBlobReference(GetName(relativeName));
            try
            {
                blob.FetchAttributes();
                return new AzureBlobFile(blob, BasePrefix);
            }
            catch (StorageException ex) when (ex.RequestInformation.HttpStatusCode == 404)
            {
                if (throwIfNotExists)
                    throw new FileSystemException(FileSystemExceptionKind.FileNotFound, ex, CurrentDisplayPath.Append(relativeName));

                return null;
            }
            catch (StorageException ex)
            {
                throw GetFileSystemException(ex, relativeName);
            }
        }

        protected override IFolder DoGetFolder(BackSlashPath relativeName, bool throwIfNotExists)
        {
            var directory = GetDirectory(relativeName);
            if (Run(relativeName, () => directory.DirectoryExists()))
                return new AzureBlobFolder(directory, BasePrefix);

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
            return Run(relativeName, () => GetDirectory(relativeName).DirectoryExists());
        }

        /// <summary>
        /// A blob is written whole, so only read access is given here; CreateFile rewrites one.
        /// </summary>
        protected override Stream DoOpenFile(IFile file, FileAccessOption fileAccess)
        {
            if (fileAccess != FileAccessOption.Read)
                throw new NotSupportedException("A blob of Azure Blob storage is opened for reading only.");

            return Run(file.RelativeName, () => ((AzureBlobFile)file).Blob.OpenRead());
        }

        protected override Stream DoCreateFile(BackSlashPath relativeName)
        {
            return Run(relativeName, () => _container.GetBlockBlobReference(GetName(relativeName)).OpenWrite());
        }

        protected override FileSystemLock DoCreateLock(BackSlashPath relativeName)
        {
            throw new NotSupportedException("Azure Blob storage locks are not used here.");
        }

        protected override void DoCreateFolder(BackSlashPath relativeName)
        {
            Run(relativeName, () => CreateDirectory(GetDirectory(relativeName)));
        }

        protected override void DoRenameFile(IFile file, BackSlashPath newRelativeName)
        {
            if (DoFileExists(newRelativeName))
                throw new FileSystemException(FileSystemExceptionKind.FileAlreadyExists, null, CurrentDisplayPath.Append(newRelativeName));

            Run(newRelativeName, () => MoveBlob(((AzureBlobFile)file).Blob, _container, GetName(newRelativeName)));
        }

        /// <summary>
        /// Every blob under the folder's prefix, its marker too, is moved under the new prefix.
        /// </summary>
        protected override void DoRenameFolder(IFolder folder, BackSlashPath newRelativeName)
        {
            if (DoFolderExists(newRelativeName))
                throw new FileSystemException(FileSystemExceptionKind.FolderAlreadyExists, null, CurrentDisplayPath.Append(newRelativeName));

            var prefix = ((AzureBlobFolder)folder).Directory.Prefix;
            var newPrefix = GetDirectory(newRelativeName).Prefix;
            Run(newRelativeName, () =>
            {
                foreach (var blob in ListBlobs(prefix).ToList())
                {
                    _container.GetBlockBlobReference(newPrefix + blob.Name.Substring(prefix.Length)).CopyBlob(blob);
                    blob.Delete();
                }
                return true;
            });
        }

        /// <summary>
        /// Files are copied on the server when the target is in the same account; folders are not
        /// copied or moved here.
        /// </summary>
        protected override bool CanCopyOrMoveFileTo(FileSystem targetFileSystem)
        {
            var target = targetFileSystem as AzureBlobFileSystem;
            return target != null && target._container.ServiceClient.BaseUri == _container.ServiceClient.BaseUri;
        }

        protected override bool CanCopyOrMoveFolderTo(FileSystem targetFileSystem)
        {
            return false;
        }

        protected override void DoCopyFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var target = (AzureBlobFileSystem)targetFileSystem;
            Run(targetRelativeName, () =>
            {
                target._container.GetBlockBlobReference(target.GetName(targetRelativeName)).CopyBlob(((AzureBlobFile)file).Blob);
                return true;
            });
        }

        protected override void DoCopyFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.AzureBlob.
        }

        protected override void DoMoveFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var target = (AzureBlobFileSystem)targetFileSystem;
            Run(targetRelativeName, () => MoveBlob(((AzureBlobFile)file).Blob, target._container, target.GetName(targetRelativeName)));
        }

        protected override void DoMoveFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.AzureBlob.
        }

        protected override void DoDeleteFile(IFile file)
        {
            Run(file.RelativeName, () => DeleteBlob(((AzureBlobFile)file).Blob));
        }

        /// <summary>
        /// As on disk, only an empty folder is deleted: one that holds nothing but its marker.
        /// </summary>
        protected override void DoDeleteFolder(IFolder folder)
        {
            var directory = ((AzureBlobFolder)folder).Directory;
            Run(folder.RelativeName, () =>
            {
                if (ListBlobs(directory.Prefix).Any(blob => blob.Name != directory.Prefix))
                    throw new FileSystemException("The folder '" + CurrentDisplayPath.Append(folder.RelativeName) + "' is not empty.", null);

                return DeleteBlob(directory.GetBlockBlob());
            });
        }

        protected override void DoDispose()
        {
            // The client holds no connection of its own.
        }

        private string BasePrefix => GetDirectory(BackSlashPath.Empty).Prefix;

        private string GetName(BackSlashPath relativeName)
        {
            // A parent of a one-part path keeps an empty part.
            return string.Join("/", GetPath(relativeName).ToArray().Where(part => part.Length > 0));
        }

        private CloudBlobDirectory GetDirectory(BackSlashPath relativeName)
        {
            var name = GetName(relativeName);
            return _container.GetDirectoryReference(name.Length == 0 ? name : name + "/");
        }

        /// <summary>
        /// The container itself stands for the empty prefix and is made by Create.
        /// </summary>
        private static bool CreateDirectory(CloudBlobDirectory directory)
        {
            if (directory.Prefix.Length == 0 || directory.DirectoryExists())
                return false;

            directory.CreateDirectory();
            return true;
        }

        private IEnumerable<CloudBlob> ListBlobs(string prefix)
        {
            return _container.ListBlobs(prefix, true).OfType<CloudBlob>();
        }

        private bool MoveBlob(CloudBlob blob, CloudBlobContainer targetContainer, string targetName)
        {
            targetContainer.GetBlockBlobReference(targetName).CopyBlob(blob);
            return DeleteBlob(blob);
        }

        /// <summary>
        /// A folder stays when its last item goes, as on disk: its marker is made then.
        /// </summary>
        private bool DeleteBlob(CloudBlob blob)
        {
            blob.DeleteIfExists();

            var parentName = blob.Name.TrimEnd('/');
            return CreateDirectory(_container.GetDirectoryReference(parentName.Substring(0, parentName.LastIndexOf('/') + 1)));
        }

        private Traversal<AzureBlobEntry, AzureBlobFile, AzureBlobFolder> SearchTraversal(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            var searchFolder = (AzureBlobFolder)DoGetFolder(searchFolderRelativeName, true);
            return new Traversal<AzureBlobEntry, AzureBlobFile, AzureBlobFolder>(searchFolder, BasePrefix, searchOption, searchPattern)
                .OnError((folder, exception) =>
                {
                    // As on disk, only errors on the search folder itself are raised.
                    if (folder != searchFolder)
                        return TraversalErrorAction.Continue;

                    if (exception is StorageException storageException)
                        throw GetFileSystemException(storageException, searchFolderRelativeName);
                    return TraversalErrorAction.Throw;
                });
        }

        private T Run<T>(BackSlashPath relativeName, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (StorageException ex)
            {
                throw GetFileSystemException(ex, relativeName);
            }
        }

        /// <summary>
        /// Maps an error of the service to a FileSystemException about the path under the display
        /// path, so the container is not shown.
        /// </summary>
        private FileSystemException GetFileSystemException(StorageException exception, BackSlashPath relativeName)
        {
            var displayPath = CurrentDisplayPath.Append(new BackSlashPath(relativeName ?? string.Empty));
            var result = exception.RequestInformation;

            if (result.ErrorCode == "ContainerNotFound")
                return new FileSystemException(FileSystemExceptionKind.FolderNotFound, exception, CurrentDisplayPath);

            if (result.HttpStatusCode == 404)
                return new FileSystemException(FileSystemExceptionKind.FileNotFound, exception, displayPath);

            if (result.HttpStatusCode == 403)
                return new FileSystemException(FileSystemExceptionKind.AccessDenied, exception, displayPath, _location.AccountName);

            return new FileSystemException(exception.Message, exception);
        }
    }
}
