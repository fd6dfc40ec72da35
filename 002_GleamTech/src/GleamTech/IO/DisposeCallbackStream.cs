using System;
using System.IO;

namespace GleamTech.IO
{
    /// <summary>
    /// Passes every call to an inner stream; disposing disposes the inner stream and then runs the
    /// callback once, so resources the inner stream depends on can be released after it.
    /// </summary>
    public class DisposeCallbackStream : Stream
    {
        private readonly Stream _innerStream;
        private Action _disposeCallback;

        /// <summary>
        /// The state object is kept for the callback's owner; it is not used here.
        /// </summary>
        public DisposeCallbackStream(Stream innerStream, object state, Action disposeCallback)
        {
            _innerStream = innerStream;
            State = state;
            _disposeCallback = disposeCallback;
        }

        public object State { get; }

        public override bool CanRead => _innerStream.CanRead;
        public override bool CanSeek => _innerStream.CanSeek;
        public override bool CanWrite => _innerStream.CanWrite;
        public override long Length => _innerStream.Length;

        public override long Position
        {
            get => _innerStream.Position;
            set => _innerStream.Position = value;
        }

        public override void Flush() => _innerStream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _innerStream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _innerStream.Seek(offset, origin);
        public override void SetLength(long value) => _innerStream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => _innerStream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _innerStream.Dispose();
                var callback = _disposeCallback;
                _disposeCallback = null;
                callback?.Invoke();
            }

            base.Dispose(disposing);
        }
    }
}
