/*
 * A virtual folder rooted at a temporary folder's path, where each OpenStream call ignores the
 * file name and wraps a newly created temporary stream.
 */
using GleamTech.IO;

internal class TemporaryFolderFileSystem : VirtualFolder
{
    private readonly TemporaryFolder temporaryFolder;

    public TemporaryFolderFileSystem(TemporaryFolder temporaryFolder) : base((string)temporaryFolder.Path)
    {
        this.temporaryFolder = temporaryFolder;
    }

    protected override VirtualFileEntry OpenStream(SessionContext session, string fileName)
    {
        return new TemporaryFileEntry(temporaryFolder.CreateStream());
    }
}
