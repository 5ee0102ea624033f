using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

using TransferLibrary.Steps;
#if !TESTS
using TransferLibrary.Properties;
#endif

namespace TransferLibrary.Managers {
    abstract class Transfer : Interfaces.ITransfer {

        private readonly Object desiredStateSync = new Object();
        private readonly Object serverUrlSync = new Object();
        private readonly Object serverKeySync = new Object();

        Error lastError;

        #region Vars
        // state management 
        TransferLibrary.Steps.StepBase currentStep;
        private FileTransferDesiredState desiredState;

        #region Parts
        private volatile FileTransferPart[] parts;
        #endregion

        // Desired state
        #region Event DesiredState
        public event EventHandler DesiredStateChanged;
        #endregion

        #region Priority
        private int priority;
        #endregion

        #region Event PartProgressChanged
        public event EventHandler<TransferPartEventArgs> PartProgressChanged;
        #endregion

        #region Event PartStateChanged
        public event EventHandler<TransferPartEventArgs> PartStateChanged;
        #endregion

        public virtual void OnPartStateChanged(TransferPartEventArgs e) {
            this.Manager.Checkpoint();
            if (PartStateChanged != null)
                PartStateChanged(this, e);
        }
        public virtual void OnPartProgressChanged(TransferPartEventArgs e) {
            if (PartProgressChanged != null)
                PartProgressChanged(this, e);
        }

        #region MaxSpeed
        public event EventHandler MaxSpeedChanged;
        private volatile int maxSpeed;
        #endregion

        #region ServerUrl
        public event EventHandler ServerUrlUpdated;
        public String ServerUrl {
            get {
                lock (serverUrlSync) {
                    return serverUrl;
                }
            }
            set {
                lock (serverUrlSync) {
                    serverUrl = value;
                }
                if (ServerUrlUpdated != null) ServerUrlUpdated(this, EventArgs.Empty);
            }
        }
        private String serverUrl;
        #endregion

        #region ServerKey
        public event EventHandler ServerKeyUpdated;
        public ServerFileKey ServerKey {
            get {
                lock (serverKeySync) {
                    return serverKey;
                }
            }
            set {
                lock (serverKeySync) {
                    serverKey = value;
                }
                if (ServerKeyUpdated != null) ServerKeyUpdated(this, EventArgs.Empty);
            }
        }
        private ServerFileKey serverKey;
        #endregion

        public event EventHandler LengthUpdated;
        #endregion



        #region General transfer properties
        public Manager Manager { get; private set; }
        public FileTransferType Type { get; private set; }

        public MeasureState Measure { get; private set; }
        #endregion

        #region local file properties
        public long? BytesTotal { get; private set; }
        public string LocalPath { get; set; }
        #endregion

        #region parts
        public FileTransferPart[] Parts {
            get { return parts; }
            private set {
                parts = value;
            }
        }

        public int DesiredPartCount { get; private set; }
        #endregion

        protected abstract FileTransferPart CreatePart(long startAt, long? length, long finishedBytes);




        // Priority
        public int Priority {
            get { return priority; }
            set {
                priority = value;
                Manager.Checkpoint();
            }
        }
        public int PartCount {
            get {
                var p = Parts;
                return (p != null ? p.Length : 0);
            }
        }

        // Max speed
        public int MaxSpeed {
            get { return maxSpeed; }
            set {
                maxSpeed = value;
                if (MaxSpeedChanged != null)
                    MaxSpeedChanged(this, EventArgs.Empty);
            }
        }
        public TimeSpan? EstimateRemainingTime() {
            return Measure.EstimateRemainingTime();
        }
        public long TotalSpeed {
            get {
                return Measure.TotalSpeed;
            }
        }
        public double? GetAverageSpeed() {
            return Measure.GetAverageSpeed();
        }

        public bool AreAllStepsCompleted() {
            return Manager.StepManager.GetNextStep(this) == null;
        }

