/*
 * Moves one byte range of a file transfer over HTTP, either downloading it into a part file or
 * uploading it as a multipart POST. Every part keeps a locked progress snapshot, and changes to it
 * are forwarded to the owning Transfer. A download runs Start → BeginSend → OnResponse, then loops
 * DownloadAsync → OnRead → TryFinishDownloading until done, and ends in Stop. Each network step is
 * guarded by an AsyncProcessState timeout, and all of it is serialized on connSync. An upload runs
 * Start → BeginSend → OnDataSent → FinishUpload → Stop under clientSync.
 */
using System.IO;
using static TransferLibrary.HttpMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;
using TransferLibrary.Properties;

namespace TransferLibrary
{
    /// <summary>
    /// Base for one byte range of a Transfer, starting at StartAt and spanning Length bytes (null
    /// when unknown). It owns the progress state and how its changes are reported; subclasses
    /// supply Start, Stop and the speed limit.
    /// </summary>
    internal abstract class FileTransferPart
    {
        /// <summary>
        /// Only one of these two events is raised per update: StateChanged when the state differs
        /// from the previous one, ProgressChanged when only the byte count or total changed.
        /// </summary>
        public event EventHandler<TransferPartEventArgs> ProgressChanged;
        public event EventHandler<TransferPartEventArgs> StateChanged;

        /// <summary>
        /// Replaced as a whole on each update, never changed in place. Reads and swaps go through
        /// progressSync, so callers always see a consistent state, total and byte count.
        /// </summary>
        private FileTransferProgress progress;
        private readonly object progressSync = new object();
        public FileTransferProgress Progress
        {
            get
            {
                lock (progressSync)
                {
                    return progress;
                }
            }
        }
        /// <summary>
        /// Builds the new snapshot with Length ?? 0 as its total, so a part of unknown length
        /// reports a total of 0. It swaps the snapshot under the lock and raises the matching event
        /// after the lock is released.
        /// </summary>
        public void UpdateProgress(FileTransferPartState state, long completedBytes)
        {
            var newProgress = new FileTransferProgress(state, Length ?? 0, completedBytes);
            Log.WriteLine(LogType.PartFiles, this, "Updating progress: {0} / {1}", state, completedBytes);

            bool stateChanged;
            lock (progressSync)
            {
                // A repeated update with equal values raises no event at all, so callers may
                // report the same state again freely.
                if (progress.Equals(newProgress)) return;
                stateChanged = progress.State != newProgress.State;
                progress = newProgress;
            }

            if (stateChanged)
            {
                StateChanged.Try(t => t(this, new TransferPartEventArgs(this, newProgress)));
            }
            else
            {
                ProgressChanged.Try(t => t(this, new TransferPartEventArgs(this, newProgress)));
            }
        }
        /// <summary>
        /// Keeps the current byte count. The lock is held across the nested call so no other update
        /// can slip in between reading BytesCompleted and writing the new state. Monitor locks are
        /// reentrant, but this also means the events from this overload fire while progressSync is
        /// held.
        /// </summary>
        public void UpdateProgress(FileTransferPartState newState)
        {
            lock (progressSync)
            {
                UpdateProgress(newState, progress.BytesCompleted);
            }
        }

        /// <summary>
        /// A subclass's Start returns true when it began (or already has) network work, and false
        /// when it did nothing.
        /// </summary>
        public abstract int BytesPerSecond { get; set; }
        public abstract bool Start();
        public abstract void Stop();
        private Transfer transfer;
        public Transfer Transfer
        {
            get { return transfer; }
            private set { transfer = value; }
        }
        private long startAt;
        public long StartAt
        {
            get { return startAt; }
            private set { startAt = value; }
        }
        private long? length;
        public long? Length
        {
            get { return length; }
            set { length = value; }
        }
        /// <summary>
        /// Size of each download read and of the read buffer.
        /// </summary>
        public int TransferBlockSize
        {
            get { return 1024; }
        }

        /// <summary>
        /// Subscribes forwarding handlers first, so every later progress or state change of this
        /// part reaches the owning transfer's OnPartProgressChanged and OnPartStateChanged.
        /// </summary>
        protected FileTransferPart(Transfer transfer, long startAt, long? length, FileTransferProgress progress)
        {
            this.Transfer = transfer;
            this.StartAt = startAt;
            this.Length = length;
            this.progress = progress;

            this.ProgressChanged += (object s, TransferPartEventArgs args) =>
            {
                transfer.OnPartProgressChanged(args);
            };

            this.StateChanged += (object s, TransferPartEventArgs args) =>
            {
                transfer.OnPartStateChanged(args);
            };
        }

