/*
 * Defines exceptions that carry a KnownExceptionReason and a permanence flag. Code elsewhere can
 * turn the reason into user text and use the flag to decide whether to retry.
 * HttpTransferException adds the URI, the request and the response. Its ToString builds a readable
 * dump from them.
 */
namespace TransferLibrary
{
    using System;
    using System.IO;
    using TransferLibrary.Properties;
    using System.Text;

    public abstract class KnownExceptionBase : Exception, IPermanentException
    {
        public KnownExceptionReason Reason { get; private set; }
        public bool IsPermanent { get; private set; }
        /// <summary>
        /// isPermanent defaults to false, so an exception counts as retryable unless a subclass
        /// passes true.
        /// </summary>
        protected KnownExceptionBase(KnownExceptionReason reason, string message, Exception innerException, bool isPermanent = false)
            : base(message, innerException)
        {
            Reason = reason;
            IsPermanent = isPermanent;
        }
    }

    public class HttpTransferException : KnownExceptionBase
    {
        public Uri Uri { get; private set; }
        public HttpMessage.Request Request { get; private set; }
        public HttpMessage.Response Response { get; private set; }

        /// <summary>
        /// The message is the fixed prefix plus the enum name of reason, for example "Http transfer
        /// error: ConnectionError".
        /// </summary>
        public HttpTransferException(KnownExceptionReason reason, Uri uri, HttpMessage.Request request, HttpMessage.Response response, Exception innerException = null, bool isPermanent = false)
            : base(reason, "Http transfer error: " + reason, innerException, isPermanent)
        {
            Uri = uri;
            Request = request;
            Response = response;
        }
        
        /// <summary>
        /// Sections are added only for the parts that are present: the message, then the request
        /// header, then the response, then the inner exception.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Message);

            if (Request != null)
            {
                sb.AppendLine();
                sb.AppendLine("HTTP request:");
                sb.AppendLine("-------------");
                sb.AppendLine(Request.GetHttpHeader(Uri));
                // The body is printed only for an XML POST whose stream is a MemoryStream. ToArray
                // copies the whole buffer whatever the stream's position is, and the text is
                // decoded as UTF-8.
                if (Request.Method == "POST" && Request.ContentType == "text/xml" && Request.Stream is MemoryStream)
                {
                    var data = ((MemoryStream)Request.Stream).ToArray();
                    sb.AppendLine(Encoding.UTF8.GetString(data));
                }
            }
            if (Response != null)
            {
                sb.AppendLine();
                sb.AppendLine("HTTP response:");
                sb.AppendLine("-------------");
                sb.AppendLine(Response.ToString());
            }
            if (InnerException != null)
            {
                sb.AppendLine();
                sb.AppendLine("Exception detail:");
                sb.AppendLine("-----------------");
                sb.AppendLine(InnerException.ToString());
            }
            return sb.ToString();
        }
    }
}
