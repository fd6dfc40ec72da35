namespace GleamTech.IO
{
    using System.IO;

    /// <summary>
    /// Represents a disposable file stream in the file system.
    /// </summary>
    public class TemporaryFileStream : FileStream
    {
        /// <summary>
        /// FileMode.Create truncates an existing file, and DeleteOnClose removes the file when the
        /// stream closes. Other readers may open it meanwhile.
        /// </summary>
        internal TemporaryFileStream(string path) : base(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose)
        {
        }
    }
}
