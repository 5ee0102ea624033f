namespace TransferLibrary
{
    using System;

    /// <summary>
    /// A transfer's last error: the text shown to the user, the exception and its detail report
    /// (null when no detail is needed).
    /// </summary>
    public class Error
    {
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public string Detail { get; private set; }

        public Error(string message, Exception exception, string detail)
        {
            Message = message;
            Exception = exception;
            Detail = detail;
        }
    }
}
