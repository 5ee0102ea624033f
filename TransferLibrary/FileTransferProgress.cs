/*
 * Reports one part's state and byte counts, and exposes them to IProgressDetail as a weight and a
 * fraction.
 */
namespace TransferLibrary
{
    using TransferLibrary.Interfaces;

    public struct FileTransferProgress : IProgressDetail
    {
        public FileTransferPartState State { get; private set; }
        public long BytesCompleted { get; private set; }
        public long BytesTotal { get; private set; }
        long IProgressDetail.Weight
        {
            get { return BytesTotal; }
        }
        double IProgressDetail.Completed
        {
            // For example, 250 of 1000 bytes gives 0.25. Because this is double division, a
            // BytesTotal of zero gives NaN or infinity instead of throwing.
            get { return (double)BytesCompleted / BytesTotal; }
        }

        public FileTransferProgress(FileTransferPartState state, long totalBytes, long finishedBytes)
            : this()
        {
            State = state;
            BytesCompleted = finishedBytes;
            BytesTotal = totalBytes;
        }

        /// <summary>
        /// The check is true only when the state and both byte counts all match.
        /// </summary>
        public bool Equals(FileTransferProgress other)
        {
            return other.State == State && other.BytesCompleted == BytesCompleted && other.BytesTotal == BytesTotal;
        }
    }
}
