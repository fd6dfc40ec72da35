/*
 * Adapts temporary-file types to session stream and folder base classes. TemporaryFolderStorage
 * backs each session file with a stream from its TemporaryFolder, wrapped so that deletion
 * disposes that stream; SwappableStream lets the stream under its base be replaced later.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GleamTech.IO;

internal static class SessionStateProbe
{
  static SessionStateProbe()
  {
    Console.WriteLine(typeof(Microsoft.Web.Redis.RedisSessionStateProvider));
  }
}

internal class SwappableStream : SessionStreamBase
{
  private Stream _stream;
  /// <summary>
  /// The first non-public instance field that SessionStreamBase declares with type Stream; First
  /// throws when this type initializes if there is none.
  /// </summary>
  private static readonly FieldInfo _streamField = 
    typeof(SessionStreamBase).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
      .First(f => f.FieldType == typeof(Stream));
  
  public SwappableStream(Stream stream) : base(stream)
  {
    CurrentStream = stream;
  }

  public Stream CurrentStream
  {
    get => _stream;
    private set
    {
      _stream = value;
    }
  }

  public void ReplaceStream(Stream stream)
  {
    CurrentStream = stream;
    // Setting both the local copy and the base's field keeps CurrentStream and the base class on
    // the same stream.
    _streamField.SetValue(this, stream);
  }
}

internal class TemporaryFolderStorage : LocalTempFolder
{
  private readonly TemporaryFolder _temporaryFolder;

  public TemporaryFolderStorage(TemporaryFolder temporaryFolder) : 
    base(temporaryFolder.Path)
  {
    _temporaryFolder = temporaryFolder;
  }

  protected override FileSystemFile CreateSessionStream(SessionContext session, string fileName)
  {
    return new TemporaryStreamWrapper(_temporaryFolder.CreateStream());
  }
}

internal class TemporaryStreamWrapper : SessionStreamBase
{
  private readonly TemporaryFileStream _temporaryFileStream;
  private bool _open;

  /// <summary>
  /// The name passed to the base is the file-name part of the temporary stream's path.
  /// </summary>
  public TemporaryStreamWrapper(
    TemporaryFileStream temporaryFileStream) : base(temporaryFileStream, System.IO.Path.GetFileName(temporaryFileStream.Name))
  {
    _temporaryFileStream = temporaryFileStream;
  }

  protected override bool IsDeleted()
  {
    return _open;
  }

  protected override void MarkDeleted(SessionContext session)
  {
    _open = true;
  }

  /// <summary>
  /// Runs the base deletion first, then disposes the temporary stream and clears the flag that
  /// MarkDeleted set.
  /// </summary>
  protected override void DeleteFileSession(SessionContext session)
  {
    base.DoDelete(session);
    _temporaryFileStream.Dispose();
    _open = false;
  }
}
