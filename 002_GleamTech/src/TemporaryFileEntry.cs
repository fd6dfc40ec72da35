/*
 * Entry backed by a temporary file stream and named after that stream's file name. Deletion only
 * sets a flag until the stream is released; release then runs the base DoDelete, disposes the
 * stream and clears the flag.
 */
using System.IO;

using GleamTech.FileSystem;
using GleamTech.IO;

internal class TemporaryFileEntry : _BE
{
	private readonly TemporaryFileStream temporaryFileStream;
	private bool deleted;
	
	public TemporaryFileEntry(TemporaryFileStream temporaryFileStream) : base(temporaryFileStream, Path.GetFileName(temporaryFileStream.Name))
	{
		this.temporaryFileStream = temporaryFileStream;
	}

	protected override  bool IsDeleted()
	{
		return this.deleted;
	}

	protected override  void MarkDeleted(_NF session)
	{
			this.deleted = true;
	}
	
	protected override  void ReleaseStream(_NF session)
	{
		base.DoDelete(session);

		this.temporaryFileStream.Dispose();
		this.deleted = false;
	}
}
