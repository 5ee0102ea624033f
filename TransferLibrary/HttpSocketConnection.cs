namespace TransferLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using TransferLibrary.Managers;

    /// <summary>
    /// HTTP/1.1 over a TCP socket of its own, one request per connection (Connection: close).
    /// The body is read from Request.Stream in blocks while sending, so a watched body stream
    /// sees every block. Disposing the response or the connection closes the socket.
    /// </summary>
    public class HttpSocketConnection : HttpConnection
    {
        /// <summary>
        /// The request body is read and sent at most this many bytes at a time.
        /// </summary>
        private const int BodyBlockSize = 8192;
        /// <summary>
        /// This caps status lines, header lines and chunk lines.
        /// </summary>
        private const int MaxHeaderLine = 64 * 1024;

        /// <summary>
        /// The list lets AbortAll close sockets that other threads are using. The lock guards it,
        /// because Connect, CloseSocket and AbortAll can run at the same time.
        /// </summary>
        private readonly object socketsSync = new object();
        private readonly List<Socket> sockets = new List<Socket>();

        protected override HttpMessage.Response SendOnce(Uri uri, string method, HttpMessage.Request request, bool withBody)
        {
            // When withBody is false, no body is sent even if the request has a stream.
            var body = withBody ? request.Stream : null;
            long? contentLength = null;
            bool chunked = false;
            if (body != null)
            {
                contentLength = request.BodyLength;
                // A body of unknown length is sent with chunked transfer encoding.
                chunked = contentLength == null;
            }
            else if (withBody && MethodHasBody(method))
            {
                // A POST, PUT or PATCH without a stream still declares an empty body.
                contentLength = 0;
            }

            string cookieHeader = null;
            var cookies = CookieContainer;
            if (cookies != null)
            {
                cookieHeader = cookies.GetCookieHeader(uri);
            }

            // The extra CRLF is the empty line that ends the header block.
            var header = request.BuildHeader(uri, method, contentLength, cookieHeader, true, chunked, withBody) + "\r\n";

            var socket = Connect(uri);
            Stream stream = null;
            try
            {
                // The NetworkStream does not own the socket, so disposing it leaves the socket
                // open. CloseSocket closes the socket and also removes it from the list.
                stream = new NetworkStream(socket, false);
                try
                {
                    var headerBytes = Encoding.UTF8.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    if (body != null) WriteBody(stream, body, contentLength);
                    stream.Flush();
                }
                catch (Exception exc) when (exc is IOException || exc is SocketException || exc is ObjectDisposedException)
                {
                    // A send error, including a body shorter than its length, becomes a
                    // WebException. A socket timeout is given Timeout status.
                    throw ToWebException(exc, WebExceptionStatus.SendFailure);
                }

                var reader = new ConnectionReader(stream);
                var response = ReadResponse(uri, method, reader, socket);
                // Clearing the variable keeps the finally block from closing the connection. From
                // here on, disposing the response closes it.
                stream = null; // now owned by the response
                return response;
            }
            finally
            {
                // On any exception after connecting, including one from ReadResponse, the stream
                // and the socket are closed here.
                if (stream != null)
                {
                    stream.Dispose();
                    CloseSocket(socket);
                }
            }
        }

        private static bool MethodHasBody(string method)
        {
            return method == "POST" || method == "PUT" || method == "PATCH";
        }

        /// <summary>
        /// Reads the body in blocks of at most the bytes still expected, so the count a watched
        /// stream reports before each read is the count sent.
        /// </summary>
        private static void WriteBody(Stream network, Stream body, long? contentLength)
        {
            var buffer = new byte[BodyBlockSize];
            if (contentLength != null)
            {
                long remaining = contentLength.Value;
                while (remaining > 0)
                {
                    // Math.Min keeps the count at 8192 or less, so the cast is exact. Bytes past
                    // the declared length are never read from the body.
                    int read = body.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                    if (read <= 0) throw new IOException("The request body ended before its length.");
                    network.Write(buffer, 0, read);
                    remaining -= read;
                }
            }
            else
            {
                int read;
                while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The chunk size is written in hexadecimal: 8192 bytes becomes "2000\r\n" and
                    // 300 becomes "12C\r\n".
                    var size = Encoding.ASCII.GetBytes(read.ToString("X", CultureInfo.InvariantCulture) + "\r\n");
                    network.Write(size, 0, size.Length);
                    network.Write(buffer, 0, read);
                    network.Write(new byte[] { 13, 10 }, 0, 2);
                }
                // A zero-size last chunk and an empty trailer end the body.
                var end = Encoding.ASCII.GetBytes("0\r\n\r\n");
                network.Write(end, 0, end.Length);
            }
        }

        private HttpMessage.Response ReadResponse(Uri uri, string method, ConnectionReader reader, Socket socket)
        {
            int status;
            string description;
            string version;
            HttpMessage.HeaderCollection headers;
            try
            {
                // Interim 1xx answers (100 Continue) are skipped.
                do
                {
                    var statusLine = reader.ReadLine(MaxHeaderLine);
                    if (statusLine == null) throw new WebException("The server closed the connection without a response.", null, WebExceptionStatus.ConnectionClosed, null);
                    ParseStatusLine(statusLine, out version, out status, out description);
                    headers = ReadHeaders(reader);
                }
                while (status >= 100 && status < 200);
            }
            catch (Exception exc) when (exc is IOException || exc is SocketException || exc is ObjectDisposedException)
            {
                throw ToWebException(exc, WebExceptionStatus.ReceiveFailure);
            }

            // Cookies are stored from every final response, error statuses included.
            StoreCookies(uri, headers);

            long remaining;
            bool chunkedBody = false;
            var encoding = headers["Transfer-Encoding"];
            long length;
            // HEAD, 204 and 304 responses have no body, whatever their headers say.
            if (method == "HEAD" || status == 204 || status == 304)
            {
                remaining = 0;
            }
            else if (encoding != null && encoding.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                chunkedBody = true;
                remaining = -1;
            }
            else if (headers["Content-Length"] != null && long.TryParse(headers.GetValues("Content-Length")[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out length))
            {
                remaining = length;
            }
            else
            {
                remaining = -1; // until the server closes the connection
            }

            var bodyStream = new ResponseStream(this, reader, socket, remaining, chunkedBody);
            return new HttpMessage.Response(status, description, headers, bodyStream)
            {
                ProtocolVersion = version,
                ResponseUri = uri,
            };
        }

        private static void ParseStatusLine(string line, out string version, out int status, out string description)
        {
            // HTTP/1.1 200 OK
            var parts = line.Split(new[] { ' ' }, 3);
            if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) ||
                !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out status) || status < 100 || status > 999)
            {
                throw new WebException("The server committed a protocol violation: " + line, null, WebExceptionStatus.ServerProtocolViolation, null);
            }
            version = parts[0];
            description = parts.Length > 2 ? parts[2].Trim() : string.Empty;
        }

        private static HttpMessage.HeaderCollection ReadHeaders(ConnectionReader reader)
        {
            var headers = new HttpMessage.HeaderCollection();
            string lastName = null;
            string lastValue = null;
            while (true)
            {
                var line = reader.ReadLine(MaxHeaderLine);
                if (line == null) throw new WebException("The connection closed inside the response headers.", null, WebExceptionStatus.ConnectionClosed, null);
                if (line.Length == 0) break;

                // A line that starts with whitespace is only a continuation when a header came
                // before it. Otherwise it goes through the colon check below.
                if ((line[0] == ' ' || line[0] == '\t') && lastName != null)
                {
                    // A folded line continues the previous header.
                    lastValue += " " + line.Trim();
                    continue;
                }
                // A header is added only when the next one starts, so its folded lines are joined
                // first.
                if (lastName != null) headers.Add(lastName, lastValue);
                int colon = line.IndexOf(':');
                // A line with no colon, or one that starts with a colon, is dropped, together with
                // any folded lines after it.
                if (colon <= 0)
                {
                    lastName = null;
                    continue;
                }
                lastName = line.Substring(0, colon).Trim();
                lastValue = line.Substring(colon + 1).Trim();
            }
            if (lastName != null) headers.Add(lastName, lastValue);
            return headers;
        }

        private void StoreCookies(Uri uri, HttpMessage.HeaderCollection headers)
        {
            var cookies = CookieContainer;
            if (cookies == null) return;
            foreach (var value in headers.GetValues("Set-Cookie"))
            {
                try
                {
                    cookies.SetCookies(uri, value);
                }
                catch (CookieException)
                {
                    Log.WriteLine(LogType.NetworkStream, "Cookie refused: {0}", value);
                }
            }
        }

        private Socket Connect(Uri uri)
        {
            IPAddress[] addresses;
            IPAddress literal;
            var host = uri.DnsSafeHost;
            // An IP literal skips the DNS lookup.
            if (IPAddress.TryParse(host, out literal))
            {
                addresses = new[] { literal };
            }
            else
            {
                try
                {
                    addresses = Dns.GetHostAddresses(host);
                }
                catch (SocketException exc)
                {
                    throw new WebException("The remote name could not be resolved: '" + host + "'", exc, WebExceptionStatus.NameResolutionFailure, null);
                }
            }
            if (addresses.Length == 0) throw new WebException("The remote name could not be resolved: '" + host + "'", null, WebExceptionStatus.NameResolutionFailure, null);

            int timeout = TimeoutMilliseconds;
            WebException lastError = null;
            // Each address is tried in turn. If all fail, the last error is thrown.
            foreach (var address in addresses)
            {
                ThrowIfDisposed();
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                lock (socketsSync)
                {
                    // The socket is registered before connecting, so AbortAll can close it while
                    // the connect is still pending.
                    sockets.Add(socket);
                }
                try
                {
                    var ar = socket.BeginConnect(address, uri.Port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(timeout))
                    {
                        lastError = new WebException("Connecting to " + uri.Authority + " timed out.", null, WebExceptionStatus.Timeout, null);
                        CloseSocket(socket);
                        continue;
                    }
                    socket.EndConnect(ar);
                    socket.NoDelay = true;
                    // A timeout of zero or less becomes 0, which means no timeout for socket sends
                    // and receives.
                    socket.SendTimeout = timeout > 0 ? timeout : 0;
                    socket.ReceiveTimeout = timeout > 0 ? timeout : 0;
                    return socket;
                }
                catch (Exception exc) when (exc is SocketException || exc is ObjectDisposedException)
                {
                    CloseSocket(socket);
                    // Checked again after a failed connect, so a socket closed by disposal is not
                    // reported as an ordinary connect failure.
                    ThrowIfDisposed();
                    lastError = new WebException("Unable to connect to the remote server " + uri.Authority + ": " + exc.Message, exc, WebExceptionStatus.ConnectFailure, null);
                }
            }
            // There is at least one address, and each failed attempt sets lastError, so this is
            // never null.
            throw lastError;
        }

        private void CloseSocket(Socket socket)
        {
            lock (socketsSync)
            {
                // The socket is removed first, so AbortAll does not close it a second time. Errors
                // from Shutdown and Close are ignored because another thread may already have
                // closed the socket.
                sockets.Remove(socket);
            }
            try
            {
                if (socket.Connected) socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }
        }

        protected override void AbortAll()
        {
            List<Socket> toClose;
            lock (socketsSync)
            {
                // A copy is needed because CloseSocket removes sockets from the list, which would
                // break a direct enumeration.
                toClose = new List<Socket>(sockets);
            }
            foreach (var socket in toClose)
            {
                CloseSocket(socket);
            }
        }

        /// <summary>
        /// Maps a network failure to a WebException: a timed-out socket gives Timeout, otherwise
        /// defaultStatus.
        /// </summary>
        private static WebException ToWebException(Exception exc, WebExceptionStatus defaultStatus)
        {
            var webExc = exc as WebException;
            if (webExc != null) return webExc;
            // The whole chain of inner exceptions is searched, so a wrapped socket timeout still
            // maps to Timeout.
            for (var e = exc; e != null; e = e.InnerException)
            {
                var socketExc = e as SocketException;
                // Mono reports an expired receive/send timeout as WouldBlock rather than TimedOut.
                if (socketExc != null && (socketExc.SocketErrorCode == SocketError.TimedOut || socketExc.SocketErrorCode == SocketError.WouldBlock))
                {
                    return new WebException("The operation has timed out.", exc, WebExceptionStatus.Timeout, null);
                }
            }
            return new WebException(exc.Message, exc, defaultStatus, null);
        }

        /// <summary>
        /// Buffered reading from the connection: header lines first, then raw body bytes.
        /// </summary>
        private sealed class ConnectionReader
        {
            /// <summary>
            /// Invalid bytes throw here, which is what makes ReadLine fall back to Latin-1.
            /// </summary>
            private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
            /// <summary>
            /// Code page 28591 is ISO-8859-1. It maps every byte to a character, so the fallback
            /// never fails.
            /// </summary>
            private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

            private readonly byte[] buffer = new byte[16384];
            private int bufferPos;
            private int bufferEnd;

            public ConnectionReader(Stream stream)
            {
                Stream = stream;
            }

            public Stream Stream { get; private set; }

            private bool Fill()
            {
                bufferPos = 0;
                bufferEnd = Stream.Read(buffer, 0, buffer.Length);
                if (bufferEnd < 0) bufferEnd = 0;
                return bufferEnd > 0;
            }

            /// <summary>
            /// One line without its CRLF; null at the end of the stream before any byte. Read as
            /// UTF-8 when valid, otherwise as Latin-1.
            /// </summary>
            public string ReadLine(int maxLength)
            {
                var line = new MemoryStream();
                while (true)
                {
                    if (bufferPos >= bufferEnd && !Fill())
                    {
                        // At the end of the stream, a partial line with no LF is still returned.
                        if (line.Length == 0) return null;
                        break;
                    }
                    byte b = buffer[bufferPos++];
                    // Only LF ends a line, and a trailing CR is removed below, so bare-LF lines
                    // are accepted too.
                    if (b == 10) break;
                    line.WriteByte(b);
                    if (line.Length > maxLength) throw new WebException("A response header line is too long.", null, WebExceptionStatus.ServerProtocolViolation, null);
                }
                var bytes = line.ToArray();
                int length = bytes.Length;
                if (length > 0 && bytes[length - 1] == 13) length--;
                try
                {
                    return StrictUtf8.GetString(bytes, 0, length);
                }
                catch (DecoderFallbackException)
                {
                    return Latin1.GetString(bytes, 0, length);
                }
            }

            public int Read(byte[] target, int offset, int count)
            {
                if (count == 0) return 0;
                if (bufferPos < bufferEnd)
                {
                    int n = Math.Min(count, bufferEnd - bufferPos);
                    Buffer.BlockCopy(buffer, bufferPos, target, offset, n);
                    bufferPos += n;
                    return n;
                }
                // Large reads skip the buffer.
                if (count >= buffer.Length) return Stream.Read(target, offset, count);
                if (!Fill()) return 0;
                // After a successful Fill the buffer has data, so this recursion returns at once.
                return Read(target, offset, count);
            }
        }

        /// <summary>
        /// The response body: bounded by Content-Length, chunked (decoded), or up to the end of
        /// the connection. Closing it closes the socket.
        /// </summary>
        private sealed class ResponseStream : Stream
        {
            private readonly HttpSocketConnection owner;
            private readonly ConnectionReader reader;
            private readonly Socket socket;
            private readonly bool chunked;
            // Bytes left in the body (or in the current chunk); -1 = until the connection closes.
            private long remaining;
            private bool chunkedEnd;
            private bool firstChunk = true;
            private long position;
            private bool closed;

            public ResponseStream(HttpSocketConnection owner, ConnectionReader reader, Socket socket, long remaining, bool chunked)
            {
                this.owner = owner;
                this.reader = reader;
                this.socket = socket;
                // A chunked body starts at 0, so the first Read fetches a size line.
                this.remaining = chunked ? 0 : remaining;
                this.chunked = chunked;
            }

            public override bool CanRead
            {
                get { return !closed; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanTimeout
            {
                get { return true; }
            }

            public override int ReadTimeout
            {
                get { return socket.ReceiveTimeout; }
                set { socket.ReceiveTimeout = value; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Bytes of body read so far; setting is not supported.
            /// </summary>
            public override long Position
            {
                get { return position; }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (buffer == null) throw new ArgumentNullException("buffer");
                if (offset < 0 || count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException("count");
                if (closed) throw new ObjectDisposedException(GetType().Name);
                if (count == 0) return 0;
                try
                {
                    int read = chunked ? ReadChunked(buffer, offset, count) : ReadPlain(buffer, offset, count);
                    position += read;
                    return read;
                }
                catch (Exception exc) when (exc is IOException || exc is SocketException || (exc is ObjectDisposedException && !closed))
                {
                    if (owner.IsDisposed) throw CreateCanceledException(exc);
                    throw ToWebException(exc, WebExceptionStatus.ReceiveFailure);
                }
            }

            private int ReadPlain(byte[] buffer, int offset, int count)
            {
                if (remaining == 0) return 0;
                // remaining is smaller than an int count here, so the cast is exact.
                if (remaining > 0 && count > remaining) count = (int)remaining;
                int read = reader.Read(buffer, offset, count);
                // With -1 (read until close), a read of 0 is the normal end of the body.
                if (remaining > 0)
                {
                    if (read <= 0) throw new WebException("The connection was closed before the whole response body was received.", null, WebExceptionStatus.ConnectionClosed, null);
                    remaining -= read;
                }
                return read;
            }

            private int ReadChunked(byte[] buffer, int offset, int count)
            {
                if (chunkedEnd) return 0;
                if (remaining == 0)
                {
                    // CRLF after the previous chunk's data, then the size line.
                    if (!firstChunk) ReadLineOrFail();
                    firstChunk = false;
                    var sizeLine = ReadLineOrFail();
                    int semicolon = sizeLine.IndexOf(';');
                    // Chunk extensions after ';' are ignored: "1a;name=x" is a chunk of 26 bytes.
                    if (semicolon >= 0) sizeLine = sizeLine.Substring(0, semicolon);
                    long size;
                    if (!long.TryParse(sizeLine.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out size) || size < 0)
                    {
                        throw new WebException("Invalid chunk size in the response: " + sizeLine, null, WebExceptionStatus.ServerProtocolViolation, null);
                    }
                    if (size == 0)
                    {
                        // Trailer headers up to the empty line are skipped.
                        while (ReadLineOrFail().Length > 0) { }
                        chunkedEnd = true;
                        // From here on, reads return 0 without touching the connection.
                        return 0;
                    }
                    remaining = size;
                }
                if (count > remaining) count = (int)remaining;
                int read = reader.Read(buffer, offset, count);
                if (read <= 0) throw new WebException("The connection was closed inside a response chunk.", null, WebExceptionStatus.ConnectionClosed, null);
                remaining -= read;
                return read;
            }

            private string ReadLineOrFail()
            {
                var line = reader.ReadLine(MaxHeaderLine);
                if (line == null) throw new WebException("The connection was closed inside the chunked response.", null, WebExceptionStatus.ConnectionClosed, null);
                return line;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                // The closed flag makes a second Dispose do nothing.
                if (!closed)
                {
                    closed = true;
                    try
                    {
                        // This stream does not own the socket, so the socket is closed separately
                        // below.
                        reader.Stream.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    owner.CloseSocket(socket);
                }
                base.Dispose(disposing);
            }
        }
    }
}
