namespace TransferLibrary
{
    using System;
    
    public class WatchedStreamTransferArgs : EventArgs
    {
        /// <summary>
        /// Stream position reported alongside the transfer.
        /// </summary>
        public long Position { get; private set; }
        /// <summary>
        /// Number of bytes in this read or write.
        /// </summary>
        public int Bytes { get; private set; }

        public WatchedStreamTransferArgs(int bytes, long pos)
        {
            Bytes = bytes;
            Position = pos;
        }
    }
}
