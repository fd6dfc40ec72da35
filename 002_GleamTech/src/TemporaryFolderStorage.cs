/*
 * Storage rooted at a temporary folder's path. Each OpenFile call ignores the requested name and
 * returns an entry over a new stream from that folder.
 */
using GleamTech.FileSystem;
using GleamTech.IO;

internal class TemporaryFolderStorage : _Ze
{
    private readonly TemporaryFolder temporaryFolder;
    public TemporaryFolderStorage(TemporaryFolder temporaryFolder)
        : base(temporaryFolder.Path)
    {
        this.temporaryFolder = temporaryFolder;
    }

    protected override _0G OpenFile(_NF session, string fileName)
    {
        return new TemporaryFileEntry(temporaryFolder.CreateStream());
    }
}
