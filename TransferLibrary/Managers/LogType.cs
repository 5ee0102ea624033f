namespace TransferLibrary.Managers
{
    /// <summary>
    /// Compile settings for logging module and options, where to print the logs
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Categories select which logging output a message belongs to.
        /// </summary>
        Gui,
        DataFlow,
        WebServices,
        PartFiles,
        NetworkStream,
        ProcessManagement,
        Debug
    }
}
