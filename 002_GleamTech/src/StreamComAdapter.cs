/*
 * Forwards each supported IStream call straight to one wrapped Stream, translating seek origins
 * and writing out-values through caller pointers, which are skipped when null. A clone wraps the
 * same Stream object, so the original and its clones share one position, and disposing any of them
 * disposes that Stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

/// <summary>
/// Presents a .NET stream to COM as IStream; only read, write, seek, stat, resize, clone and
/// commit (a flush, as the stream is direct-mode) are supported.
/// </summary>
internal class StreamComAdapter : IDisposable, IStream
{
    private readonly Stream stream;

    public StreamComAdapter(Stream stream)
    {
        this.stream = stream;
    }

    public void Read(byte[] buffer, int bufferSize, IntPtr bytesReadPtr)
    {
        // Stream.Read may return fewer bytes than were asked for, so the actual count is reported.
        var bytesRead = stream.Read(buffer, 0, bufferSize);
        if (bytesReadPtr != IntPtr.Zero)
            Marshal.WriteInt32(bytesReadPtr, bytesRead);
    }

    public void Write(byte[] buffer, int bufferSize, IntPtr bytesWrittenPtr)
    {
        stream.Write(buffer, 0, bufferSize);
        if (bytesWrittenPtr != IntPtr.Zero)
            Marshal.WriteInt32(bytesWrittenPtr, bufferSize);
    }

    public void Seek(long offset, int origin, IntPtr newPositionPtr)
    {
        SeekOrigin seekOrigin;
        // Only the three COM seek origins 0, 1 and 2 are accepted; any other value throws.
        switch (origin)
        {
            case StreamConstants.SeekOriginBegin:
                seekOrigin = SeekOrigin.Begin;
                break;
            case StreamConstants.SeekOriginCurrent:
                seekOrigin = SeekOrigin.Current;
                break;
            case StreamConstants.SeekOriginEnd:
                seekOrigin = SeekOrigin.End;
                break;
            default:
                throw new ArgumentOutOfRangeException("origin");
        }

        var newPosition = stream.Seek(offset, seekOrigin);
        if (newPositionPtr != IntPtr.Zero)
            Marshal.WriteInt64(newPositionPtr, newPosition);
    }

    public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG streamStats, int grfStatFlag)
    {
        streamStats = new System.Runtime.InteropServices.ComTypes.STATSTG
        {
            type = 2,
            cbSize = stream.Length
        };

        // Access is checked from widest down. Because AccessRead is 0, a read-only stream leaves
        // grfMode at 0, and a stream that can neither read nor write throws IOException.
        if (stream.CanRead && stream.CanWrite)
        {
            streamStats.grfMode |= StreamConstants.AccessReadWrite;
            return;
        }

        if (stream.CanRead)
        {
            streamStats.grfMode |= StreamConstants.AccessRead;
            return;
        }

        if (stream.CanWrite)
        {
            streamStats.grfMode |= StreamConstants.AccessWrite;
            return;
        }

        throw new IOException();
    }

    public void SetSize(long newSize)
    {
        stream.SetLength(newSize);
    }

    public void Clone(out IStream streamCopy)
    {
        streamCopy = new StreamComAdapter(stream);
    }

    public void Commit(int flags)
    {
        // The commit flags are ignored; a flush is the only commit step.
        stream.Flush();
    }

    public void CopyTo(IStream targetStream, long bufferSize, IntPtr buffer, IntPtr bytesWrittenPtr)
    {
        // COM interop turns these exceptions into failure HRESULTs for the caller.
        throw new NotSupportedException();
    }

    public void LockRegion(long offset, long byteCount, int lockType)
    {
        throw new NotSupportedException();
    }

    public void Revert()
    {
        throw new NotSupportedException();
    }

    public void UnlockRegion(long offset, long byteCount, int lockType)
    {
        throw new NotSupportedException();
    }

    public void Dispose()
    {
        stream.Dispose();
    }

    /// <summary>
    /// These are the values COM defines for seek origins and storage access modes.
    /// </summary>
    private static class StreamConstants
    {
        public const int SeekOriginEnd = 2;
        public const int SeekOriginBegin = 0;
        public const int SeekOriginCurrent = 1;
        public const int StreamEndSeek = 2;
        public const int AccessRead = 0;
        public const int AccessWrite = 1;
        public const int AccessReadWrite = 2;
    }
}
