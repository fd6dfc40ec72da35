namespace GleamTech.IO
{
    using System;
    using System.IO;

    /// <summary>
    /// Represents a disposable file in the file system.
    /// </summary>
    public class TemporaryFile : IDisposable
    {
        /// <summary>
        /// The context from TemporaryFolder is kept for the file's lifetime and released after the
        /// delete.
        /// </summary>
        private readonly IDisposable systemTemporaryPathContext;

        /// <summary>
        /// Only TemporaryFolder creates these. The context may be null.
        /// </summary>
        internal TemporaryFile(string path, IDisposable systemTemporaryPathContext)
        {
            this.FileInfo = new FileInfo(path);
            this.systemTemporaryPathContext = systemTemporaryPathContext;
        }


        /// <summary>
        /// Gets a <see cref="FileInfo"/> representing this file.
        /// </summary>
        public FileInfo FileInfo { get; }


        /// <summary>
        /// Deletes the file after it's no longer being used.
        /// </summary>
        public void Dispose()
        {
            // Delete failures are swallowed so Dispose never throws. The file may remain on disk.
            try
            {
                // Refresh is needed because FileInfo caches Exists from when it was first read.
                FileInfo.Refresh();
                if (FileInfo.Exists)
                    FileInfo.Delete();
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs even if the delete throws, so the reverted impersonation is always
                // restored.
                systemTemporaryPathContext?.Dispose();
            }
        }
    }
}