        /// <summary>
        /// Redirect handler for HTTP connections. A redirect whose URL ends in the error page with
        /// a numeric code is turned into a TransferException; any other redirect passes through
        /// without effect.
        /// </summary>
        protected static void OnRedirect(object sender, HttpRedirectEventArgs e)
        {
            var match = Regex.Match(e.RedirectUrl, "error.php\\?co=(?<code>\\d+)$");
            if (match.Success)
            {
                int code = int.Parse(match.Groups["code"].Value);
                TransferErrorReason reason;
                try
                {
                    // A code that is not a defined TransferErrorReason value becomes Other. The
                    // catch makes the same fallback for any failure of the lookup.
                    reason = Enum.IsDefined(typeof(TransferErrorReason), code) ? (TransferErrorReason)code : TransferErrorReason.Other;
                }
                catch
                {
                    reason = TransferErrorReason.Other;
                }
                // The localized message is looked up by the key "TransferError_" plus the reason
                // name and formatted with the numeric code.
                string message = Resources.ResourceManager.GetString("TransferError_" + reason, Localizer.Instance.Culture)
                    .TryGet(msg => string.Format(msg, (int)reason));

                bool fileEnded = false;
                bool recoverable = true;
                // Only FileUnavalilable marks the file as ended and the error as not recoverable;
                // every other reason stays recoverable.
                if (reason == TransferErrorReason.FileUnavalilable)
                {
                    fileEnded = true;
                    recoverable = false;
                }
                throw new TransferException(message, null, null, null, null, null, null, null, null, fileEnded, recoverable);
            }
        }

        public virtual void RemoveTempFile()
        {
        }

        /// <summary>
        /// Download part: fetches its range with a GET (ranged when the length is known) and
        /// appends the data to a part file. The part file begins with a signature and a header,
        /// followed by the downloaded bytes.
        /// </summary>
        public class Download : FileTransferPart
        {
            private HttpConnection conn;
            private readonly object connSync = new object();
            private BandwidthControlledStream readStream;
            private byte[] buffer;

            /// <summary>
            /// Files written with a higher header version are rejected by DeserializeHeader; equal
            /// or lower versions are read with the current layout.
            /// </summary>
            private const int HEADER_VERSION = 1;
            private const string SIGNATURE = "LANTEVIA_PART_";

            private int bytesPerSecond;
            /// <summary>
            /// Controller of the one pending network operation (send or read). It is replaced for
            /// each new operation and cancelled by Stop.
            /// </summary>
            private AsyncProcessState currentAsyncProcess;
            private Stream clientStream;

            /// <summary>
            /// Per-operation timeout token. It arms a Planner task on creation; whichever comes
            /// first, the completion callback or the timeout, cancels it, and the other then sees
            /// Cancelled and does nothing.
            /// </summary>
            public class AsyncProcessState
            {
                private readonly Planner.Task timeoutTask;
                public bool Cancelled { get; private set; }

                public void Cancel()
                {
                    // Idempotent: a second call neither flips the flag nor cancels the timer
                    // again.
                    if (Cancelled) return;
                    Cancelled = true;
                    timeoutTask.Cancel();
                }

                public AsyncProcessState(Download part)
                {
                    // Fires after FileTransferManager.ConnectionTimeout seconds. It takes the
                    // part's connSync, the same lock the callbacks hold while checking Cancelled,
                    // so a timeout and a completion cannot both act.
                    this.timeoutTask = Planner.Add(TimeSpan.FromSeconds(FileTransferManager.ConnectionTimeout), () =>
                    {
                        lock (part.connSync)
                        {
                            if (Cancelled) return;
                            Cancelled = true;
                            part.OnTimeouted();
                        }
                    });
                }
            }

            /// <summary>
            /// Stored under connSync and pushed into the active read stream right away. A stream
            /// created later picks the value up through UpdateStreamSpeed.
            /// </summary>
            public override int BytesPerSecond
            {
                get { lock (connSync) { return bytesPerSecond; } }
                set
                {
                    lock (connSync)
                    {
                        bytesPerSecond = value;
                        UpdateStreamSpeed();
                    }
                }
            }

            private void UpdateStreamSpeed()
            {
                if (readStream != null)
                {
                    readStream.ReadSpeed.BytesPerSecond = bytesPerSecond;
                }
            }

            /// <summary>
            /// clientStream may be null (a new part); ClientStream then creates the part file on
            /// first use. A stream passed from CreateFromFile is already positioned at its end.
            /// </summary>
            public Download(Transfer transfer, long startAt, long? length, Stream clientStream, FileTransferProgress progress)
                : base(transfer, startAt, length, progress)
            {
                this.clientStream = clientStream;
                Log.WriteLine(LogType.PartFiles, this, "Download part created");
            }

