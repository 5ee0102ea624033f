namespace TransferLibrary
{
    using System.IO;

    /// <summary>
    /// XML file contents error - optional
    /// </summary>
    public enum TransferErrorReason
    {
        /// <summary>
        /// File unavailable - for example, AutoRemove already sent the file, but not yet removed from database (or another reason)
        /// </summary>
        FileUnavalilable = 112,
        /// <summary>
        /// Other reason - we should not know this
        /// </summary>
        Other = 0
    }
}