        private void ExtendParts() {
            var currentParts = this.Parts;

            List<long> points = new List<long>();
            points.Add(0);
            if (currentParts != null) {
                points.AddRange(from p in currentParts select p.StartAt);
                points.AddRange(from p in currentParts select p.StartAt + (p.Length ?? 0));
            }
            long fileSize = (Type == FileTransferType.Download ? (File.Exists(LocalPath) ? (new FileInfo(LocalPath)).Length : 0) : 0);
            points.Add(fileSize);
            long partSize;
            if (BytesTotal.Value > FileTransferManager.MinimumReasonablePartSize * DesiredPartCount) {
                partSize = BytesTotal.Value / DesiredPartCount + 1;
            } else {
                partSize = FileTransferManager.MinimumReasonablePartSize;
            }
            int partCount = (int)(BytesTotal.HasValue ? ((BytesTotal.Value - 1) / partSize + 1) : 1);
            for (int i = 0; i < partCount; i++) {
                var partStart = i * partSize;
                if (partStart < fileSize) // totally completed parts will be handled in next for loop
                    continue;
                points.Add(partStart);
            }
            points.Add(BytesTotal.Value);
            points = points.Distinct().OrderBy(p => p).ToList();

            #region Creating some ungiven part info
            // all ungiven ends now

            if (currentParts != null) {
                for (int i = 0; i < points.Count - 1; i++) {
                    long start = points[i];
                    long end = points[i + 1];
                    foreach (var p in currentParts
                        .Where(p => p.StartAt == start && p.Length == null)) {

                        p.Length = end - start;
                    }
                }
            }

            // Creating the new parts
            var newParts = new List<FileTransferPart>();
            if (currentParts != null) {
                newParts.AddRange(currentParts);
            }
            for (int i = 0; i < points.Count - 1; i++) {
                long start = points[i];
                long end = points[i + 1];

                if (currentParts != null && currentParts.Any(p => p.StartAt < end && p.StartAt + p.Length.Value > start)) {
                    continue;
                }

                var part = CreatePart(start, end - start, 0);

                newParts.Add(part);
            }

            foreach (var p in newParts) {
                if (p.Length != null && p.StartAt + p.Length.Value <= fileSize) {
                    p.UpdateProgress(FileTransferPartState.Finished, p.Length.Value);
                }
            }

            Parts = newParts.ToArray();
            #endregion
        }

        #region controller

        public FileTransferDesiredState DesiredState {
            get {
                lock (desiredStateSync) {
                    return desiredState;
                }

            }
            set {
                lock (desiredStateSync) {
                    if (desiredState == value) return;
                    if (desiredState == FileTransferDesiredState.Completed && value != FileTransferDesiredState.Remove) {
                        return;
                    }
                    desiredState = value;
                    Measure.CheckMeasureStartStop();

                    switch (value) {
                        case FileTransferDesiredState.Run:
                            CleanError();
                            break;
                        default:
                            break;
                    }
                }
                if (DesiredStateChanged != null) {
                    DesiredStateChanged(this, null);
                }
                Manager.Checkpoint();
            }
        }

        public void CleanError() {
            lock (desiredStateSync) {
                lastError = null;
            }
        }

        protected Transfer(Manager manager, FileTransferType type) {
            this.Manager = manager;
            Type = type;
            Measure = new MeasureState(this, desiredStateSync);
        }

        public long BytesCompleted {
            get {
                var p = Parts;
                if (p == null) return 0;
                return p.Sum(p1 => p1.Progress.BytesCompleted);
            }
        }

        public StepBase GetCurrentStep() {
            lock (desiredStateSync) {
                return currentStep;
            }
        }
        public Interfaces.IProgress GetProgress() {
            var cs = GetCurrentStep();
            if (cs != null) {
                return cs.GetProgress();
            }
            else {
                var pds = GetTransferProgress().Cast<Interfaces.IProgressDetail>().ToArray();
                var err = GetLastError();
                if (err != null) {
                    return new Progress(string.Format(Resources.State_Error, err.Message), pds, err);
                }
                switch (DesiredState) {
                    case FileTransferDesiredState.Completed:
                        return new Progress(Resources.State_Completed, pds);
                    case FileTransferDesiredState.Run:
                        return new Progress(Resources.State_Queued, pds);
                    default:
                        return new Progress(Resources.State_Stopped, pds);
                }
            }
        }

        public FileTransferProgress[] GetTransferProgress() { // get the latest (or current) state of the parts
            var p = Parts;
            if (p == null) return new FileTransferProgress[0];
            return p.OrderBy(pi => pi.StartAt).Select(pi => pi.Progress).ToArray();
        }

