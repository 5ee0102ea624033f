namespace TransferLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// The HTTP request and response exchanged through an HttpConnection.
    /// </summary>
    public class HttpMessage
    {
        /// <summary>
        /// Ordered, case-insensitive header list. A name may occur more than once (Set-Cookie);
        /// the indexer joins such values with ", " and reads null for a missing name.
        /// </summary>
        public class HeaderCollection : IEnumerable<KeyValuePair<string, string>>
        {
            private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

            /// <summary>
            /// Setting replaces every value of the name; setting null removes the header.
            /// </summary>
            public string this[string name]
            {
                get
                {
                    var values = GetValues(name);
                    return values.Length == 0 ? null : string.Join(", ", values);
                }
                set
                {
                    Remove(name);
                    if (value != null) Add(name, value);
                }
            }

            public int Count
            {
                get { return items.Count; }
            }

            public void Add(string name, string value)
            {
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
                items.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
            }

            public bool Remove(string name)
            {
                return items.RemoveAll(i => Matches(i, name)) > 0;
            }

            public bool Contains(string name)
            {
                return items.Exists(i => Matches(i, name));
            }

            public string[] GetValues(string name)
            {
                return items.FindAll(i => Matches(i, name)).ConvertAll(i => i.Value).ToArray();
            }

            private static bool Matches(KeyValuePair<string, string> item, string name)
            {
                return string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase);
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// "Name: value" lines, each ended by CRLF.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                foreach (var item in items)
                {
                    sb.Append(item.Key).Append(": ").Append(item.Value).Append("\r\n");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// An HTTP request: method, headers, optional byte range and body stream. Disposing it
        /// disposes the body.
        /// </summary>
        public class Request : IDisposable
        {
            public Request(Stream stream, string method)
            {
                Stream = stream;
                Method = string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant();
                Headers = new HeaderCollection();
            }

            public string Method { get; set; }
            public string ContentType { get; set; }

            /// <summary>
            /// The body, sent from its current position. Null means no body.
            /// </summary>
            public Stream Stream { get; set; }

            public HeaderCollection Headers { get; private set; }

            public long? RangeFrom { get; private set; }
            public long? RangeTo { get; private set; }

            /// <summary>
            /// The address this request was last sent to (set by the connection).
            /// </summary>
            public Uri Uri { get; internal set; }

            /// <summary>
            /// Asks for bytes from..to inclusive (Range: bytes=from-to); a later call replaces it.
            /// </summary>
            public void AddRange(long from, long to)
            {
                if (from < 0) throw new ArgumentOutOfRangeException("from");
                if (to < from) throw new ArgumentOutOfRangeException("to");
                RangeFrom = from;
                RangeTo = to;
            }

            /// <summary>
            /// The Range header value, or null when no range was added.
            /// </summary>
            public string RangeHeader
            {
                get
                {
                    if (RangeFrom == null) return null;
                    return string.Format(CultureInfo.InvariantCulture, "bytes={0}-{1}", RangeFrom, RangeTo);
                }
            }

            /// <summary>
            /// Bytes of body left to send, or null when the body length cannot be known.
            /// </summary>
            public long? BodyLength
            {
                get
                {
                    var stream = Stream;
                    if (stream == null) return 0;
                    try
                    {
                        return stream.CanSeek ? Math.Max(0, stream.Length - stream.Position) : (long?)null;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// The request line and headers as text. A null uri falls back to Uri (path "/" and no
            /// Host when that is null too).
            /// </summary>
            public string GetHttpHeader(Uri uri)
            {
                var contentLength = Stream != null ? BodyLength : null;
                return BuildHeader(uri ?? Uri, Method, contentLength, null, false);
            }

            /// <summary>
            /// Builds the header block. contentLength null sends no Content-Length (chunked when
            /// chunked is set); cookieHeader is added as Cookie; forWire adds Connection: close.
            /// </summary>
            internal string BuildHeader(Uri uri, string method, long? contentLength, string cookieHeader, bool forWire, bool chunked = false, bool withBody = true)
            {
                var sb = new StringBuilder();
                string target = uri == null ? "/" : uri.PathAndQuery;
                if (string.IsNullOrEmpty(target)) target = "/";
                sb.Append(method).Append(' ').Append(target).Append(" HTTP/1.1\r\n");
                if (uri != null) AppendHeader(sb, "Host", uri.Authority);
                if (RangeFrom != null) AppendHeader(sb, "Range", RangeHeader);
                if (withBody && ContentType != null) AppendHeader(sb, "Content-Type", ContentType);
                if (contentLength != null) AppendHeader(sb, "Content-Length", contentLength.Value.ToString(CultureInfo.InvariantCulture));
                else if (chunked) AppendHeader(sb, "Transfer-Encoding", "chunked");
                if (!string.IsNullOrEmpty(cookieHeader)) AppendHeader(sb, "Cookie", cookieHeader);
                if (forWire) AppendHeader(sb, "Connection", "close");

                foreach (var header in Headers)
                {
                    // Headers the message controls itself are not repeated from the collection.
                    switch (header.Key.ToLowerInvariant())
                    {
                        case "host":
                        case "content-length":
                        case "transfer-encoding":
                        case "connection":
                            if (forWire) continue;
                            break;
                        case "range":
                            if (RangeFrom != null) continue;
                            break;
                        case "content-type":
                            if (ContentType != null || !withBody) continue;
                            break;
                        case "cookie":
                            if (!string.IsNullOrEmpty(cookieHeader)) continue;
                            break;
                    }
                    AppendHeader(sb, header.Key, header.Value);
                }
                return sb.ToString();
            }

            private static void AppendHeader(StringBuilder sb, string name, string value)
            {
                // Line breaks inside a value would start a new header, so they are flattened.
                value = (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
                sb.Append(name).Append(": ").Append(value).Append("\r\n");
            }

            public override string ToString()
            {
                return GetHttpHeader(Uri);
            }

            public void Dispose()
            {
                var stream = Stream;
                if (stream != null) stream.Dispose();
            }
        }

        /// <summary>
        /// An HTTP response: status, headers and the body stream. Disposing it closes the body and
        /// the connection it came from.
        /// </summary>
        public class Response : IDisposable
        {
            private IDisposable owner;

            public Response(int statusCode, string statusDescription, HeaderCollection headers, Stream stream)
            {
                StatusCode = (HttpStatusCode)statusCode;
                StatusDescription = statusDescription ?? string.Empty;
                Headers = headers ?? new HeaderCollection();
                Stream = stream ?? new MemoryStream(new byte[0], false);
                ProtocolVersion = "HTTP/1.1";
                ContentLength = GetContentLength(Headers);
            }

            /// <summary>
            /// Also disposes owner (e.g. the HttpWebResponse the message was read from).
            /// </summary>
            internal Response(int statusCode, string statusDescription, HeaderCollection headers, Stream stream, IDisposable owner)
                : this(statusCode, statusDescription, headers, stream)
            {
                this.owner = owner;
            }

            public HttpStatusCode StatusCode { get; private set; }
            public string StatusDescription { get; private set; }
            public string ProtocolVersion { get; internal set; }
            public Uri ResponseUri { get; internal set; }
            public HeaderCollection Headers { get; private set; }
            public Stream Stream { get; private set; }

            /// <summary>
            /// The Content-Length header, or -1 when it is missing or the body is chunked.
            /// </summary>
            public long ContentLength { get; private set; }

            public string ContentType
            {
                get { return Headers["Content-Type"]; }
            }

            private static long GetContentLength(HeaderCollection headers)
            {
                var encoding = headers["Transfer-Encoding"];
                if (encoding != null && encoding.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0) return -1;
                var values = headers.GetValues("Content-Length");
                long length;
                if (values.Length > 0 && long.TryParse(values[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out length)) return length;
                return -1;
            }

            /// <summary>
            /// The status line and headers as text.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n{3}", ProtocolVersion, (int)StatusCode, StatusDescription, Headers);
            }

            public void Dispose()
            {
                try
                {
                    Stream.Dispose();
                }
                finally
                {
                    var o = owner;
                    owner = null;
                    if (o != null) o.Dispose();
                }
            }
        }
    }
}
