/*
 * Exposes a .NET Stream to COM callers as an IStream. Reads, writes, seeks, size changes and
 * flushes go to the wrapped stream, and result counts are written through optional native
 * pointers. The adapter owns the stream: Dispose disposes it, and clones share it.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

class ComStreamAdapter : System.IDisposable, IStream
{
    private readonly Stream _stream;

    public ComStreamAdapter(Stream stream)
    {
        _stream = stream;
    }

    public void Read(byte[] buffer, int bufferSize, System.IntPtr bytesReadPtr)
    {
        int bytesRead = _stream.Read(buffer, 0, bufferSize);
        // COM callers may pass a null pointer when they don't need the byte count, and writing it
        // is then skipped.
        if (bytesReadPtr != System.IntPtr.Zero)
            Marshal.WriteInt32(bytesReadPtr, bytesRead);
    }

    public void Write(byte[] buffer, int bufferSize, System.IntPtr bytesWrittenPtr)
    {
        _stream.Write(buffer, 0, bufferSize);
        // Stream.Write either writes the whole buffer or throws, so bufferSize is reported as the
        // count written.
        if (bytesWrittenPtr != System.IntPtr.Zero)
            Marshal.WriteInt32(bytesWrittenPtr, bufferSize);
    }

    public void Seek(long offset, int origin, System.IntPtr newPositionPtr)
    {
        System.IO.SeekOrigin streamOrigin;
        // Maps STREAM_SEEK_SET, CUR and END (0, 1 and 2) to SeekOrigin. Any other value throws
        // ArgumentOutOfRangeException before the stream moves.
        switch (origin)
        {
            case StreamConstants.SeekBegin: 
                streamOrigin = SeekOrigin.Begin;
                break;
            case StreamConstants.SeekCurrent: 
                streamOrigin = SeekOrigin.Current;
                break;
            case StreamConstants.SeekEnd:
                streamOrigin = SeekOrigin.End;
                break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(origin));
        }

        long newPosition = _stream.Seek(offset, streamOrigin);
        if (newPositionPtr != System.IntPtr.Zero)
            Marshal.WriteInt64(newPositionPtr, newPosition);
    }

    public void Stat(out STATSTG streamStats, int grfStatFlag)
    {
        // Type 2 is STGTY_STREAM. No name is filled in, and grfStatFlag is ignored.
        streamStats = new STATSTG
        {
            type = 2,
            cbSize = _stream.Length
        };

        // grfMode follows the STGM values: 2 means read-write, 0 read-only and 1 write-only. A
        // stream that can neither read nor write throws IOException.
        if (_stream.CanRead && _stream.CanWrite)
            streamStats.grfMode |= 2;
        else if (_stream.CanRead)
            streamStats.grfMode |= 0;
        else if (_stream.CanWrite)
            streamStats.grfMode |= 1;
        else
            throw new IOException();
    }

    /// <summary>
    /// Truncates or extends the wrapped stream directly; any stream that doesn't support SetLength
    /// throws from here.
    /// </summary>
    public void SetSize(long newSize)
    {
        _stream.SetLength(newSize);
    }

    public void Clone(out IStream streamCopy)
    {
        // The clone wraps the same Stream object, so the two share a position, and disposing
        // either adapter disposes the stream under both.
        streamCopy = new ComStreamAdapter(_stream);
    }

    public void Commit(int flags)
    {
        // The stream is direct-mode, so Commit only flushes pending writes. Transactions, locking
        // and native CopyTo are not supported; callers get NotSupportedException.
        _stream.Flush();
    }

    public void CopyTo(IStream targetStream, long bufferSize, System.IntPtr buffer, System.IntPtr bytesWrittenPtr)
    {
        throw new System.NotSupportedException();
    }

    public void LockRegion(long offset, long byteCount, int lockType)
    {
        throw new System.NotSupportedException();
    }

    public void Revert()
    {
        throw new System.NotSupportedException();
    }

    public void UnlockRegion(long offset, long byteCount, int lockType)
    {
        throw new System.NotSupportedException();
    }

    public void Dispose()
    {
        // After this call both the adapter and any clones are unusable.
        _stream.Dispose();
    }

    private static class StreamConstants
    {
        public const int SeekEnd = 2;
        public const int SeekBegin = 0;
        public const int SeekCurrent = 1;
        public const int LockExclusive = 2;
        public const int StatusDefault = 0;
        public const int StatusNoName = 1;
        public const int StatusAll = 2;
    }
}
