namespace TransferLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Threading.Tasks;
    using TransferLibrary.Managers;

    /// <summary>
    /// Raised for a 3xx response with a Location; the redirect is followed (with a GET) only when
    /// a handler sets Proceed. A handler may also throw, which ends the request with that
    /// exception.
    /// </summary>
    public class HttpRedirectEventArgs : EventArgs
    {
        public HttpRedirectEventArgs(string redirectUrl)
        {
            RedirectUrl = redirectUrl;
        }

        /// <summary>
        /// The absolute target of the redirect.
        /// </summary>
        public string RedirectUrl { get; private set; }
        public bool Proceed { get; set; }
    }

    /// <summary>
    /// Sends HTTP requests. Error statuses (400 and above) and network failures raise
    /// WebException like HttpWebRequest; FileTransferManager.ConnectionTimeout (seconds, 0 or
    /// less = none) bounds connecting and each read or write. Dispose cancels a pending call.
    /// </summary>
    public abstract class HttpConnection : IDisposable
    {
        private static Func<HttpTransferType, HttpConnection> factory;

        /// <summary>
        /// Creates the connection for a transfer type (set by Program.Main).
        /// </summary>
        public static Func<HttpTransferType, HttpConnection> Factory
        {
            get { return factory; }
            set { factory = value; }
        }

        public static HttpConnection Create(HttpTransferType type)
        {
            return Factory(type);
        }

        private readonly object pendingSync = new object();
        private readonly List<SendAsyncResult> pending = new List<SendAsyncResult>();
        private volatile bool disposed;

        /// <summary>
        /// Cookies sent with requests and filled from Set-Cookie; null means no cookies.
        /// </summary>
        public CookieContainer CookieContainer { get; set; }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public event EventHandler<HttpRedirectEventArgs> Redirected;

        /// <summary>
        /// Sends the request and returns the response once its headers are read; the body is
        /// read from Response.Stream.
        /// </summary>
        public HttpMessage.Response Send(string url, HttpMessage.Request request)
        {
            ThrowIfDisposed();
            if (request == null) request = new HttpMessage.Request(null, "GET");
            var uri = ParseUrl(url);
            try
            {
                return SendFollowingRedirects(uri, request);
            }
            catch (Exception exc) when (IsDisposed && !IsCanceled(exc))
            {
                throw CreateCanceledException(exc);
            }
        }

        /// <summary>
        /// Sends one request to uri with the method given, with the request's body or none.
        /// </summary>
        protected abstract HttpMessage.Response SendOnce(Uri uri, string method, HttpMessage.Request request, bool withBody);

        /// <summary>
        /// Closes every socket or request in progress; called once, by Dispose.
        /// </summary>
        protected abstract void AbortAll();

        public IAsyncResult BeginSend(string url, HttpMessage.Request request, AsyncCallback callback, object state)
        {
            var ar = new SendAsyncResult(this, callback, state);
            lock (pendingSync)
            {
                if (disposed) throw CreateCanceledException();
                pending.Add(ar);
            }
            // A dedicated thread: uploads under a speed limit sleep inside Send for a long time.
            Task.Factory.StartNew(() => RunSend(ar, url, request), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return ar;
        }

        private void RunSend(SendAsyncResult ar, string url, HttpMessage.Request request)
        {
            HttpMessage.Response response = null;
            Exception error = null;
            try
            {
                response = Send(url, request);
            }
            catch (Exception exc)
            {
                error = exc;
            }
            lock (pendingSync)
            {
                pending.Remove(ar);
            }
            // After Dispose the call counts as cancelled, whatever the closed socket caused.
            if (error != null && disposed && !IsCanceled(error)) error = CreateCanceledException(error);
            if (!ar.TryComplete(response, error, false) && response != null)
            {
                // Dispose already completed the call as cancelled; nobody will read this one.
                response.Dispose();
            }
        }

        /// <summary>
        /// Waits for the call to end and returns its response; an exception of the call is
        /// rethrown as it was thrown.
        /// </summary>
        public HttpMessage.Response EndSend(IAsyncResult ar)
        {
            var sendResult = ar as SendAsyncResult;
            if (sendResult == null || sendResult.Owner != this) throw new ArgumentException("The IAsyncResult does not come from this connection's BeginSend.", "ar");
            return sendResult.End();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            List<SendAsyncResult> toCancel;
            lock (pendingSync)
            {
                if (disposed) return;
                disposed = true;
                toCancel = new List<SendAsyncResult>(pending);
                pending.Clear();
            }
            // Pending calls end first, so their EndSend sees the cancellation rather than an
            // error of the socket closed below. Callbacks run on the thread pool, never inside
            // Dispose, as callers often dispose while holding their own lock.
            foreach (var ar in toCancel)
            {
                ar.TryComplete(null, CreateCanceledException(), true);
            }
            AbortAll();
        }

        protected void ThrowIfDisposed()
        {
            if (disposed) throw CreateCanceledException();
        }

        protected static WebException CreateCanceledException(Exception inner = null)
        {
            return new WebException("The request was canceled.", inner, WebExceptionStatus.RequestCanceled, null);
        }

        protected static bool IsCanceled(Exception exc)
        {
            var webExc = exc as WebException;
            return webExc != null && webExc.Status == WebExceptionStatus.RequestCanceled;
        }

        /// <summary>
        /// ConnectionTimeout in milliseconds, or Timeout.Infinite when there is no limit.
        /// </summary>
        protected static int TimeoutMilliseconds
        {
            get
            {
                int seconds = FileTransferManager.ConnectionTimeout;
                if (seconds <= 0) return Timeout.Infinite;
                return seconds >= int.MaxValue / 1000 ? int.MaxValue : seconds * 1000;
            }
        }

        /// <summary>
        /// Accepts absolute http(s) URLs; an URL without a scheme gets "http://".
        /// </summary>
        protected static Uri ParseUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException("url");
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) return uri;
            if (url.IndexOf("://", StringComparison.Ordinal) < 0 && Uri.TryCreate("http://" + url, UriKind.Absolute, out uri)) return uri;
            throw new ArgumentException("Not an http URL: " + url, "url");
        }

        /// <summary>
        /// Sends with SendOnce and handles the result: an error status
        /// throws a WebException (ProtocolError) carrying the response, a 3xx with Location raises
        /// Redirected and is followed with a GET (without body) when a handler set Proceed.
        /// </summary>
        private HttpMessage.Response SendFollowingRedirects(Uri uri, HttpMessage.Request request)
        {
            string method = request.Method;
            bool withBody = true;
            while (true)
            {
                ThrowIfDisposed();
                request.Uri = uri;
                var response = SendOnce(uri, method, request, withBody);
                if (response.ResponseUri == null) response.ResponseUri = uri;

                if ((int)response.StatusCode >= 400) throw CreateProtocolError(response);

                var target = GetRedirectTarget(uri, response);
                if (target == null) return response;

                var args = new HttpRedirectEventArgs(target.AbsoluteUri);
                try
                {
                    var handler = Redirected;
                    if (handler != null) handler(this, args);
                }
                catch
                {
                    // The handler's exception leaves unchanged; only the response is closed.
                    response.Dispose();
                    throw;
                }
                if (!args.Proceed) return response;

                response.Dispose();
                Log.WriteLine(LogType.NetworkStream, "Following redirect to {0}", target.AbsoluteUri);
                uri = target;
                method = "GET";
                withBody = false;
            }
        }

        /// <summary>
        /// The absolute Location of a 3xx response (not 304), or null.
        /// </summary>
        protected static Uri GetRedirectTarget(Uri requestUri, HttpMessage.Response response)
        {
            int status = (int)response.StatusCode;
            if (status < 300 || status > 399 || status == 304) return null;
            var location = response.Headers["Location"];
            if (string.IsNullOrEmpty(location)) return null;
            var values = response.Headers.GetValues("Location");
            location = values[0].Trim();
            Uri target;
            if (!Uri.TryCreate(requestUri, location, out target)) return null;
            return target;
        }

        /// <summary>
        /// A WebException like HttpWebRequest's for an error status; the response is closed.
        /// </summary>
        protected static WebException CreateProtocolError(HttpMessage.Response response)
        {
            response.Dispose();
            var message = string.Format(CultureInfo.InvariantCulture, "The remote server returned an error: ({0}) {1}.", (int)response.StatusCode, response.StatusDescription);
            return new WebException(message, null, WebExceptionStatus.ProtocolError, null);
        }

        /// <summary>
        /// State of one BeginSend. The first TryComplete wins: either the finished Send or the
        /// cancellation by Dispose.
        /// </summary>
        private sealed class SendAsyncResult : IAsyncResult
        {
            private readonly object sync = new object();
            private readonly AsyncCallback callback;
            private ManualResetEvent waitHandle;
            private bool completed;
            private bool ended;
            private HttpMessage.Response response;
            private Exception error;

            public SendAsyncResult(HttpConnection owner, AsyncCallback callback, object state)
            {
                Owner = owner;
                this.callback = callback;
                AsyncState = state;
            }

            public HttpConnection Owner { get; private set; }
            public object AsyncState { get; private set; }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { lock (sync) return completed; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    lock (sync)
                    {
                        if (waitHandle == null) waitHandle = new ManualResetEvent(completed);
                        return waitHandle;
                    }
                }
            }

            public bool TryComplete(HttpMessage.Response response, Exception error, bool callbackOnThreadPool)
            {
                lock (sync)
                {
                    if (completed) return false;
                    completed = true;
                    this.response = response;
                    this.error = error;
                    if (waitHandle != null) waitHandle.Set();
                }
                if (callback != null)
                {
                    if (callbackOnThreadPool) ThreadPool.QueueUserWorkItem(_ => InvokeCallback());
                    else InvokeCallback();
                }
                return true;
            }

            private void InvokeCallback()
            {
                try
                {
                    callback(this);
                }
                catch (Exception exc)
                {
                    // An exception escaping a callback would end the process; it is logged instead.
                    Log.WriteLine(LogType.NetworkStream, "BeginSend callback failed: {0}", exc);
                }
            }

            public HttpMessage.Response End()
            {
                if (!IsCompleted) AsyncWaitHandle.WaitOne();
                lock (sync)
                {
                    if (ended) throw new InvalidOperationException("EndSend was already called for this IAsyncResult.");
                    ended = true;
                }
                if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
                return response;
            }
        }
    }
}
