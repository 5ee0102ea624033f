namespace TransferLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;

    /// <summary>
    /// HttpConnection on System.Net.HttpWebRequest. Redirects are not followed by the request
    /// itself: a 3xx raises Redirected and is followed only when a handler sets Proceed.
    /// </summary>
    public class HttpWebRequestConnection : HttpConnection
    {
        private const int BodyBlockSize = 8192;

        /// <summary>
        /// activeSync guards both lists. AbortAll copies them under this lock and then aborts and
        /// closes outside it.
        /// </summary>
        private readonly object activeSync = new object();
        private readonly List<HttpWebRequest> activeRequests = new List<HttpWebRequest>();
        private readonly List<HttpWebResponse> activeResponses = new List<HttpWebResponse>();

        protected override HttpMessage.Response SendOnce(Uri uri, string method, HttpMessage.Request request, bool withBody)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            // The disposed check and the registration happen under one lock, the same lock under
            // which AbortAll copies the list.
            lock (activeSync)
            {
                ThrowIfDisposed();
                activeRequests.Add(webRequest);
            }
            try
            {
                webRequest.Method = method;
                // A 3xx must come back as a response so it can be raised as Redirected. If the
                // request followed redirects itself, the handler would never see them.
                webRequest.AllowAutoRedirect = false;
                webRequest.KeepAlive = false;
                webRequest.CookieContainer = CookieContainer;
                // Timeout covers GetRequestStream and GetResponse. ReadWriteTimeout covers reads
                // and writes on the body streams.
                webRequest.Timeout = TimeoutMilliseconds;
                webRequest.ReadWriteTimeout = TimeoutMilliseconds;
                // Without this, the body would wait for a 100 Continue reply. The setting lives on
                // the ServicePoint, which is shared by requests to the same host.
                webRequest.ServicePoint.Expect100Continue = false;
                if (request.RangeFrom != null) webRequest.AddRange(request.RangeFrom.Value, request.RangeTo.Value);
                if (withBody && request.ContentType != null) webRequest.ContentType = request.ContentType;
                ApplyHeaders(webRequest, request, withBody);

                var body = withBody ? request.Stream : null;
                if (body != null)
                {
                    var length = request.BodyLength;
                    // With buffering off, the body streams straight to the socket. HttpWebRequest
                    // then needs ContentLength or SendChunked set before GetRequestStream, or it
                    // throws.
                    webRequest.AllowWriteStreamBuffering = false;
                    if (length != null) webRequest.ContentLength = length.Value;
                    else webRequest.SendChunked = true;
                    using (var requestStream = webRequest.GetRequestStream())
                    {
                        CopyBody(body, requestStream, length);
                    }
                }
                else if (withBody && (method == "POST" || method == "PUT"))
                {
                    // A POST or PUT without a body still sends an explicit empty length.
                    webRequest.ContentLength = 0;
                }

                HttpWebResponse webResponse;
                try
                {
                    // GetResponse throws WebException for 4xx and 5xx. The filter takes only those
                    // that carry a response, so timeouts and connection failures still propagate.
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (WebException exc) when (exc.Status == WebExceptionStatus.ProtocolError && exc.Response is HttpWebResponse)
                {
                    // Error statuses are wrapped like any other response; SendFollowingRedirects
                    // throws the WebException for them.
                    webResponse = (HttpWebResponse)exc.Response;
                }
                return Wrap(webResponse);
            }
            finally
            {
                lock (activeSync)
                {
                    // The request is no longer tracked once a response exists. From then on, the
                    // response tracked in Wrap is what AbortAll closes.
                    activeRequests.Remove(webRequest);
                }
            }
        }

        /// <summary>
        /// With a length, exactly that many bytes are written and a shorter body throws. Any extra
        /// bytes are left unread. Without a length, the copy runs until Read returns 0. For
        /// example, length 20000 writes blocks of 8192, 8192 and 3616.
        /// </summary>
        private static void CopyBody(Stream body, Stream target, long? length)
        {
            var buffer = new byte[BodyBlockSize];
            long remaining = length ?? long.MaxValue;
            while (remaining > 0)
            {
                int read = body.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                if (read <= 0)
                {
                    if (length != null) throw new IOException("The request body ended before its length.");
                    break;
                }
                target.Write(buffer, 0, read);
                remaining -= read;
            }
        }

        /// <summary>
        /// Headers HttpWebRequest keeps for itself go to its properties; the rest to Headers.
        /// </summary>
        private static void ApplyHeaders(HttpWebRequest webRequest, HttpMessage.Request request, bool withBody)
        {
            foreach (var header in request.Headers)
            {
                var value = header.Value;
                switch (header.Key.ToLowerInvariant())
                {
                    case "user-agent": webRequest.UserAgent = value; break;
                    case "accept": webRequest.Accept = value; break;
                    case "referer": webRequest.Referer = value; break;
                    case "host": webRequest.Host = value; break;
                    case "content-type":
                        if (withBody && request.ContentType == null) webRequest.ContentType = value;
                        break;
                    case "if-modified-since":
                        DateTime date;
                        // A date that does not parse is dropped and no If-Modified-Since is sent.
                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)) webRequest.IfModifiedSince = date;
                        break;
                    case "range":
                        // An explicit RangeFrom on the request wins over a Range header.
                        if (request.RangeFrom == null) ApplyRangeHeader(webRequest, value);
                        break;
                    // HttpWebRequest sets these itself from KeepAlive, ContentLength, SendChunked
                    // and Expect100Continue. Adding them to Headers would throw ArgumentException.
                    case "connection":
                    case "keep-alive":
                    case "proxy-connection":
                    case "content-length":
                    case "transfer-encoding":
                    case "expect":
                    case "date":
                        break;
                    default:
                        webRequest.Headers.Add(header.Key, value);
                        break;
                }
            }
        }

        private static void ApplyRangeHeader(HttpWebRequest webRequest, string value)
        {
            // bytes=from-to or bytes=from-
            const string prefix = "bytes=";
            if (value == null || !value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return;
            // "bytes=5-9" becomes AddRange(5, 9) and "bytes=5-" becomes AddRange(5). A suffix like
            // "bytes=-500" or a list like "bytes=1-2,5-6" fails the checks and is dropped.
            var bounds = value.Substring(prefix.Length).Split('-');
            long from, to;
            if (bounds.Length != 2 || !long.TryParse(bounds[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out from)) return;
            if (bounds[1].Trim().Length == 0) webRequest.AddRange(from);
            else if (long.TryParse(bounds[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out to)) webRequest.AddRange(from, to);
        }

        private HttpMessage.Response Wrap(HttpWebResponse webResponse)
        {
            var headers = new HttpMessage.HeaderCollection();
            foreach (string name in webResponse.Headers.AllKeys)
            {
                if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
                {
                    // GetValues would split cookie dates at their commas.
                    headers.Add(name, webResponse.Headers[name]);
                    continue;
                }
                var values = webResponse.Headers.GetValues(name);
                // GetValues may give null for a name. Such headers are skipped.
                if (values == null) continue;
                foreach (var value in values)
                {
                    headers.Add(name, value);
                }
            }

            var tracked = new TrackedResponse(this, webResponse);
            lock (activeSync)
            {
                // Dispose may have come after GetResponse. AbortAll has then already run without
                // this response, so it is closed here.
                if (IsDisposed)
                {
                    webResponse.Close();
                    throw CreateCanceledException();
                }
                activeResponses.Add(webResponse);
            }
            return new HttpMessage.Response((int)webResponse.StatusCode, webResponse.StatusDescription, headers, webResponse.GetResponseStream(), tracked)
            {
                ProtocolVersion = "HTTP/" + webResponse.ProtocolVersion,
                ResponseUri = webResponse.ResponseUri,
            };
        }

        protected override void AbortAll()
        {
            List<HttpWebRequest> requests;
            List<HttpWebResponse> responses;
            lock (activeSync)
            {
                requests = new List<HttpWebRequest>(activeRequests);
                responses = new List<HttpWebResponse>(activeResponses);
                // activeRequests is left alone because each SendOnce removes its own entry in its
                // finally. Responses are closed below, so their entries go now.
                activeResponses.Clear();
            }
            foreach (var webRequest in requests)
            {
                // One failing Abort or Close must not keep the rest from being stopped.
                try
                {
                    webRequest.Abort();
                }
                catch (Exception)
                {
                }
            }
            foreach (var webResponse in responses)
            {
                try
                {
                    webResponse.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closes the HttpWebResponse with the message and stops tracking it.
        /// </summary>
        private sealed class TrackedResponse : IDisposable
        {
            private readonly HttpWebRequestConnection owner;
            private readonly HttpWebResponse webResponse;

            public TrackedResponse(HttpWebRequestConnection owner, HttpWebResponse webResponse)
            {
                this.owner = owner;
                this.webResponse = webResponse;
            }

            public void Dispose()
            {
                // Only the list change needs the lock. Close runs outside it.
                lock (owner.activeSync)
                {
                    owner.activeResponses.Remove(webResponse);
                }
                webResponse.Close();
            }
        }
    }
}