            public new Transfer.Download Transfer
            {
                get { return (Transfer.Download)base.Transfer; }
            }

            /// <summary>
            /// Metadata stored in front of the data in a part file: signature, Int64 header length,
            /// then version, server URL, StartAt, Length and TotalLength.
            /// </summary>
            public class Header
            {
                public string ServerUrl { get; set; }
                public long StartAt { get; set; }
                public long Length { get; set; }
                public long TotalLength { get; set; }

                public void GetPartInfo(FileTransferPart part)
                {
                    ServerUrl = part.Transfer.ServerUrl;
                    // -1 is written for an unknown part length or file total.
                    Length = part.Length ?? -1;
                    TotalLength = part.Transfer.BytesTotal ?? -1;
                    StartAt = part.StartAt;
                }

                private void DeserializeHeader(BinaryReader sr)
                {
                    // The version is read first so that a newer layout is refused before any field
                    // is interpreted.
                    int version = sr.ReadInt32();
                    if (version > HEADER_VERSION)
                    {
                        throw new TransferException(TransferExceptionType.PartIsFromNewerVersion);
                    }

                    ServerUrl = sr.ReadString();
                    StartAt = sr.ReadInt64();
                    Length = sr.ReadInt64();
                    TotalLength = sr.ReadInt64();
                }

                private void SerializeHeader(BinaryWriter sw)
                {
                    // Field order must match DeserializeHeader exactly. The string is written
                    // length-prefixed by BinaryWriter.
                    sw.Write(HEADER_VERSION);
                    sw.Write(ServerUrl);
                    sw.Write(StartAt);
                    sw.Write(Length);
                    sw.Write(TotalLength);
                    sw.Flush();
                }

                /// <summary>
                /// Validates signature and header and returns the stream position where part data
                /// begins. On return the stream is left at that position.
                /// </summary>
                public long Load(Stream readStream)
                {
                    byte[] sig = Encoding.ASCII.GetBytes(SIGNATURE);
                    // The smallest accepted file must hold the signature plus the eight bytes of the
                    // header length; shorter files are rejected before anything is read.
                    if (readStream.Length < sig.Length + 8) throw new TransferException(TransferExceptionType.UnexpectedEndOfFile);

                    byte[] readSig = new byte[sig.Length];
                    int sigLength = readStream.Read(readSig, 0, readSig.Length);
                    if (sigLength < readSig.Length) throw new TransferException(TransferExceptionType.InvalidSignature);
                    for (int i = 0; i < sig.Length; i++)
                    {
                        if (sig[i] != readSig[i]) throw new TransferException(TransferExceptionType.InvalidSignature);
                    }

                    var br = new BinaryReader(readStream);
                    long headerLength = br.ReadInt64();
                    // end is where the header must finish, computed from the stored length. It is
                    // checked against the file size before any field is parsed.
                    long end = readStream.Position + headerLength;
                    if (readStream.Length < end) throw new TransferException(TransferExceptionType.UnexpectedEndOfFile);

                    DeserializeHeader(br);

                    // A header that parses to fewer or more bytes than its stored length means a
                    // corrupt or incompatible file.
                    if (readStream.Position != end)
                    {
                        throw new TransferException(TransferExceptionType.InvalidHeader);
                    }

                    return end;
                }

                /// <summary>
                /// Writes signature, length and header at the current position and returns the
                /// position after them. When writing starts at 0, that value is the header size
                /// later used as HeaderSize.
                /// </summary>
                public long Save(Stream writeStream)
                {
                    byte[] sig = Encoding.ASCII.GetBytes(SIGNATURE);
                    writeStream.Write(sig, 0, sig.Length);
                    // Serialized into memory first so that its byte length is known before it is
                    // written ahead of it.
                    var headerStream = new MemoryStream();
                    SerializeHeader(new BinaryWriter(headerStream));

                    var bwHeaderLength = new BinaryWriter(writeStream);
                    //write header length
                    bwHeaderLength.Write(headerStream.Length);
                    bwHeaderLength.Flush();
                    //write header
                    writeStream.Write(headerStream.ToArray(), 0, (int)headerStream.Length);
                    return writeStream.Position;
                }
            }

