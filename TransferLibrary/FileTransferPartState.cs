namespace TransferLibrary
{
    using System;

    /// <summary>
    /// Current state of a transfer part
    /// </summary>
    public enum FileTransferPartState
    {
        /// <summary>
        /// The transfer thread is still starting (the GetStreamRequest is still active)
        /// </summary>
        Starting = 0,

        /// <summary>
        /// The transfer thread is reading/writing
        /// </summary>
        Progress = 1,

        /// <summary>
        /// Transfer part is stopped before it's finished (if <see cref="FileTransferProgress.IsAutoRetry"/> is true, it will try again soon)
        /// </summary>
        Stopped = 2,

        /// <summary>
        /// Transfer part is successfully finished
        /// </summary>
        Finished = 3,
    }
}
