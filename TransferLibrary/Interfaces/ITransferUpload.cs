namespace TransferLibrary.Interfaces
{
    /// <summary>
    /// Upload extended interface
    /// </summary>
    public interface ITransferUpload : ITransfer
    {
        /// <summary>
        /// Download link to share (result of upload)
        /// </summary>
        string DownloadUrl { get; }

        /// <summary>
        /// User's description 
        /// </summary>
        string Description { get; }
    }
}