            /// <summary>
            /// Reopens a part file left from an earlier run. The part's data must follow the
            /// header, and the file must belong to the same server URL.
            /// </summary>
            public static Download CreateFromFile(Transfer transfer, FileStream fileStream, out long? totalLength)
            {
                var header = new Header();

                var headerSize = header.Load(fileStream);

                // A file whose stored URL differs from this transfer is refused rather than mixed
                // into it.
                if (header.ServerUrl != transfer.ServerUrl)
                {
                    throw new TransferException(TransferExceptionType.PartIsFromOtherTransfer);
                }

                // Bytes after the header, which are already-downloaded data; they become the
                // resumed BytesCompleted.
                long remainLength = (fileStream.Length - fileStream.Position);
                // Moving to the end makes later writes append after the data already present,
                // which TryFinishDownloading's position check relies on.
                fileStream.Seek(0, SeekOrigin.End);
                // -1 in the header stands for an unknown length or total (see GetPartInfo).
                totalLength = header.TotalLength < 0 ? (long?)null : header.TotalLength;
                var length = header.Length < 0 ? (long?)null : header.Length;

                // Example: header Length 5000 with 3000 data bytes present leaves 2000 missing, so
                // the part resumes as Stopped; 0 or fewer means Finished. An unknown length resumes
                // as Stopped.
                var missingBytes = length - remainLength;
                if (length == null || missingBytes > 0)
                    Log.WriteLine(LogType.PartFiles, transfer, "#" + header.StartAt + ": missing " + missingBytes + "bytes");
                else
                    Log.WriteLine(LogType.PartFiles, transfer, "#" + header.StartAt + ": already completed");

                return new Download(transfer, header.StartAt, length, fileStream,
                    new FileTransferProgress(length == null || missingBytes > 0 ? FileTransferPartState.Stopped : FileTransferPartState.Finished, length ?? 0, remainLength)
                ) { HeaderSize = headerSize };
            }

            protected long HeaderSize { get; set; }

            /// <summary>
            /// Returns false without side effects when the transfer should not run, the range
            /// cannot be requested, the part is already complete, or a connection exists. Any
            /// failure stops the transfer with the error.
            /// </summary>
            public override bool Start()
            {
                Log.WriteLine(LogType.ProcessManagement, this, "Starting part...");
                try
                {
                    if (Transfer.DesiredState != FileTransferDesiredState.Run) return false;
                    // Without a known file size, only the part at offset 0 can run; it downloads
                    // the whole file unranged.
                    if (Transfer.BytesTotal == null && StartAt > 0) return false;
                    bool downloadWholeFile = StartAt == 0 && Transfer.BytesTotal == null;
                    var progress = Progress;
                    // Length ?? 1 treats an unknown length as complete once any byte is present,
                    // unless this is the whole-file download.
                    if (progress.BytesCompleted >= (Length ?? 1) && !downloadWholeFile) return false;
                    lock (connSync)
                    {
                        // A non-null conn means a request is already in flight or streaming, so a
                        // second Start does nothing.
                        if (conn != null) return false;

                        var request = new Request(null, "GET");
                        // The range resumes after the bytes already saved, so a restarted part
                        // does not fetch them again.
                        if (Length != null && !downloadWholeFile)
                        {
                            request.AddRange(StartAt + progress.BytesCompleted, StartAt + Length.Value + 1);
                        }

                        UpdateProgress(FileTransferPartState.Starting, Progress.BytesCompleted);
                        conn = HttpConnection.Create(HttpTransferType.Binary);
                        // Lets an error-page redirect surface as a TransferException.
                        conn.Redirected += OnRedirect;
                        Log.WriteLine(LogType.NetworkStream, this, "Downloading at #" + StartAt + (Length == null ? null : " (" + (Length.Value - progress.BytesCompleted) + "B)"));
                        Log.WriteLine(LogType.NetworkStream, this, request.ToString());

                        // Arms the connection timeout for the request. OnResponse receives this
                        // same object as AsyncState and cancels it.
                        currentAsyncProcess = new AsyncProcessState(this);
                        Log.WriteLine(LogType.NetworkStream, this, "Created controller {0}", RuntimeHelpers.GetHashCode(currentAsyncProcess));
                        conn.BeginSend(Transfer.ServerUrl, request, OnResponse, currentAsyncProcess);
                    }
                    return true;
                }
                catch (Exception exc)
                {
                    Transfer.StopOnError(exc);
                    return false;
                }
            }

            public override void Stop()
            {
                Log.WriteLine(Managers.LogType.ProcessManagement, this, "stopping part...");
                lock (connSync)
                {
                    if (currentAsyncProcess != null)
                    {
                        Log.WriteLine(Managers.LogType.NetworkStream, this, "Stopping controller {0}", RuntimeHelpers.GetHashCode(currentAsyncProcess));
                        // Any callback still pending will find its controller cancelled and return
                        // without touching the streams.
                        currentAsyncProcess.Cancel();
                        currentAsyncProcess = null;
                    }
                    var progress = Progress;
                    // A part already Stopped needs no cleanup and keeps its state; a Finished one
                    // still closes its connection and flushes its file.
                    if (progress.State == FileTransferPartState.Stopped) return;
                    if (readStream != null)
                    {
                        readStream.Dispose();
                        readStream = null;
                    }

                    if (conn != null)
                    {
                        conn.Dispose();
                        conn = null;
                    }
                    // A part whose length is unknown always ends as Stopped here.
                    // TryFinishDownloading sets Length before it calls Stop on a finished read.
                    UpdateProgress(Length == null || progress.BytesCompleted < Length.Value ? FileTransferPartState.Stopped : FileTransferPartState.Finished);
                    // Checks the field rather than ClientStream, so stopping never creates a part
                    // file.
                    if (IsClientStreamOpened)
                    {
                        ClientStream.Flush();
                    }
                }
                Log.WriteLine(LogType.ProcessManagement, this, "part stopped...");
            }

