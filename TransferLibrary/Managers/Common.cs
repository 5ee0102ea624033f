/*
 * Turns an exception into a message for display.
 */
namespace TransferLibrary.Managers
{
    using System;
    using TransferLibrary.Properties;

    public class Common
    {
        /// <summary>
        /// A KnownExceptionBase is mapped through its Reason. For any other exception, the message
        /// of the innermost inner exception is used. For example, an IOException wrapping a socket
        /// error shows the socket error's text.
        /// </summary>
        public static string GetExceptionMessage(Exception exc)
        {
            var innermostExc = exc;
            while (innermostExc.InnerException != null) innermostExc = innermostExc.InnerException;
            var knownExc = exc as KnownExceptionBase;
            if (knownExc != null)
            {
                return GetReasonText(knownExc.Reason, knownExc.Message);
            }
            else return innermostExc.Message;
        }

        /// <summary>
        /// Known reasons return fixed resource text. XmlReportedError inserts the server's message
        /// into a format string. Any other reason returns message unchanged.
        /// </summary>
        public static string GetReasonText(KnownExceptionReason reason, string message)
        {
            switch (reason)
            {
                case KnownExceptionReason.ConnectionError:
                    return Resources.HttpErrorConnection;
                case KnownExceptionReason.ProtocolViolation:
                    return Resources.HttpErrorProtocolViolation;
                case KnownExceptionReason.XmlParseError:
                    return Resources.ServerResponseXmlError;
                case KnownExceptionReason.XmlReportedError:
                    return string.Format(Resources.ServerResponseReportError, message);
                default:
                    return message;
            }
        }
    }
}
