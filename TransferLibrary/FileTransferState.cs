namespace TransferLibrary
{
    using System;

    /// <summary>
    /// Current state of the transfer, usually is not used, since after transfer is stopped, it is removed
    /// </summary>
    public enum FileTransferState
    {
        /// <summary>
        /// Transfer not yet started (usually not visible)
        /// </summary>
        NotStarted = 0,
        /// <summary>
        /// Transfer is queued
        /// </summary>
        Queued = 1,
        /// <summary>
        /// Transfer is starting (all transfer parts are in FileTransferPartState.Starting)
        /// </summary>
        Starting = 2,
        /// <summary>
        /// Transfer is running (all transfer parts are in FileTransferPartState.Progress or Finished)
        /// </summary>
        Progress = 3,
        /// <summary>
        /// Transfer is stopping (waiting to stop all transfer parts)
        /// </summary>
        Stopping = 4,
        /// <summary>
        /// Transfer is stopped (all transfer parts are in FileTransferPartState.Stopped or Finished, but not all of them are finished)
        /// </summary>
        Stopped = 5,
        /// <summary>
        /// Transfer is completing (waiting for all parts to complete)
        /// </summary>
        Completing = 6,
        /// <summary>
        /// Transfer is completed (all parts are in FileTransferPartState.Finished)
        /// </summary>
        Completed = 7,
        /// <summary>
        /// Transfer is successfully finished (transfer itself completed all needed post-actions - applies to upload)
        /// </summary>
        Finished = 8,
        /// <summary>
        /// Transfer is in unknown state, used only as initial value
        /// </summary>
        Unknown = 9
    }
}
