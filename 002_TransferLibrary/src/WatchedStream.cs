namespace TransferLibrary
{
    using System;
    using System.IO;

    /// <summary>
    /// Wraps another stream and raises BeforeRead / BeforeWrite before each transfer, with the
    /// requested byte count and the current position. Everything else passes through.
    /// </summary>
    public class WatchedStream : Stream
    {
        private readonly Stream innerStream;
        // Bytes moved so far; it stands in for Position when the inner stream cannot seek.
        private long transferred;

        public event EventHandler<WatchedStreamTransferArgs> BeforeRead;
        public event EventHandler<WatchedStreamTransferArgs> BeforeWrite;

        public WatchedStream(Stream innerStream)
        {
            if (innerStream == null) throw new ArgumentNullException("innerStream");
            this.innerStream = innerStream;
        }

        public Stream InnerStream
        {
            get { return innerStream; }
        }

        public override bool CanRead
        {
            get { return innerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return innerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return innerStream.CanWrite; }
        }

        public override bool CanTimeout
        {
            get { return innerStream.CanTimeout; }
        }

        public override int ReadTimeout
        {
            get { return innerStream.ReadTimeout; }
            set { innerStream.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return innerStream.WriteTimeout; }
            set { innerStream.WriteTimeout = value; }
        }

        public override long Length
        {
            get { return innerStream.Length; }
        }

        public override long Position
        {
            get { return innerStream.Position; }
            set { innerStream.Position = value; }
        }

        /// <summary>
        /// The position reported in the events: the inner position when it can seek, otherwise the
        /// bytes read and written through this wrapper.
        /// </summary>
        private long EventPosition
        {
            get { return innerStream.CanSeek ? innerStream.Position : transferred; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Raised before the data moves, so a handler that blocks (speed limit) delays it.
            var handler = BeforeRead;
            if (handler != null) handler(this, new WatchedStreamTransferArgs(count, EventPosition));

            int read = innerStream.Read(buffer, offset, count);
            if (read > 0) transferred += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var handler = BeforeWrite;
            if (handler != null) handler(this, new WatchedStreamTransferArgs(count, EventPosition));

            innerStream.Write(buffer, offset, count);
            transferred += count;
        }

        public override void Flush()
        {
            innerStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            innerStream.SetLength(value);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing) innerStream.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
