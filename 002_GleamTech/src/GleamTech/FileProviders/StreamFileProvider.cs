using System;
using System.IO;
using GleamTech.IO;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// A file held in a stream. Each OpenRead or OpenWrite hands out the same stream without giving
    /// it away: disposing what was handed out leaves the stream open and, with RewindAfterRead or
    /// RewindAfterWrite, seeks it back to the start. The provider disposes the stream only when it
    /// owns it.
    /// </summary>
    public class StreamFileProvider : FileProvider, IDisposable
    {
        private readonly Stream _stream;
        private readonly DateTime? _dateModified;

        public StreamFileProvider(string file, Stream stream, DateTime? dateModified = null)
        {
            File = file;
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _dateModified = dateModified;
        }

        public bool RewindAfterRead { get; set; } = true;

        public bool RewindAfterWrite { get; set; } = true;

        public bool OwnsStream { get; set; }

        public override bool CanSerialize => false;

        public override FileProviderInfo GetInfo()
        {
            return new FileProviderInfo(new BackSlashPath(File).FileName, _stream.CanSeek ? _stream.Length : (long?)null, _dateModified);
        }

        public override Stream OpenRead()
        {
            return new DisposeCallbackStream(new KeepOpenStream(_stream), null, () => Rewind(RewindAfterRead));
        }

        public override Stream OpenWrite()
        {
            return new DisposeCallbackStream(new KeepOpenStream(_stream), null, () =>
            {
                _stream.Flush();
                Rewind(RewindAfterWrite);
            });
        }

        public void Dispose()
        {
            if (OwnsStream)
                _stream.Dispose();
        }

        private void Rewind(bool rewind)
        {
            if (rewind && _stream.CanSeek)
                _stream.Position = 0;
        }

        /// <summary>
        /// Disposing does not close the shared stream.
        /// </summary>
        private sealed class KeepOpenStream : Stream
        {
            private readonly Stream _stream;

            public KeepOpenStream(Stream stream) => _stream = stream;

            public override bool CanRead => _stream.CanRead;
            public override bool CanSeek => _stream.CanSeek;
            public override bool CanWrite => _stream.CanWrite;
            public override long Length => _stream.Length;
            public override long Position { get => _stream.Position; set => _stream.Position = value; }
            public override void Flush() => _stream.Flush();
            public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
            public override void SetLength(long value) => _stream.SetLength(value);
            public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        }
    }
}
