namespace TransferLibrary.Interfaces
{
    using System;

    /// <summary>
    /// A snapshot of a transfer's status; GetDetails returns one entry per part, and Error is set
    /// only for uploads.
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Gets current transfer state
        /// </summary>
        string State { get; }

        /// <summary>
        /// Transfer error - Only for Upload currently, this is the XmlReportedError exception
        /// </summary>
        Error Error { get; }

        /// <summary>
        /// Transfer's parts count
        /// </summary>
        /// <returns>Live array of transfer details</returns>
        IProgressDetail[] GetDetails();
    }
}
