namespace TransferLibrary.Interfaces
{
    /// <summary>
    /// Download extended interface
    /// </summary>
    public interface ITransferDownload : ITransfer
    {
    }
}
