namespace TransferLibrary
{
    using System;

    /// <summary>
    /// Type of the time-limited exception for the resume request 
    /// (GUI uses it to automatically retry partial download until complete download failure) (see: transfer part automatically retry)
    /// </summary>
    public enum KnownExceptionReason
    {
        /// <summary>
        /// Bytes mismatched the expected byte number
        /// </summary>
        ProtocolViolation,
        /// <summary>
        /// Connection timeout, service unavailable etc...
        /// </summary>
        ConnectionError,
        /// <summary>
        /// Error during XML deserialization
        /// </summary>
        XmlParseError,
        /// <summary>
        /// XML contains reported error - FileUnavailable, Other
        /// </summary>
        XmlReportedError
    }
}
