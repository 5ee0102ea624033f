namespace TransferLibrary
{
    /// <summary>
    /// Transfer type - upload or download - affects only displayed symbol and transfer's behavior after it's successfully completed (upload creates download link - the behavior is done in external callback directly in Form1 or mainwindow)
    /// </summary>
    public enum FileTransferType
    {
        /// <summary>
        /// Download and upload differ only in the shown symbol and what happens after completion.
        /// </summary>
        Download,
        Upload
    }
}
