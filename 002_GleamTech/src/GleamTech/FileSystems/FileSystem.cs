/*
 * Wraps a storage back-end behind one API that keeps a current folder and turns caller paths into
 * back-end calls. Each public method passes through to a protected abstract Do* member, and names
 * are resolved against CurrentPath where needed. CurrentDisplayPath follows the same folder moves,
 * so it always mirrors CurrentPath under the shown name. ChangeFolder updates both paths together,
 * so every later call acts on the new folder. Copy and move between file systems go straight to
 * the back-end when CanCopyOrMoveFileTo allows it, and otherwise the data is streamed; a move
 * deletes the source only after the copy has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.IO;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// Access to the items under a Location, relative to a current folder. Public calls take paths
    /// relative to the current folder and pass them to the Do* members that a back-end implements.
    /// Errors name paths under the display path, so the real location is not shown.
    /// </summary>
    public abstract class FileSystem : IDisposable
    {
        /// <summary>
        /// The state object is kept for the back-end; it is not used here.
        /// </summary>
        protected FileSystem(Location location, string displayPath, object state)
        {
            Location = location;
            State = state;
            // ResolveInitialPath is virtual and is called from this constructor, so an override
            // runs before the derived constructor body and can only rely on the location passed
            // in, not on fields the subclass sets.
            CurrentPath = ResolveInitialPath(location);
            // A null display path becomes empty, so ChangeFolder always has a base to append to.
            CurrentDisplayPath = new BackSlashPath(displayPath ?? string.Empty);
        }

        public Location Location { get; }

        protected object State { get; }

        protected BackSlashPath CurrentPath { get; private set; }

        protected BackSlashPath CurrentDisplayPath { get; private set; }

        protected virtual BackSlashPath ResolveInitialPath(Location location)
        {
            // A location with no Path starts at the root, the empty path.
            return new BackSlashPath(location.Path ?? string.Empty);
        }

        protected BackSlashPath GetPath(BackSlashPath relativeName)
        {
            // An empty name means the current folder itself, so Append is never called with an
            // empty name.
            return relativeName.ToString().Length == 0 ? CurrentPath : CurrentPath.Append(relativeName);
        }

        public void ChangeFolder(BackSlashPath folderRelativeName)
        {
            // Both paths are updated before OnChangeFolder runs, so the back-end sees the new
            // folder when it is told. The display path takes the same relative name, which keeps
            // it in step with CurrentPath; nothing here checks that the folder exists.
            CurrentPath = GetPath(folderRelativeName);
            CurrentDisplayPath = CurrentDisplayPath.Append(folderRelativeName);
            OnChangeFolder(folderRelativeName);
        }

        public bool Exists() => DoExists();

        public void Create() => DoCreate();

        /// <summary>
        /// A null search folder becomes BackSlashPath.Empty, which GetPath treats as the current
        /// folder itself; the same holds for GetFiles and GetFolders.
        /// </summary>
        public IEnumerable<IEntry> GetEntries(FolderSearchOption searchOption = FolderSearchOption.TopOnly, BackSlashPath searchFolderRelativeName = null, string searchPattern = "*")
            => DoGetEntries(searchOption, searchFolderRelativeName ?? BackSlashPath.Empty, searchPattern);

        public IEnumerable<IFile> GetFiles(FolderSearchOption searchOption = FolderSearchOption.TopOnly, BackSlashPath searchFolderRelativeName = null, string searchPattern = "*")
            => DoGetFiles(searchOption, searchFolderRelativeName ?? BackSlashPath.Empty, searchPattern);

        public IEnumerable<IFolder> GetFolders(FolderSearchOption searchOption = FolderSearchOption.TopOnly, BackSlashPath searchFolderRelativeName = null, string searchPattern = "*")
            => DoGetFolders(searchOption, searchFolderRelativeName ?? BackSlashPath.Empty, searchPattern);

        public IFile GetFile(BackSlashPath relativeName, bool throwIfNotExists = true) => DoGetFile(relativeName, throwIfNotExists);

        public IFolder GetFolder(BackSlashPath relativeName, bool throwIfNotExists = true) => DoGetFolder(relativeName, throwIfNotExists);

        public bool FileExists(BackSlashPath relativeName) => DoFileExists(relativeName);

        public bool FolderExists(BackSlashPath relativeName) => DoFolderExists(relativeName);

        /// <summary>
        /// The file is looked up through GetFile with throwIfNotExists left at true, so a missing
        /// file fails there, before DoOpenFile is reached.
        /// </summary>
        public Stream OpenFile(BackSlashPath relativeName, FileAccessOption fileAccess) => DoOpenFile(GetFile(relativeName), fileAccess);

        /// <summary>
        /// Unlike OpenFile, the name goes to the back-end without a lookup, since the file need not
        /// exist yet.
        /// </summary>
        public Stream CreateFile(BackSlashPath relativeName) => DoCreateFile(relativeName);

        public FileSystemLock CreateLock(BackSlashPath relativeName) => DoCreateLock(relativeName);

        public void CreateFolder(BackSlashPath relativeName) => DoCreateFolder(relativeName);

        /// <summary>
        /// The item keeps its folder; newName is a name, not a path.
        /// </summary>
        public void RenameFile(BackSlashPath relativeName, string newName) => DoRenameFile(GetFile(relativeName), relativeName.Parent().Append(newName));

        /// <summary>
        /// As with RenameFile, the target is the old path's parent plus newName, so "docs\old"
        /// renamed to "new" becomes "docs\new". The folder is looked up first, so a missing folder
        /// fails before the back-end is called.
        /// </summary>
        public void RenameFolder(BackSlashPath relativeName, string newName) => DoRenameFolder(GetFolder(relativeName), relativeName.Parent().Append(newName));

        /// <summary>
        /// A back-end that cannot copy to the target directly has the data copied through streams.
        /// </summary>
        public void CopyFile(BackSlashPath relativeName, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            // The source is looked up before a route is chosen, so a missing file fails before
            // anything is written to the target.
            var file = GetFile(relativeName);
            // The back-end decides per target file system; false means the data is read and
            // written here through streams.
            if (CanCopyOrMoveFileTo(targetFileSystem))
                DoCopyFile(file, targetFileSystem, targetRelativeName);
            else
                CopyThroughStreams(file, targetFileSystem, targetRelativeName);
        }

        public void MoveFile(BackSlashPath relativeName, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            var file = GetFile(relativeName);
            if (CanCopyOrMoveFileTo(targetFileSystem))
                DoMoveFile(file, targetFileSystem, targetRelativeName);
            else
            {
                // The source is deleted only after CopyThroughStreams returns, so if the copy
                // throws, the source file is left in place.
                CopyThroughStreams(file, targetFileSystem, targetRelativeName);
                DoDeleteFile(file);
            }
        }

        public void DeleteFile(BackSlashPath relativeName) => DoDeleteFile(GetFile(relativeName));

        public void DeleteFolder(BackSlashPath relativeName) => DoDeleteFolder(GetFolder(relativeName));

        public void Dispose()
        {
            // All cleanup is handed to the back-end's DoDispose.
            DoDispose();
        }

        private void CopyThroughStreams(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName)
        {
            // Both streams are closed by the using blocks even when the copy fails. The target
            // stream comes from the target's own DoCreateFile, so targetRelativeName is taken
            // relative to the target's current folder.
            using (var source = DoOpenFile(file, FileAccessOption.Read))
            using (var target = targetFileSystem.DoCreateFile(targetRelativeName))
                source.CopyTo(target);
        }

        /// <summary>
        /// Called by ChangeFolder after CurrentPath and CurrentDisplayPath already hold the new
        /// folder.
        /// </summary>
        protected abstract void OnChangeFolder(BackSlashPath folderRelativeName);
        protected abstract bool DoExists();
        protected abstract void DoCreate();
        protected abstract IEnumerable<IEntry> DoGetEntries(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern);
        protected abstract IEnumerable<IFile> DoGetFiles(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern);
        protected abstract IEnumerable<IFolder> DoGetFolders(FolderSearchOption searchOption, BackSlashPath searchFolderRelativeName, string searchPattern);
        protected abstract IFile DoGetFile(BackSlashPath relativeName, bool throwIfNotExists);
        protected abstract IFolder DoGetFolder(BackSlashPath relativeName, bool throwIfNotExists);
        protected abstract bool DoFileExists(BackSlashPath relativeName);
        protected abstract bool DoFolderExists(BackSlashPath relativeName);
        protected abstract Stream DoOpenFile(IFile file, FileAccessOption fileAccess);
        protected abstract Stream DoCreateFile(BackSlashPath relativeName);
        protected abstract FileSystemLock DoCreateLock(BackSlashPath relativeName);
        protected abstract void DoCreateFolder(BackSlashPath relativeName);
        protected abstract void DoRenameFile(IFile file, BackSlashPath newRelativeName);
        protected abstract void DoRenameFolder(IFolder folder, BackSlashPath newRelativeName);
        /// <summary>
        /// Tells CopyFile and MoveFile whether DoCopyFile and DoMoveFile can reach the target
        /// directly; on false they fall back to streams.
        /// </summary>
        protected abstract bool CanCopyOrMoveFileTo(FileSystem targetFileSystem);
        protected abstract bool CanCopyOrMoveFolderTo(FileSystem targetFileSystem);
        protected abstract void DoCopyFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName);
        protected abstract void DoCopyFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName);
        protected abstract void DoMoveFile(IFile file, FileSystem targetFileSystem, BackSlashPath targetRelativeName);
        protected abstract void DoMoveFolder(IFolder folder, FileSystem targetFileSystem, BackSlashPath targetRelativeName);
        protected abstract void DoDeleteFile(IFile file);
        protected abstract void DoDeleteFolder(IFolder folder);
        protected abstract void DoDispose();
    }
}