            /// <summary>
            /// Completion of the HTTP request. Under connSync it drops stale or timed-out
            /// completions, opens the bandwidth-limited body stream, checks the reported length and
            /// starts the read loop.
            /// </summary>
            private void OnResponse(IAsyncResult ar)
            {
                var processState = (AsyncProcessState)ar.AsyncState;
                Log.WriteLine(LogType.NetworkStream, this, "OnResponse async {0}, ctrl {1}", RuntimeHelpers.GetHashCode(ar), RuntimeHelpers.GetHashCode(processState));
                try
                {
                    Response response;
                    lock (connSync)
                    {
                        // conn is null after Stop, and Cancelled means the timeout already fired;
                        // either way the response is abandoned.
                        if (conn == null) return;
                        if (processState.Cancelled) return;
                        // Cancelling stops the request timeout; each read that follows arms its
                        // own.
                        processState.Cancel();
                        UpdateProgress(FileTransferPartState.Progress);

                        response = conn.EndSend(ar);
                        readStream = new BandwidthControlledStream(response.Stream);
                        UpdateStreamSpeed();
                    }
                    Log.WriteLine(LogType.NetworkStream, this, response.ToString());
                    // Re-applies the stored speed limit to the new stream, this time outside the
                    // lock held above.
                    BytesPerSecond = BytesPerSecond;
                    if (response.ContentLength >= 0)
                    {
                        long? bytesLeft = Length - progress.BytesCompleted;
                        // The first response of a file of unknown size fixes the transfer length,
                        // and only then can the transfer split the file into parts.
                        if (Transfer.BytesTotal == null)
                        {
                            Transfer.SetLength(response.ContentLength);
                            Transfer.SetupDownloadPartsSplit();
                        }
                        else if (response.ContentLength < bytesLeft && bytesLeft != null)
                        {
                            throw new TransferException(string.Format("Short data (expected bytes {0}, current bytes {1})", bytesLeft, response.ContentLength), httpResponse: response);
                        }
                    }

                    // A ContentLength of -1 (unknown) also reads; only an explicit 0 finishes at
                    // once.
                    if (response.ContentLength != 0)
                    {
                        buffer = new byte[TransferBlockSize];
                        lock (connSync)
                        {
                            DownloadAsync();
                        }
                    }
                    else
                    {
                        // An empty body finishes the part with 0 bytes completed.
                        UpdateProgress(FileTransferPartState.Finished, 0);
                    }
                }
                catch (WebException exc)
                {
                    // A cancelled request (RequestCanceled) is ignored; any other web error stops
                    // the transfer.
                    HandleWebException(exc);
                }
                catch (Exception exc)
                {
                    Transfer.StopOnError(exc);
                }
            }

            /// <summary>
            /// Blocking variant of the read loop. It reads one block at a time under connSync until
            /// the length is reached, or until readStream is cleared by Stop.
            /// </summary>
            private void DownloadSync()
            {
                // An unknown length is capped at int.MaxValue; the loop also ends when
                // TryFinishDownloading stops the part, which clears readStream.
                while (Progress.BytesCompleted < (Length ?? int.MaxValue))
                {
                    int bytes;
                    lock (connSync)
                    {
                        var stream = readStream;
                        if (stream == null) return;
                        int cnt = TransferBlockSize;
                        Log.WriteLine(LogType.NetworkStream, this, string.Format("Reading {0} bytes...", cnt));
                        bytes = stream.Read(buffer, 0, cnt);
                    }
                    TryFinishDownloading(bytes);
                }
            }

            /// <summary>
            /// Downloads part of Transfer via readStream.
            /// Asynchronous.
            /// </summary>
            private void DownloadAsync()
            {
                // The caller must hold connSync. Each read gets a fresh controller, so every block
                // read has its own timeout, and OnRead gets that controller back as AsyncState.
                try
                {
                    int cnt = TransferBlockSize;
                    Log.WriteLine(Managers.LogType.NetworkStream, this, string.Format("Reading {0} bytes...", cnt));
                    currentAsyncProcess = new AsyncProcessState(this);
                    Log.WriteLine(LogType.NetworkStream, this, "Created controller {0}", RuntimeHelpers.GetHashCode(currentAsyncProcess));
                    IAsyncResult asyncResult = readStream.BeginRead(buffer, 0, cnt, OnRead, currentAsyncProcess);
                    Log.WriteLine(LogType.NetworkStream, this, "BeginRead returned async {0}", RuntimeHelpers.GetHashCode(asyncResult));
                }
                catch (WebException exc)
                {
                    HandleWebException(exc);
                }
            }

            