        public void StopOnError(Exception exc) {
            Log.WriteLine(LogType.ProcessManagement, this, "Stopping on error: " + exc.Message);

            lock (desiredStateSync) {
                var te = TransferException.UnPack(exc);
                if (te != null) {
                    lastError = new Error(te.Message, te, te.DetailNeeded ? te.ToString() : null);
                }
                else {
                    var message = Common.GetExceptionMessage(exc);
                    lastError = new Error(message, exc, exc.ToString());
                }
            }

            if (StepRetryAfterError.IsPermanentException(exc)) {
                Log.WriteLine(LogType.ProcessManagement, this, "Stopping entire transfer...");
                DesiredState = FileTransferDesiredState.Stop;
            }
            else {
                StopCurrentStepAndContinue();
            }
        }
        public void StopOnServerError(string serverError, XmlDocument fullXml) {
            StopOnError(new ServerErrorException(serverError, fullXml, false));
        }

        public Error GetLastError() {
            lock (desiredStateSync) {
                return lastError;
            }
        }

        public void StopCurrentStepAndContinue() {
            var step = GetCurrentStep();

            if (step != null) {
                Log.WriteLine(LogType.ProcessManagement, this, "Stopping current step... {0}", step);
                step.AbortAsync();
            }
            else {
                Log.WriteLine(LogType.ProcessManagement, this, "Stopping current step... nothing to stop");
            }
        }

        public void StartNextStep() {
            var nextStep = Manager.StepManager.GetNextStep(this);

            if (nextStep != null) {
                nextStep.Finished += (s, e) => OnCurrentStepFinished();

                this.currentStep = nextStep;
                nextStep.RunAsync();
                Measure.CheckMeasureStartStop();
            }
            else {
                DesiredState = FileTransferDesiredState.Completed;
            }

        }

