using System;
using System.Linq;
using System.Threading;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;

namespace TransferLibrary.Steps
{
    /// <summary>
    /// Runs the transfer's parts: keeps at most MaxThreadsPerFile of them running, shares the
    /// transfer's speed limit among them and finishes once every part is finished, or once all
    /// parts have stopped after an abort. Part events only queue a pass, so no part callback,
    /// which may hold its part's lock, ever waits for this step's lock.
    /// </summary>
    abstract class StepTransferBase<T> : StepBase where T : Transfer
    {
        private readonly object sync = new object();
        private volatile bool aborted;
        private bool finished;
        private FileTransferPart[] knownParts;

        protected StepTransferBase(T transfer)
        {
            Transfer = transfer;
        }

        public T Transfer { get; private set; }

        protected abstract FileTransferState GetStateInternal();

        public override bool IsNeeded()
        {
            var parts = Transfer.Parts;
            return parts == null || parts.Any(p => p.Progress.State != FileTransferPartState.Finished);
        }

        private static bool IsRunning(FileTransferPart part)
        {
            return part.Progress.State.In(FileTransferPartState.Starting, FileTransferPartState.Progress);
        }

        public override void RunAsync()
        {
            Transfer.PartStateChanged += OnPartStateChanged;
            Transfer.PartProgressChanged += OnPartProgressChanged;
            Transfer.MaxSpeedChanged += OnMaxSpeedChanged;
            Schedule();
        }

        private void Schedule()
        {
            ThreadPool.QueueUserWorkItem(s => StartParts());
        }

        private void OnPartStateChanged(object sender, TransferPartEventArgs e)
        {
            Schedule();
        }

        /// <summary>
        /// A download of unknown size is split while its first part runs; the new parts are
        /// started as soon as they show up.
        /// </summary>
        private void OnPartProgressChanged(object sender, TransferPartEventArgs e)
        {
            if (Transfer.Parts != knownParts) Schedule();
        }

        private void OnMaxSpeedChanged(object sender, EventArgs e)
        {
            Schedule();
        }

        /// <summary>
        /// Starts waiting parts up to the thread limit (or stops them all after an abort), then
        /// splits the speed limit among the running ones; finishes the step when nothing is left
        /// to run.
        /// </summary>
        private void StartParts()
        {
            lock (sync)
            {
                if (finished) return;
                var parts = knownParts = Transfer.Parts;
                if (aborted)
                {
                    foreach (var part in parts.Where(IsRunning)) part.Stop();
                }
                else
                {
                    foreach (var part in parts.Where(p => p.Progress.State == FileTransferPartState.Stopped))
                    {
                        if (parts.Count(IsRunning) >= Transfer.Manager.Config.MaxThreadsPerFile) break;
                        part.Start();
                    }
                }

                var runningParts = parts.Where(IsRunning).ToArray();
                foreach (var part in runningParts)
                {
                    part.BytesPerSecond = Transfer.MaxSpeed / runningParts.Length;
                }

                if (aborted ? runningParts.Length == 0 : parts.All(p => p.Progress.State == FileTransferPartState.Finished))
                {
                    finished = true;
                    OnFinished();
                }
            }
        }

        public override void AbortAsync()
        {
            aborted = true;
            Schedule();
        }

        public override IProgress GetProgress()
        {
            var details = Transfer.GetTransferProgress().Cast<IProgressDetail>().ToArray();
            return new Progress(GetStateText(), details);
        }

        protected override string GetStateText()
        {
            if (aborted) return Properties.Resources.State_Stopping;
            var state = GetStateInternal();
            switch (state)
            {
                case FileTransferState.Queued:
                    return Properties.Resources.State_Queued;
                case FileTransferState.Stopping:
                    return Properties.Resources.State_Stopping;
                case FileTransferState.Stopped:
                    return Properties.Resources.State_Stopped;
                default:
                    return Properties.Resources.ResourceManager.GetString("State_" + Transfer.Type + "_" + state, Properties.Resources.Culture)
                        ?? Properties.Resources.ResourceManager.GetString("State_" + Transfer.Type + "_Unknown", Properties.Resources.Culture);
            }
        }

        public override void Dispose()
        {
            Transfer.PartStateChanged -= OnPartStateChanged;
            Transfer.PartProgressChanged -= OnPartProgressChanged;
            Transfer.MaxSpeedChanged -= OnMaxSpeedChanged;
        }
    }
}
