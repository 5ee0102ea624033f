namespace TransferLibrary
{
    /// <summary>
    /// State the transfer should eventually reach
    /// </summary>
    public enum FileTransferDesiredState
    {
        /// <summary>
        /// Transfer is desired to be stopped
        /// </summary>
        Stop = 0,
        /// <summary>
        /// Transfer is desired to be running
        /// </summary>
        Run = 1,
        /// <summary>
        /// Transfer is desired to be completed
        /// </summary>
        Completed = 2,
        /// <summary>
        /// Transfer is desired to be removed
        /// </summary>
        Remove = 3
    }
}