        public override string ToString() {
            var ps = Parts;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} {1} ({2})", Type, ServerUrl, LocalPath);
            StepBase cs = GetCurrentStep();
            sb.AppendLine();
            sb.AppendFormat("Step: " + cs.TryGet(s => s.ToString(), "none"));
            sb.AppendLine();
            sb.AppendLine();
            const string format = "{0} {1} {2} {3} {4}";
            sb.AppendFormat(format, "start".PadLeft(10), "size".PadLeft(10), "finished".PadLeft(10), "remaining".PadLeft(10), "state".PadLeft(10));
            sb.AppendLine();
            foreach (var part in ps.OrderBy(p => p.StartAt)) {
                var cp = part.Progress;
                sb.AppendFormat(format, part.StartAt.ToString().PadLeft(10),
                    part.Length.TryGet(l => l.ToString(), "?").PadLeft(10),
                    cp.BytesCompleted.ToString().PadLeft(10),
                    part.Length.TryGet(l => (l - cp.BytesCompleted).ToString(), "?").PadLeft(10),
                    cp.State.ToString().PadLeft(10)
                    );
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void OnCurrentStepFinished() {
            lock (desiredStateSync) {
                if (currentStep != null) {
                    currentStep.Dispose();
                    currentStep = null;
                }
            }
            if (DesiredState == FileTransferDesiredState.Remove) {
                this.Manager.RemoveTransfer(this);
            }
            Manager.Checkpoint();
            Measure.CheckMeasureStartStop();
        }
        #endregion
        /// <summary>
        /// Sets the length of the transferred file
        /// </summary>
        /// <param name="length">The total length of the transferred file</param>
        public void SetLength(long length) {
            BytesTotal = length;
            if (LengthUpdated != null) {
                LengthUpdated(this, EventArgs.Empty);
            }
            Manager.Checkpoint();
        }

        /// <summary>
        /// Removes all temporary files if there are any.
        /// </summary>
        public void RemoveTempFiles() {
            foreach (var part in Parts) {
                part.RemoveTempFile();
            }
        }

        #region Nested Types
        internal class Download : Transfer, Interfaces.ITransferDownload {

            private readonly Object syncGetPartName = new Object();

            /// <summary>
            /// Initializes a new Transfer.Download class.
            /// </summary>
            /// <param name="manager">The manager object that handles other services needed by the transfer instance</param>
            /// <param name="url">The url of the file to download</param>
            /// <param name="localPath">The path to the local file to download into</param>
            /// <param name="desiredParts">The number of parts to split the transfer into</param>
            /// <param name="key">The predecided key for the download, or 'null' if such doesn't exist</param>
            /// <param name="length">The known length of the data to download, or 'null' if such isn't known yet (download first block)</param>
            public Download(Manager manager, string url, string localPath, int desiredParts, ServerFileKey key, long? length) : base(manager, FileTransferType.Download) {
                this.ServerUrl = url;
                this.LocalPath = localPath;
                this.DesiredPartCount = desiredParts;
                this.ServerKey = key;
                this.BytesTotal = length;

                SetupDownloadPartsSplit();
                Measure.InitNew();
            }

            /// <summary>
            /// Sets up the actual transfers splits for the local file.
            /// </summary>
            public void SetupDownloadPartsSplit() {
                if (Parts == null || BytesTotal == null) {
                    InitDownloadParts();
                }
                if (BytesTotal != null) {
                    ExtendParts();
                }
            }

            /// <summary>
            /// Return a new FileStream object that represents a temporary file for the transfer.
            /// </summary>
            /// <returns>The new FileStream object</returns>
            public FileStream GetNewPart() {
                lock (syncGetPartName) {
                    var takenExtensions = from p in GetPartFilePaths()
                                          select Path.GetExtension(p);

                    int n = 1; // always besides .part now
                    string ext;
                    while (takenExtensions.Contains(ext = ".part" + n))
                        n++;
                    var file = new FileInfo(LocalPath + ext);
                    var result = file.Create();
                    file.Attributes |= FileAttributes.Temporary | FileAttributes.NotContentIndexed | FileAttributes.Hidden;

                    return result;
                }
            }

            protected override FileTransferPart CreatePart(long startAt, long? length, long finishedBytes) {
                return new FileTransferPart.Download(this, startAt, length, null, new FileTransferProgress(FileTransferPartState.Stopped, length ?? 0, 0));
            }

            #region Creating the actual splits

            private string[] GetPartFilePaths() {
                var path = Path.GetDirectoryName(LocalPath);
                var fileName = Path.GetFileName(LocalPath);
                return Directory.GetFiles(path, fileName + ".part*");
            }

            private void InitDownloadParts() {
                var foundParts = new List<FileTransferPart>();

                long? length = null;
                foreach (var file in GetPartFilePaths()) {
                    FileStream stream = null;
                    try {
                        stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Write);
                        long? trueLength;
                        var part = FileTransferPart.Download.CreateFromFile(this, stream, out trueLength);
                        if (length != null) {
                            if (length.Value != trueLength) {
                                throw new TransferException(TransferExceptionType.InconsistentTotalSizeInfo);
                            }
                        }
                        else {
                            length = trueLength;
                        }
                        foundParts.Add(part);
                    }
                    catch (Exception exc) {
                        // A fragment that is not taken up is closed, so its file is not left locked.
                        if (stream != null) stream.Dispose();
                        Log.WriteLine(LogType.PartFiles, this, "Error while loading fragment " + file + ": " + exc.Message);
                    }
                }

                var startPart = foundParts.FirstOrDefault(p => p.StartAt == 0);
                if (startPart == null) {
                    startPart = CreatePart(0, null, 0);
                    foundParts.Add(startPart);
                }
                Parts = foundParts.ToArray();
                if (length != null) {
                    BytesTotal = length;
                    ExtendParts();
                }
            }
            #endregion

        }

        internal class Upload : Transfer, Interfaces.ITransferUpload {
            public bool EmailSent { get; set; }
            public bool SavedInFile { get; set; }

            public Upload(Manager manager, string localPath, string description, int desiredPartsCount, ServerFileKey key, string url)
                : base(manager, FileTransferType.Upload) {
                LocalPath = localPath;
                Description = description;
                DesiredPartCount = desiredPartsCount;
                ServerKey = key;
                ServerUrl = url;
                BytesTotal = new FileInfo(localPath).Length;
                ExtendParts();
            }

            public string DownloadUrl { get; set; }

            public string Description { get; set; }


            protected override FileTransferPart CreatePart(long startAt, long? length, long finishedBytes) {
                return new FileTransferPart.Upload(this, startAt, length, new FileTransferProgress(FileTransferPartState.Stopped, length ?? 0, finishedBytes));
            }
        }
        #endregion
    }
}
