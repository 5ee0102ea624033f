namespace TransferLibrary
{
    /// <summary>
    /// Interface designed for automatic transfer retry
    /// </summary>
    public interface IPermanentException
    {
        /// <summary>
        /// True, if the exception doesn't hold any information
        /// </summary>
        bool IsPermanent { get; }
    }
}
