/*
 * Holds process-wide transfer settings and a shared cookie container. It sends HTTP requests one
 * at a time through a global lock. It reads a whole response stream into memory and parses it as
 * XML. When parsing fails, the raw text goes into a StreamXmlException. A server-reported error
 * becomes a ServerErrorException, whose ToString pretty-prints the full document.
 */
namespace TransferLibrary
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Xml;
    using TransferLibrary.Managers;
    using TransferLibrary.Properties;

    public static class FileTransferManager
    {
        public static string PartnerID { get; set; }
        public static bool UploadTermsAgreed { get; set; }
        public static string UploadSaveFile { get; set; }
        public static string UploadSendEmail { get; set; }

        public static string Login { get; set; }
        public static string Password { get; set; }

        // time to wait after a failed attempt in seconds
        public static int RetryAfterSeconds { get; set; }

        // how long to wait for server to respond
        public static int ConnectionTimeout { get; set; }

        /// <summary>
        /// Minimum reasonable part size (bytes down/uploaded per thread) so that the transfer is not slowed down due to exessive user data usage.
        /// </summary>
        public static int MinimumReasonablePartSize { get; set; }

        /// <summary>
        /// This container is the default for connections that SyncWebRequest creates itself. A
        /// caller-supplied connection keeps whatever container it already has.
        /// </summary>
        public static CookieContainer Cookies = new CookieContainer();
        internal static object SaveFileSync = new object();

        #region synchronized webrequest
        private static readonly object syncWebRequestLock = new object();
        /// <summary>
        /// With no connection, a fresh XML connection that uses the shared Cookies is created. With
        /// no request, a plain GET with no stream is sent.
        /// </summary>
        public static HttpMessage.Response SyncWebRequest(string url, HttpConnection conn = null, HttpMessage.Request request = null)
        {
            if (conn == null)
            {
                conn = HttpConnection.Create(HttpTransferType.Xml);
                conn.CookieContainer = Cookies;
            }
            if (request == null) request = new HttpMessage.Request(null, "GET");

            // IT IS HIGHLY RECOMMENDED THAT THIS METHOD IS ALWAYS LOCKED
            lock (syncWebRequestLock)
            {
                // The send and the 100 ms pause both run inside the lock. Two threads therefore
                // never send at once, and each request starts at least 100 ms after the previous
                // one returned.
                var response = conn.Send(url, request);

                // The server might bug on immediately folowing connections,
                // therefore be conservative
                Thread.Sleep(100);

                return response;
            }
        }
        #endregion

        /// <summary>
        /// The field is replaced, not cleared, so only connections created after this call get the
        /// empty container.
        /// </summary>
        public static void ClearDefaultCookies()
        {
            Cookies = new CookieContainer();
        }

        #region client-side xml parsing
        /// <summary>
        /// Reads into a MemoryStream in chunks of at most 1024 bytes until length bytes are read or
        /// Read returns 0.
        /// </summary>
        public static byte[] ReadAllStreamData(Stream stream, int? length = null)
        {
            Log.WriteLine(LogType.WebServices, "Reading whole stream...");
            var ms = new MemoryStream();
            var buf = new byte[1024];
            int bufLen = buf.Length;
            // A null, zero or negative length means reading to the end of the stream. For example,
            // length 2500 reads chunks of 1024, 1024 and 452 when each Read fills its request.
            int toRead = length != null && length > 0 ? length.Value : int.MaxValue;
            int read;
            while (toRead > 0 && ((read = stream.Read(buf, 0, toRead < bufLen ? toRead : bufLen)) > 0))
            {
                ms.Write(buf, 0, read);
                toRead -= read;
            }
            Log.WriteLine(LogType.WebServices, "done");

            return ms.ToArray();
        }
        public static XmlDocument ReadXmlStream(Stream stream, int? length = null)
        {
            return ReadXmlData(ReadAllStreamData(stream, length));
        }
        public static XmlDocument ReadXmlData(byte[] data)
        {
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the data are not fetched while
            // loading.
            doc.XmlResolver = null;
            try
            {
                doc.Load(new MemoryStream(data));
                return doc;
            }
            catch (XmlException exc)
            {
                var str = System.Text.Encoding.UTF8.GetString(data);
                // The bytes are decoded as UTF-8 only for the error report, so the exception shows
                // the text that failed to parse.
                throw new StreamXmlException(str, exc);
            }
        }
        #endregion
    }

    public class StreamXmlException : KnownExceptionBase
    {
        public string ContentData { get; set; }

        public StreamXmlException(XmlDocument doc, Exception exc)
            : this(doc.OuterXml, exc)
        {
        }
        /// <summary>
        /// The message is taken from innerException.Message, so innerException must not be null.
        /// </summary>
        public StreamXmlException(string contentData, Exception innerException)
            : base(KnownExceptionReason.XmlParseError, innerException.Message, innerException, false)
        {
            ContentData = contentData;
        }

        /// <summary>
        /// Lists the raw content first, then the inner exception's full text.
        /// </summary>
        public override string ToString()
        {
            var b = new System.Text.StringBuilder();
            b.AppendLine("XML invalid data:");
            b.AppendLine("-----------------");
            b.AppendLine(ContentData);
            b.AppendLine();
            b.AppendLine("Exception detail:");
            b.AppendLine("-----------------");
            b.AppendLine(InnerException.ToString());
            return b.ToString();
        }
    }

    public class ServerErrorException : KnownExceptionBase
    {
        public XmlDocument FullDocument { get; private set; }
        public ServerErrorException(string message, XmlDocument doc, bool isPermanent = false)
            : base(KnownExceptionReason.XmlReportedError, message, null, isPermanent)
        {
            FullDocument = doc;
        }

        /// <summary>
        /// With no document, only the placeholder is returned, without the exception message.
        /// </summary>
        public override string ToString()
        {
            if (FullDocument == null)
            {
                return "(no XML data)";
            }
            else
            {
                var sw = new StringWriter();
                sw.WriteLine("Entire XML content:");
                sw.WriteLine("-------------------");
                // The writer indents nested elements by four spaces to make the saved document
                // readable.
                var tw = new XmlTextWriter(sw);
                tw.Formatting = Formatting.Indented;
                tw.Indentation = 4;
                tw.IndentChar = ' ';
                FullDocument.Save(tw);
                tw.Flush();
                return sw.ToString();
            }
        }
    }
}