            /// <summary>
            /// Runs from the timer with connSync held, and reports a connection error for the
            /// transfer's server URL.
            /// </summary>
            private void OnTimeouted()
            {
                Log.WriteLine(LogType.NetworkStream, this, "Timeouted...");
                Transfer.StopOnError(new TransferException("Timeout", reason: KnownExceptionReason.ConnectionError, url: new Uri(Transfer.ServerUrl)));
            }

            /// <summary>
            /// RequestCanceled is swallowed; any other status stops the transfer with the
            /// exception.
            /// </summary>
            private void HandleWebException(WebException exc)
            {
                switch (exc.Status)
                {
                    case System.Net.WebExceptionStatus.RequestCanceled:
                        break;
                    default:
                        Transfer.StopOnError(exc);
                        break;
                }
            }

            /// <summary>
            /// Completion of one block read. It saves the block and either finishes the part or
            /// starts the next read, all within the same lock.
            /// </summary>
            private void OnRead(IAsyncResult ar)
            {
                var processState = (AsyncProcessState)ar.AsyncState;
                Log.WriteLine(LogType.NetworkStream, this, "OnRead async {0}, ctrl {1}", RuntimeHelpers.GetHashCode(ar), RuntimeHelpers.GetHashCode(ar.AsyncState));

                try
                {
                    lock (connSync)
                    {
                        if (readStream == null) return;
                        // A cancelled controller means Stop or the timeout already acted, so the
                        // late read result is dropped without EndRead.
                        if (processState.Cancelled) return;
                        processState.Cancel();
                        Log.WriteLine(LogType.NetworkStream, this, "EndRead async {0}", RuntimeHelpers.GetHashCode(ar));
                        int bytes = readStream.EndRead(ar);
                        bool finished = TryFinishDownloading(bytes);
                        // The chain continues only from here; each completed read starts exactly
                        // one new read while it still holds connSync.
                        if (!finished)
                        {
                            Log.WriteLine(Managers.LogType.NetworkStream, this, "Continuing...");
                            DownloadAsync();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogType.NetworkStream, this, "Stopping on error: {0}", exc);
                    Transfer.StopOnError(exc);
                }
            }

            /// <summary>
            /// Maps a file offset in the download to an offset in the part file. Example: StartAt
            /// 10000, HeaderSize 60, data position 10500 gives 10500 - 10000 + 60 = 560.
            /// </summary>
            private long DataPositionToFilePosition(long dataPosition)
            {
                return dataPosition - StartAt + HeaderSize;
            }

            /// <summary>
            /// Writes one received block to the part file and updates progress. It returns true
            /// when the part is complete, after having stopped it.
            /// </summary>
            private bool TryFinishDownloading(int bytes)
            {
                // A zero-byte read before the part is complete is treated as the server ending the
                // stream; only a part of unknown length ends normally there.
                if (bytes == 0 && Length != null)
                {
                    throw new TransferException("Server stopped data stream!", transfer: Transfer);
                }

                // The part file must end exactly where the saved byte count says. A mismatch would
                // misplace data, so it is reported as permanent.
                long totalBytes = Progress.BytesCompleted;
                long pos = ClientStream.Position;
                long expectedPos = DataPositionToFilePosition(StartAt + totalBytes);
                if (pos != expectedPos)
                {
                    throw new TransferException(string.Format("Invalid file position, extra bytes: {0}!", pos - expectedPos), transfer: Transfer, isPermanent: true);
                }

                // Bytes beyond the part's end are dropped. Example: Length 5000, 4500 completed,
                // 1024 read gives overlap 524, so 500 bytes are written and the count reaches
                // 5000.
                long overlap = Length == null ? 0 : (totalBytes + bytes - Length.Value);
                if (overlap < 0) overlap = 0;
                if (bytes > 0)
                {
                    Log.WriteLine(Managers.LogType.PartFiles, this, "Saving bytes at {0}: {1} - {2}", pos, bytes, overlap);
                    ClientStream.Write(buffer, 0, bytes - (int)overlap);

                    long newPos = ClientStream.Position;
                    Log.WriteLine(Managers.LogType.PartFiles, this, "Bytes saved, new position: {0}", newPos);
                    if (newPos != (pos + bytes - (int)overlap))
                    {
                        throw new TransferException("Invalid file position after write operation!", transfer: Transfer, isPermanent: true);
                    }
                }

                // Counts only the bytes actually written, never the dropped overlap.
                long newCompleted = totalBytes + bytes - overlap;
                bool finished = bytes == 0 || (Length != null && newCompleted >= Length.Value);

                // The speed history gets the full number of bytes read, including any overlap.
                Transfer.Measure.History.ReportBytes(bytes);
                if (finished)
                {
                    // The end of a reply without a length gives the part's and the file's length.
                    if (Length == null)
                    {
                        Length = newCompleted;
                        Transfer.SetLength(newCompleted);
                    }
                    // The Finished update comes first, so Stop sees a state other than Stopped and
                    // still disposes the connection and flushes the file. Its own Finished update
                    // then equals the current one and raises no event.
                    UpdateProgress(FileTransferPartState.Finished, newCompleted);
                    Stop();
                    return true;
                }
                else
                {
                    UpdateProgress(FileTransferPartState.Progress, newCompleted);
                    return false;
                }
            }

            /// <summary>
            /// Lazily creates the part file with its header on first access, which also sets
            /// HeaderSize.
            /// </summary>
            public Stream ClientStream
            {
                get
                {
                    if (clientStream == null)
                    {
                        clientStream = CreateNewPartStream();
                        Log.WriteLine(LogType.PartFiles, this, "client stream created");
                    }
                    return clientStream;
                }
            }

            /// <summary>
            /// Gets a new file from the transfer and writes this part's header at its start. The
            /// returned position becomes HeaderSize, the offset where data begins.
            /// </summary>
            private FileStream CreateNewPartStream()
            {
                var stream = Transfer.GetNewPart();

                Log.WriteLine(Managers.LogType.PartFiles, this, "Creating stream for {0}", stream.Name);
                var header = new Header();
                header.GetPartInfo(this);
                HeaderSize = header.Save(stream);
                Log.WriteLine(Managers.LogType.PartFiles, this, "Stream prepared for {0}", stream.Name);
                return stream;
            }

            public bool IsClientStreamOpened
            {
                get { return clientStream != null; }
            }

            /// <summary>
            /// Closes and deletes the part file if one is open. Afterwards ClientStream would
            /// create a fresh file with a new header.
            /// </summary>
            public override void RemoveTempFile()
            {
                if (clientStream != null)
                {
                    var fs = (FileStream)ClientStream;
                    fs.Close();
                    File.Delete(fs.Name);
                    clientStream = null;
                }
            }
        }

