/*
 * Maps the abstract FileSystem operations onto the local disk through DirectoryInfoWrapper and
 * FileInfoWrapper, turning backslash-separated relative names into platform paths with
 * GetPhysicalPath. Nearly every operation wraps its System.IO calls in a try/catch that sends
 * exceptions through GetFileSystemException, which turns access, not-found, IO and security errors
 * into FileSystemException values that show display paths rather than physical ones. The current
 * directory info is cached and cleared by OnChangeFolder, so it is rebuilt from CurrentPath on
 * next use. Listing runs a breadth-first Traversal over PhysicalFolder. File copy and move are
 * offered only toward another PhysicalFileSystem, and folder copy and move do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Resources;
using GleamTech.Security;
using GleamTech.Util;

namespace GleamTech.FileSystems.Physical
{
    public class PhysicalFileSystem : FileSystem
    {
        /// <summary>
        /// Cache for CurrentDirectoryInfo; null means it must be rebuilt from CurrentPath on next
        /// access.
        /// </summary>
        private IDirectoryInfo _currentDirectoryInfo;
        /// <summary>
        /// Stays null when the location has no impersonation info or the platform is not Windows;
        /// otherwise it is held until DoDispose.
        /// </summary>
        private readonly ImpersonationContext _impersonationContext;
        /// <summary>
        /// Makes DoDispose idempotent so the impersonation context is disposed at most once.
        /// </summary>
        private bool _disposed;

        public PhysicalFileSystem(PhysicalLocation location, string displayPath)
            : base(location, displayPath, null)
        {
            // Impersonation is applied only on Windows, and the returned context remains in effect
            // until DoDispose disposes it.
            if (location.ImpersonationInfo != null && System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                _impersonationContext = location.ImpersonationInfo.Impersonate();
        }

        protected override BackSlashPath ResolveInitialPath(Location location)
        {
            // The root is resolved through Hosting and stored without a trailing slash, so it has
            // a single form for later path building.
            return new BackSlashPath(Hosting.ResolvePhysicalPath(location.Path, null).RemoveTrailingSlash());
        }

        protected override void OnChangeFolder(BackSlashPath folderRelativeName)
        {
            // Only invalidates the cache; the next CurrentDirectoryInfo read builds a fresh
            // wrapper for the new CurrentPath.
            _currentDirectoryInfo = null;
        }

        protected override bool DoExists()
        {
            return CurrentDirectoryInfo.Exists;
        }

        protected override void DoCreate()
        {
            try
            {
                // Create is skipped when the folder already exists, so calling this twice is
                // harmless.
                if (!CurrentDirectoryInfo.Exists)
                    CurrentDirectoryInfo.Create();
            }
            catch (Exception ex)
            {
                // Recognised errors are rethrown as FileSystemException; anything else is rethrown
                // with "throw;" so the original stack trace is kept.
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override IEnumerable<IEntry> DoGetEntries(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            // The traversal is lazy, so disk access and most errors happen while the caller
            // enumerates, not when this returns.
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
            try
            {
                var fileInfo = FileInfoFor(GetPhysicalPath(relativeName));
                // A directory at this path is rejected by throwing IOException, which the catch
                // below handles exactly like a missing file.
                if ((fileInfo.GetAttributesWithException() & FileAttributes.Directory) != 0)
                    throw new IOException("The item exists but it's a directory.'");

                return new PhysicalFile(fileInfo, CurrentDirectoryInfo.FullName);
            }
            catch (IOException ex)
            {
                // Every IOException, the directory case included, becomes FileNotFound when
                // throwIfNotExists is set and null otherwise; the message uses the display path,
                // not the physical one.
                if (throwIfNotExists)
                    throw new FileSystemException(FileSystemExceptionKind.FileNotFound, ex, CurrentDisplayPath.Append(relativeName));

                return null;
            }
            catch (Exception ex)
            {
                // Non-IO failures such as access denied are raised even when throwIfNotExists is
                // false.
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override IFolder DoGetFolder(BackSlashPath relativeName, bool throwIfNotExists)
        {
            try
            {
                var directoryInfo = DirectoryInfoFor(GetPhysicalPath(relativeName));
                // Mirror of DoGetFile: a plain file at this path counts as "folder not found".
                if ((directoryInfo.GetAttributesWithException() & FileAttributes.Directory) == 0)
                    throw new IOException("The item exists but it's a file.'");

                return new PhysicalFolder(directoryInfo, CurrentDirectoryInfo.FullName);
            }
            catch (IOException ex)
            {
                if (throwIfNotExists)
                    throw new FileSystemException(FileSystemExceptionKind.FolderNotFound, ex, CurrentDisplayPath.Append(relativeName));

                return null;
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override bool DoFileExists(BackSlashPath relativeName)
        {
            // Unlike most members, this has no exception mapping; it just reports the wrapper's
            // Exists.
            return FileInfoFor(GetPhysicalPath(relativeName)).Exists;
        }

        protected override bool DoFolderExists(BackSlashPath relativeName)
        {
            return DirectoryInfoFor(GetPhysicalPath(relativeName)).Exists;
        }

        protected override Stream DoOpenFile(IFile file, FileAccessOption fileAccess)
        {
            try
            {
                // The cast to FileAccess relies on FileAccessOption sharing its numeric values;
                // FileShare.ReadWrite lets other handles read and write the file while this stream
                // is open.
                return ((PhysicalFile)file)._fileInfo.Open(FileMode.Open, (FileAccess)fileAccess, FileShare.ReadWrite);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override Stream DoCreateFile(BackSlashPath relativeName)
        {
            // The parent folder is created first; that helper swallows its own errors, so a
            // failure there shows up as the Open below failing.
            EnsureParentFolderExistence(relativeName);

            try
            {
                var fileInfo = FileInfoFor(GetPhysicalPath(relativeName));
                // FileMode.Create truncates an existing file, and FileShare.None keeps it
                // exclusive until the caller disposes the returned stream.
                return fileInfo.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override FileSystemLock DoCreateLock(BackSlashPath relativeName)
        {
            EnsureParentFolderExistence(relativeName);

            try
            {
                var fileInfo = FileInfoFor(GetPhysicalPath(relativeName));

                // Existence must be read before Open, because FileMode.Create makes the file exist
                // afterwards.
                var itemExists = fileInfo.Exists;

                FileStream fileStream;
                try
                {
                    //Do not pass FileShare.Read to OS.
                    fileStream = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Delete, FileOptions.DeleteOnClose);
                }
                catch (DirectoryNotFoundException)
                {
                    // These IOException subclasses are rethrown unchanged so the IOException catch
                    // below does not report them as "already exists"; the outer catch maps them
                    // instead.
                    throw;
                }
                catch (DriveNotFoundException)
                {
                    throw;
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Access denied on a file that was already there is treated as the lock being
                    // held elsewhere; on a new file it is a real permission error.
                    if (itemExists)
                        throw new FileSystemException(FileSystemExceptionKind.FileAlreadyExists, ex, CurrentDisplayPath.Append(relativeName));
                    throw;
                }
                catch (IOException ex)
                {
                    // Any other IOException, such as a sharing violation from another holder,
                    // means the lock is taken.
                    throw new FileSystemException(FileSystemExceptionKind.FileAlreadyExists, ex, CurrentDisplayPath.Append(relativeName));
                }

                // The lock takes ownership of the stream; disposing it on release closes the
                // handle, and DeleteOnClose removes the file.
                return new PhysicalFileSystemLock(fileStream);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoCreateFolder(BackSlashPath relativeName)
        {
            try
            {
                var directoryInfo = DirectoryInfoFor(GetPhysicalPath(relativeName));
                // The Exists check makes creating an existing folder a no-op.
                if (!directoryInfo.Exists)
                    directoryInfo.Create();
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoRenameFile(IFile file, BackSlashPath newRelativeName)
        {
            // MoveTo with overwrite false makes a rename fail when the new name is already taken.
            try
            {
                ((PhysicalFile)file)._fileInfo.MoveTo(GetPhysicalPath(newRelativeName), false);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoRenameFolder(IFolder folder, BackSlashPath newRelativeName)
        {
            // The folder is moved to the new physical path; a failure is mapped like the other
            // operations.
            try
            {
                ((PhysicalFolder)folder).FolderInfo.MoveTo(GetPhysicalPath(newRelativeName));
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override bool CanCopyOrMoveFileTo(FileSystem targetFileSystem)
        {
            // Must stay in step with DoCopyFile and DoMoveFile, which cast the target to
            // PhysicalFileSystem.
            return targetFileSystem is PhysicalFileSystem;
        }

        protected override bool CanCopyOrMoveFolderTo(FileSystem targetFileSystem)
        {
            // Folder transfers are always refused, which is why DoCopyFolder and DoMoveFolder have
            // empty bodies.
            return false;
        }

        protected override void DoCopyFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var physicalTargetFileSystem = (PhysicalFileSystem)targetFileSystem;
            try
            {
                var physicalFile = (PhysicalFile)file;
                // The parent folder and the destination path are both resolved against the target
                // file system's root, not this one's.
                physicalTargetFileSystem.EnsureParentFolderExistence(targetRelativeName);
                // Overwrite is true, so an existing target file is replaced.
                physicalFile._fileInfo.CopyTo(physicalTargetFileSystem.GetPhysicalPath(targetRelativeName), true);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoCopyFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.Physical.
        }

        protected override void DoMoveFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var physicalTargetFileSystem = (PhysicalFileSystem)targetFileSystem;
            try
            {
                var physicalFile = (PhysicalFile)file;
                physicalTargetFileSystem.EnsureParentFolderExistence(targetRelativeName);
                // Unlike DoRenameFile, a move overwrites an existing target.
                physicalFile._fileInfo.MoveTo(physicalTargetFileSystem.GetPhysicalPath(targetRelativeName), true);
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoMoveFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            //This is not supported by GleamTech.FileSystems.Physical.
        }

        protected override void DoDeleteFile(IFile file)
        {
            try
            {
                var physicalFile = (PhysicalFile)file;
                // ReadOnly is cleared first because deleting a read-only file fails.
                physicalFile._fileInfo.RemoveAttributes(FileAttributes.ReadOnly);
                physicalFile._fileInfo.Delete();
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoDeleteFolder(IFolder folder)
        {
            try
            {
                var physicalFolder = (PhysicalFolder)folder;
                // ReadOnly is cleared on the folder before it is deleted.
                physicalFolder.FolderInfo.RemoveAttributes(FileAttributes.ReadOnly);
                physicalFolder.FolderInfo.Delete();
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected override void DoDispose()
        {
            // Repeated calls return early.
            if (_disposed)
                return;

            if (_impersonationContext != null)
                _impersonationContext.Dispose();

            _disposed = true;
        }

        private IDirectoryInfo CurrentDirectoryInfo
        {
            get
            {
                if (_currentDirectoryInfo != null)
                    return _currentDirectoryInfo;

                try
                {
                    // CurrentPath uses backslashes; they are swapped for the platform separator so
                    // the path also works where '/' is the separator.
                    var currentDirectory = CurrentPath.ToString().Replace('\\', Path.DirectorySeparatorChar);
                    _currentDirectoryInfo = DirectoryInfoFor(currentDirectory);

                    // FullName is read here so that a bad or over-long path fails inside this try,
                    // where the exception is mapped.
                    var testIfThereIsAPathTooLongException = _currentDirectoryInfo.FullName;

                    return _currentDirectoryInfo;
                }
                catch (Exception ex)
                {
                    var fileSystemException = GetFileSystemException(ex);
                    if (fileSystemException != null)
                        throw fileSystemException;
                    throw;
                }
            }
        }

        private string GetPhysicalPath(BackSlashPath relativeName)
        {
            // Converts GetPath's backslash form to platform separators, e.g. a\b.txt becomes
            // a/b.txt where the separator is '/'.
            return GetPath(relativeName).ToString().Replace('\\', Path.DirectorySeparatorChar);
        }

        private Traversal<PhysicalEntry, PhysicalFile, PhysicalFolder> SearchTraversal(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern)
        {
            PhysicalFolder searchFolder;
            try
            {
                // The search folder and the traversal both take the current directory's full path
                // as their base path.
                searchFolder = new PhysicalFolder(DirectoryInfoFor(GetPhysicalPath(searchFolderRelativeName)), CurrentDirectoryInfo.FullName);
                return new Traversal<PhysicalEntry, PhysicalFile, PhysicalFolder>(searchFolder, CurrentDirectoryInfo.FullName, searchOption, searchPattern)
                    .OnError((folder, exception) =>
                    {
                        // Errors from subfolders are skipped so one unreadable subfolder does not
                        // end the listing; only a failure on the search folder itself stops it.
                        if ((object)folder != searchFolder)
                            return TraversalErrorAction.Continue;

                        var fileSystemException = GetFileSystemException(exception);
                        if (fileSystemException != null)
                            throw fileSystemException;
                        // An unmapped error on the search folder is left for the traversal to
                        // throw.
                        return TraversalErrorAction.Throw;
                    });
            }
            catch (Exception ex)
            {
                var fileSystemException = GetFileSystemException(ex);
                if (fileSystemException != null)
                    throw fileSystemException;
                throw;
            }
        }

        protected FileSystemException GetFileSystemException(Exception exception)
        {
            // An exception that is already a FileSystemException is passed through, so nested
            // catches never wrap it twice.
            var fileSystemException = exception as FileSystemException;
            if (fileSystemException != null)
                return fileSystemException;

            // Order matters: DirectoryNotFoundException and FileNotFoundException derive from
            // IOException, so they must be tested before the generic IOException branch.
            if (exception is UnauthorizedAccessException)
            {
                // The display name is the part of the message after the physical root, and the
                // current identity is attached to help explain the denial.
                var displayName = GetDisplayName(exception.Message, CurrentDirectoryInfo.FullName);
                var targetIdentity = EnvironmentEx.CurrentIdentity;
                return new FileSystemException(FileSystemExceptionKind.AccessDenied, exception, CurrentDisplayPath.Append(displayName), targetIdentity);
            }

            if (exception is DirectoryNotFoundException)
            {
                var displayName = GetDisplayName(exception.Message, CurrentDirectoryInfo.FullName);
                return new FileSystemException(FileSystemExceptionKind.FolderNotFound, exception, CurrentDisplayPath.Append(displayName));
            }

            if (exception is FileNotFoundException)
            {
                var displayName = GetDisplayName(exception.Message, CurrentDirectoryInfo.FullName);
                return new FileSystemException(FileSystemExceptionKind.FileNotFound, exception, CurrentDisplayPath.Append(displayName));
            }

            string message;

            if (exception is IOException)
                message = ReplaceMessagePath(exception.Message, CurrentDirectoryInfo.FullName, CurrentDisplayPath);
            else if (exception is SecurityException)
                message = Strings.FileSystemException_Security;
            else
                return null;

            return new FileSystemException(message, exception);
        }

        //Message like "xxx'C:\Site1\files\path1\path3'xxx"
        //Message like "xxx\"C:\Site1\files\path1\path3\"xxx"
        private string GetDisplayName(string message, string basePath)
        {
            // With basePath C:\Site1\files and the message ...'C:\Site1\files\path1\path3'...,
            // group 1 captures \path1\path3 and stops at a quote, double quote or ']'. It returns
            // empty when the base path is not in the message.
            var m = Regex.Match(message, Regex.Escape(basePath) + @"([^'""\]]*)");
            return !m.Success ? string.Empty : m.Groups[1].Value;
        }

        //Message like "Could not find a part of the path 'C:\Site1\files\path1\path3\'"
        private string ReplaceMessagePath(string message, string path, string displayPath)
        {
            // Case-insensitive replacement of the escaped physical path; if nothing matched, the
            // string comes back unchanged, which the next test detects.
            var displayMessage = Regex.Replace(message, Regex.Escape(path), displayPath, RegexOptions.IgnoreCase);
            if (displayMessage == message)
            {
                //If we could not replace message, remove details to avoid full path disclosure.
                displayMessage = Regex.Replace(message, @" ?['][^']*[']", "");
                // Bracketed parts are stripped too; e.g. "Access to the path 'X' is denied."
                // becomes "Access to the path is denied."
                displayMessage = Regex.Replace(displayMessage, @" ?[\[][^\]]*[\]]", "");
            }

            return displayMessage;
        }

        private IDirectoryInfo DirectoryInfoFor(string path)
        {
            // Each call builds a new wrapper; only CurrentDirectoryInfo is cached.
            return new DirectoryInfoWrapper(path);
        }

        private IFileInfo FileInfoFor(string path)
        {
            return new FileInfoWrapper(path);
        }

        private void EnsureParentFolderExistence(BackSlashPath relativeName)
        {
            // Every failure in here is swallowed; the create or open that follows reports the real
            // error.
            try
            {
                // A null parent means there is nothing to create.
                var parentFolderPath = relativeName.Parent();
                if (parentFolderPath == null)
                    return;

                // An empty parent means the item sits directly in the current folder, so that
                // folder itself is created.
                if (parentFolderPath.ToString().Length == 0)
                {
                    if (!CurrentDirectoryInfo.Exists)
                        CurrentDirectoryInfo.Create();
                    return;
                }

                var parentFolderInfo = DirectoryInfoFor(GetPhysicalPath(parentFolderPath));
                if (!parentFolderInfo.Exists)
                    parentFolderInfo.Create();
            }
            catch
            {
            }
        }
    }
}
