namespace TransferLibrary
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Wraps another stream and raises BeforeRead / BeforeWrite before each transfer, with the
    /// requested byte count and the current position. Everything else passes through.
    /// </summary>
    public class WatchedStream : Stream
    {
        private readonly Stream innerStream;
        // Bytes moved so far; it stands in for Position when the inner stream cannot seek.
        private long transferred;
        // The thread running this stream's reads, and the read begun from a callback on it.
        private Thread readThread;
        private Task<int> nextRead;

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

        /// <summary>
        /// Runs reads on a thread of their own, as a read may wait long (speed limit, network); a
        /// read begun from a read's callback runs next on the same thread. Stream's own BeginRead
        /// runs them on the pool, where a read begun from the callback stays queued on that pool
        /// thread: each running part would keep a pool thread for good, and the pool's other work
        /// (connecting, checkpoint passes) would wait until the parts ended.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            var read = new Task<int>(s => Read(buffer, offset, count), state);
            if (callback != null) read.ContinueWith(t => callback(t), TaskContinuationOptions.ExecuteSynchronously);
            if (Thread.CurrentThread == readThread)
            {
                nextRead = read;
            }
            else
            {
                new Thread(() =>
                {
                    readThread = Thread.CurrentThread;
                    try
                    {
                        for (var next = read; next != null; next = nextRead)
                        {
                            nextRead = null;
                            next.RunSynchronously();
                        }
                    }
                    catch (TaskSchedulerException e) when (e.InnerException is ThreadAbortException)
                    {
                        // Quitting aborts this thread; the abort comes back through the read's callback.
                    }
                }) { IsBackground = true }.Start();
            }
            return read;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return ((Task<int>)asyncResult).GetAwaiter().GetResult();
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