        /// <summary>
        /// Upload part: posts the byte range StartAt..StartAt+Length of the local file as a
        /// multipart form and treats the server's XML reply as the result. Length must be known.
        /// </summary>
        public class Upload : FileTransferPart
        {
            private BandwidthControlledStream readStream;
            private FileStream readFileStream;
            private HttpConnection client;
            private readonly object clientSync = new object();
            int bytesPerSecond;

            public Upload(Transfer.Upload transfer, long startAt, long? length, FileTransferProgress progress) : base(transfer, startAt, length, progress)
            {
                
            }


            public new Transfer.Upload Transfer
            {
                get { return (Transfer.Upload)base.Transfer; }
            }

            public string FilePartString { get; set; }
            public int PartIndex { get; set; }
            public string MD5 { get; set; }

            /// <summary>
            /// Stored under clientSync and applied at once to a running upload's stream; Start
            /// applies the stored value to each new stream.
            /// </summary>
            public override int BytesPerSecond
            {
                get { lock (clientSync) { return bytesPerSecond; } }
                set
                {
                    lock (clientSync)
                    {
                        bytesPerSecond = value;
                        if (readStream != null)
                        {
                            readStream.ReadSpeed.BytesPerSecond = value;
                        }
                    }
                }
            }
            /// <summary>
            /// Runs only from the Stopped state. On failure it releases the file and connection
            /// through Stop and then stops the transfer with the error.
            /// </summary>
            public override bool Start()
            {
                try
                {
                    if (Transfer.DesiredState != FileTransferDesiredState.Run) return false;
                    var progress = Progress;
                    if (progress.State != FileTransferPartState.Stopped) return false;

                    lock (clientSync)
                    {
                        // An existing client means the upload is already running, which counts as
                        // started.
                        if (client != null) return true;
                        var url = "http://" + Transfer.ServerUrl + "/mulup/upload.php";
                        readFileStream = new FileStream(Transfer.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                        var data = new HttpPostBodyBuilder.Multipart();
                        data.AddParameter("id", Transfer.ServerKey.ServerId);
                        data.AddParameter("cast", PartIndex.ToString());
                        data.AddParameter("retezec", FilePartString);
                        // The file part is a window of Length bytes from StartAt; Length.Value
                        // throws when the length is unknown, and the catch below handles that.
                        data.AddData("userfile", new LimitedReadStream(readFileStream, StartAt, Length.Value), readFileStream.Name, HttpPostBodyBuilder.Multipart.GetMimeType(readFileStream.Name));

                        var request = data.PrepareRequestData("POST", true);
                        UpdateProgress(FileTransferPartState.Progress, Progress.BytesCompleted);

                        // The request body is used both as a bandwidth-limited stream and as a
                        // watched stream; the speed limit is applied before sending begins.
                        readStream = ((BandwidthControlledStream)request.Stream);
                        readStream.ReadSpeed.BytesPerSecond = bytesPerSecond;
                        
                        ((WatchedStream)request.Stream).BeforeRead += (s, e) =>
                        {
                            // Progress grows as the body is read for sending, so it reflects bytes
                            // handed to the connection rather than bytes the server confirmed.
                            Transfer.Measure.History.ReportBytes(e.Bytes);
                            UpdateProgress(Progress.State, Progress.BytesCompleted + e.Bytes);
                        };
                        client = HttpConnection.Create(HttpTransferType.Binary);
                        // No async state is passed, and no timeout is armed for uploads here.
                        client.BeginSend(url, request, OnDataSent, null);
                        Log.WriteLine(LogType.NetworkStream, this, "#" + PartIndex + ": upload started at #" + StartAt);
                    }
                    return true;
                }
                catch (Exception exc)
                {
                    Stop();
                    Transfer.StopOnError(exc);
                    return false;
                }
            }

            private void OnDataSent(IAsyncResult ar)
            {
                try
                {
                    lock (clientSync)
                    {
                        // A null client means Stop already ran, so the late completion is ignored.
                        if (client == null) return;
                        var responseStream = client.EndSend(ar);
                        FinishUpload(responseStream.Stream, responseStream.ContentLength);
                    }
                }
                catch (Exception exc)
                {
                    Stop();
                    Transfer.StopOnError(exc);
                }
            }

            /// <summary>
            /// Reads the XML reply. An error element under new_up fails the part and reports the
            /// server's error text; otherwise the part is marked Finished with its full length.
            /// </summary>
            private void FinishUpload(Stream responseStream, long contentLength)
            {
                var xDoc = FileTransferManager.ReadXmlStream(responseStream, (int)contentLength);
                var errorNode = xDoc.SelectSingleNode("/new_up/error");
                if (errorNode != null)
                {
                    // The byte count is reset to 0 because a retry sends the whole range again.
                    UpdateProgress(FileTransferPartState.Stopped, 0);
                    Transfer.StopOnServerError(errorNode.InnerText, xDoc);
                    Stop();
                }
                else
                {
                    Log.WriteLine(LogType.ProcessManagement, this, "#" + PartIndex + ": Upload completed");
                    UpdateProgress(FileTransferPartState.Finished, Length.Value);
                    Stop();
                }
            }

            /// <summary>
            /// Scales the bytes sent to the part's length. Example: Length 1000, 300 of 1200 total
            /// bytes sent gives 1000 * 300 / 1200 = 250. Nothing is reported once all bytes are
            /// sent.
            /// </summary>
            void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
            {
                Log.WriteLine(LogType.NetworkStream, this, "#" + PartIndex + ": Upload progress changed: " + e.BytesSent + "/" + e.TotalBytesToSend);
                if (e.BytesSent < e.TotalBytesToSend)
                {
                    var newExactProgress = Length.Value * e.BytesSent / e.TotalBytesToSend;
                     
                    UpdateProgress(FileTransferPartState.Progress, newExactProgress);
                }
            }

            /// <summary>
            /// Releases the stream, the connection and the local file. Progress is then either kept
            /// at Finished with the full length or reset to Stopped with 0, since an unfinished
            /// upload restarts from its beginning.
            /// </summary>
            public override void Stop()
            {
                lock (clientSync)
                {
                    readStream = null;
                    if (client != null)
                    {
                        client.Dispose();
                        client = null;
                    }
                    if (readFileStream != null)
                    {
                        readFileStream.Dispose();
                        readFileStream = null;
                    }
                    if (Progress.BytesCompleted < Length.Value)
                    {
                        UpdateProgress(FileTransferPartState.Stopped, 0);
                    }
                    else
                    {
                        UpdateProgress(FileTransferPartState.Finished, Length.Value);
                    }
                }
                // Logged on every call, including after a completed upload.
                Log.WriteLine(LogType.ProcessManagement, this, "Upload at #" + StartAt + " aborted");
            }
        }
    }
}
