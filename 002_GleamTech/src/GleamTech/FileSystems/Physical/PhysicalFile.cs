/*
 * A file entry on disk whose Size is the length read from the wrapped file info.
 */
namespace GleamTech.FileSystems.Physical
{
    public class PhysicalFile : PhysicalEntry, IFile
    {
        internal readonly IFileInfo _fileInfo;

        public PhysicalFile(IFileInfo fileInfo, string basePath)
            : base(fileInfo, basePath)
        {
            _fileInfo = fileInfo;
        }

        public long Size => _fileInfo.Length;
    }
}
