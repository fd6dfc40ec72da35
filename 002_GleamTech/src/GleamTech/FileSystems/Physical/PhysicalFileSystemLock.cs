/*
 * Keeps a lock file's FileStream open for the lock's lifetime and disposes it when the lock is
 * released.
 */
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    public class PhysicalFileSystemLock : FileSystemLock
    {
        private readonly FileStream _fileStream;

        public PhysicalFileSystemLock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }

        protected override void OnReleaseLock()
        {
            _fileStream.Dispose();
        }
    }
}
