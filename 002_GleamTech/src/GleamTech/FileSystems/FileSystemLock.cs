using System;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// A lock held on a file system item until it is disposed; releasing happens once.
    /// </summary>
    public abstract class FileSystemLock : IDisposable
    {
        private bool _released;

        protected abstract void OnReleaseLock();

        public void Dispose()
        {
            if (_released)
                return;

            _released = true;
            OnReleaseLock();
        }
    }
}
