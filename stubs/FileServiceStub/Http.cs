// Stand-in for the file-hosting service, used for local runs and tests (not the real service).
// This file: a minimal HTTP/1.1 layer over a socket stream: one request per connection,
// bodies by Content-Length or chunked, "Expect: 100-continue", url-encoded and multipart forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace FileServiceStub
{
    /// <summary>A refused call: answered as &lt;new_up&gt;&lt;error&gt;text&lt;/error&gt;&lt;/new_up&gt; with Status.</summary>
    internal sealed class CallError : Exception
    {
        public CallError(string message, int status = 200) : base(message) { Status = status; }
        public int Status { get; }
    }

    internal sealed class HttpRequest
    {
        const int MaxHeaderBytes = 64 * 1024;
        static readonly byte[] CrLf = { 13, 10 };
        static readonly byte[] CrLfCrLf = { 13, 10, 13, 10 };

        public string Method = "", Path = "/", Query = "";
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        public byte[] Body = new byte[0];

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
        public string Field(string name) => Fields.TryGetValue(name, out var v) ? v : null;

        // Bytes already read past the header block, consumed before the socket.
        byte[] pending; int pendingPos; Stream stream;

        /// <summary>Reads one request; null if the peer closed before sending anything.</summary>
        public static HttpRequest Read(Stream s)
        {
            var head = new MemoryStream();
            var buf = new byte[8192];
            int end;
            while ((end = IndexOf(head.GetBuffer(), (int)head.Length, CrLfCrLf, 0)) < 0)
            {
                if (head.Length > MaxHeaderBytes) throw new CallError("Header too long", 400);
                int n = s.Read(buf, 0, buf.Length);
                if (n <= 0)
                {
                    if (head.Length == 0) return null;
                    throw new IOException("Connection closed inside the header");
                }
                head.Write(buf, 0, n);
            }
            var r = new HttpRequest { stream = s };
            byte[] all = head.ToArray();
            r.pending = all; r.pendingPos = end + 4;
            var lines = Encoding.UTF8.GetString(all, 0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var first = lines[0].Split(' ');
            if (first.Length < 3) throw new CallError("Bad request line", 400);
            r.Method = first[0].ToUpperInvariant();
            string target = first[1];
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            r.Path = q < 0 ? target : target.Substring(0, q);
            r.Query = q < 0 ? "" : target.Substring(q + 1);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) r.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            r.ReadBody();
            return r;
        }

        void ReadBody()
        {
            bool chunked = (Header("Transfer-Encoding") ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            long length = 0;
            if (!chunked && Header("Content-Length") != null && !long.TryParse(Header("Content-Length"), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                throw new CallError("Bad Content-Length", 400);
            if ((chunked || length > 0) && string.Equals(Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
                stream.Flush();
            }
            if (!chunked) { Body = ReadExactly(checked((int)length)); return; }
            var body = new MemoryStream();
            while (true)
            {
                string sizeLine = ReadLine();
                int semi = sizeLine.IndexOf(';');
                if (semi >= 0) sizeLine = sizeLine.Substring(0, semi);
                if (!int.TryParse(sizeLine.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int size) || size < 0)
                    throw new CallError("Bad chunk size", 400);
                if (size == 0) { while (ReadLine().Length > 0) { } break; }
                var chunk = ReadExactly(size);
                body.Write(chunk, 0, chunk.Length);
                ReadLine();
            }
            Body = body.ToArray();
        }

        int ReadSome(byte[] buf, int off, int count)
        {
            if (pendingPos < pending.Length)
            {
                int n = Math.Min(count, pending.Length - pendingPos);
                Buffer.BlockCopy(pending, pendingPos, buf, off, n);
                pendingPos += n;
                return n;
            }
            return stream.Read(buf, off, count);
        }

        byte[] ReadExactly(int count)
        {
            var data = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = ReadSome(data, got, count - got);
                if (n <= 0) throw new IOException("Connection closed inside the body");
                got += n;
            }
            return data;
        }

        string ReadLine()
        {
            var line = new MemoryStream();
            var one = new byte[1];
            while (true)
            {
                if (ReadSome(one, 0, 1) <= 0) throw new IOException("Connection closed inside a chunk line");
                if (one[0] == 10) break;
                if (one[0] != 13) line.WriteByte(one[0]);
            }
            return Encoding.ASCII.GetString(line.ToArray());
        }

        /// <summary>Fills Fields (and Files) from the query string and from an url-encoded or multipart body.</summary>
        public void ParseForm()
        {
            ParseUrlEncoded(Query, Fields);
            string type = Header("Content-Type") ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ParseMultipart(Body, ParameterOf(type, "boundary"), Fields, Files);
            else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) || type.Length == 0)
                ParseUrlEncoded(Encoding.UTF8.GetString(Body), Fields);
        }

        public static void ParseUrlEncoded(string text, Dictionary<string, string> into)
        {
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                into[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        /// <summary>Value of a header parameter such as boundary=... or name="..."; null if absent.</summary>
        static string ParameterOf(string header, string name)
        {
            foreach (var piece in header.Split(';'))
            {
                var p = piece.Trim();
                if (!p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase)) continue;
                var v = p.Substring(name.Length + 1).Trim();
                return v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v;
            }
            return null;
        }

        static void ParseMultipart(byte[] body, string boundary, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
        {
            if (string.IsNullOrEmpty(boundary)) throw new CallError("Multipart body without boundary", 400);
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelim = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int pos = IndexOf(body, body.Length, delim, 0);
            while (pos >= 0)
            {
                pos += delim.Length;
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-') break; // closing delimiter
                int lineEnd = IndexOf(body, body.Length, CrLf, pos);
                if (lineEnd < 0) break;
                int headEnd = IndexOf(body, body.Length, CrLfCrLf, lineEnd);
                if (headEnd < 0) break;
                string headers = headEnd > lineEnd ? Encoding.UTF8.GetString(body, lineEnd + 2, headEnd - lineEnd - 2) : "";
                int dataStart = headEnd + 4;
                int dataEnd = IndexOf(body, body.Length, nextDelim, dataStart);
                if (dataEnd < 0) break;
                string name = null, fileName = null;
                foreach (var h in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    if (h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        name = ParameterOf(h, "name");
                        fileName = ParameterOf(h, "filename");
                    }
                if (name != null)
                {
                    var data = new byte[dataEnd - dataStart];
                    Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                    if (fileName != null) files[name] = data;
                    else fields[name] = Encoding.UTF8.GetString(data);
                }
                pos = dataEnd + 2;
            }
        }

        static int IndexOf(byte[] hay, int hayLength, byte[] needle, int start)
        {
            for (int i = Math.Max(0, start); i <= hayLength - needle.Length; i++)
            {
                i = Array.IndexOf(hay, needle[0], i, hayLength - needle.Length - i + 1);
                if (i < 0) return -1;
                int k = 1;
                while (k < needle.Length && hay[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }
    }

    internal static class HttpReply
    {
        public static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 206: return "Partial Content";
                case 302: return "Found";
                case 400: return "Bad Request";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 416: return "Range Not Satisfiable";
                default: return status >= 500 ? "Internal Server Error" : "Status";
            }
        }

        /// <summary>Writes the status line and headers, always with Content-Length and Connection: close.</summary>
        public static void Head(Stream s, int status, long contentLength, params string[] headers)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(status).Append(' ').Append(Reason(status)).Append("\r\n");
            sb.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Server: FileServiceStub\r\n");
            foreach (var h in headers) sb.Append(h).Append("\r\n");
            sb.Append("Content-Length: ").Append(contentLength.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Connection: close\r\n\r\n");
            var bytes = Encoding.UTF8.GetBytes(sb.ToString());
            s.Write(bytes, 0, bytes.Length);
        }

        public static void Send(Stream s, int status, string contentType, string body, params string[] headers)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            var all = new string[headers.Length + 1];
            all[0] = "Content-Type: " + contentType;
            headers.CopyTo(all, 1);
            Head(s, status, bytes.Length, all);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
