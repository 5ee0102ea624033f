namespace TransferLibrary.Managers
{
    using System;

    /// <summary>
    /// Type of the exception used for transfer library
    /// </summary>
    public enum TransferExceptionType
    {
        /// <summary>
        /// Used for PartFile - the part is not from current transfer
        /// </summary>
        PartIsFromOtherTransfer,
        /// <summary>
        /// Used for PartFile - the part is naewer than the expected version (from update)
        /// </summary>
        PartIsFromNewerVersion,
        /// <summary>
        /// Used for PartFile - invalid header value (signature)
        /// </summary>
        InvalidSignature,
        /// <summary>
        /// Used for PartFile - General header errro 
        /// </summary>
        InvalidHeader,
        /// <summary>
        /// Used for PartFile - the total size info is different in parts (header.StreamLengthTotal field)
        /// </summary>
        InconsistentTotalSizeInfo,
        /// <summary>
        /// Transfered file size is ready, but the response stream doesn't end
        /// </summary>
        UnexpectedEndOfFile
    }
}
