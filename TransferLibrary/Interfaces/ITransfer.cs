namespace TransferLibrary.Interfaces
{
    using System;
    using TransferLibrary.Managers;

    /// <summary>
    /// Basic transfer interface
    /// </summary>
    public interface ITransfer
    {
        /// <summary>
        /// State the Transfer is desired to be (running, stopped, completed, removed)
        /// </summary>
        FileTransferDesiredState DesiredState { get; set; }

        /// <summary>
        /// Server key of the transfer
        /// </summary>
        ServerFileKey ServerKey { get; }

        /// <summary>
        /// Total size
        /// </summary>
        long? BytesTotal { get; }

        /// <summary>
        /// Completed size
        /// </summary>
        long BytesCompleted { get; }

        /// <summary>
        /// Transfer type
        /// </summary>
        FileTransferType Type { get; }

        /// <summary>
        /// User's transfer priority
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// Local file (on server's HDD) path
        /// </summary>
        string LocalPath { get; }

        /// <summary>
        /// Download url (for upload)
        /// </summary>
        string ServerUrl { get; }

        /// <summary>
        /// Desired transfer part count
        /// </summary>
        int DesiredPartCount { get; }

        /// <summary>
        /// Gets the snapshot of the transfer status, that should not change in time (clone)
        /// </summary>
        /// <returns>Current transfer status snapshot</returns>
        IProgress GetProgress();

        /// <summary>
        /// Gets last transfer error (only for GUI model)
        /// </summary>
        /// <returns></returns>
        Error GetLastError();

        /// <summary>
        /// Estimated transfer remaining time
        /// </summary>
        /// <returns>Solwest part's remaing time or null</returns>
        TimeSpan? EstimateRemainingTime();

        /// <summary>
        /// Gets current total transfer speed
        /// </summary>
        long TotalSpeed { get; }

        /// <summary>
        /// Number of active transfer parts
        /// </summary>
        int PartCount { get; }

        /// <summary>
        /// Average Speed - only if TotalSpeed is valid
        /// </summary>
        double? GetAverageSpeed();

        /// <summary>
        /// Stops the transfer with needed exception
        /// It should be called only by transfer's code itself
        /// </summary>
        void StopOnError(Exception exception);

    }
}
