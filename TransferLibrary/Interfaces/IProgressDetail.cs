namespace TransferLibrary.Interfaces
{
    /// <summary>
    /// Per-part progress; Completed is measured against Weight, so parts of different sizes can be
    /// combined.
    /// </summary>
    public interface IProgressDetail
    {
        /// <summary>
        /// Part's size
        /// </summary>
        long Weight { get; }
        /// <summary>
        /// Transfer percentage (in link part weight)
        /// </summary>
        double Completed { get; }
        /// <summary>
        /// Transfer part state
        /// </summary>
        FileTransferPartState State { get; }
    }
}
