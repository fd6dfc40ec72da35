/*
 * A file entry over a TemporaryFileStream, named after the stream's file. ScheduleDelete only sets
 * a flag, while Delete runs the base deletion, disposes the temporary stream and clears the flag.
 */
using System.IO;
using GleamTech.IO;

internal class TemporaryFileEntry : StreamFileEntry
{
    private readonly TemporaryFileStream temporaryFileStream;
    private bool deleteScheduled;

    public TemporaryFileEntry(TemporaryFileStream temporaryFileStream)
        : base(temporaryFileStream, Path.GetFileName(temporaryFileStream.Name))
    {
        this.temporaryFileStream = temporaryFileStream;
    }

    protected override bool IsDeleteScheduled
    {
        get { return deleteScheduled; }
    }

    protected override void ScheduleDelete(SessionContext session)
    {
        deleteScheduled = true;
    }

    protected override void Delete(SessionContext session)
    {
        base.DoDelete(session);
        temporaryFileStream.Dispose();
        deleteScheduled = false;
    }
}
