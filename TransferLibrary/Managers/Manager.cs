/*
 * Keeps the in-memory list of transfers behind IManager, adding downloads and uploads, removing
 * them, and raising events when the list or a transfer changes. Each change to the list is
 * followed by Checkpoint from the base scheduler, which queues a pass that starts or stops
 * transfers against that list. Readers get an array copy taken under the list's own lock, so the
 * scheduler and event handlers can walk it while other threads add or remove entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TransferLibrary.Interfaces;

namespace TransferLibrary.Managers
{
    internal class Manager : RunningTransfersManager, IManager
    {
        private readonly List<Transfer> transferList;
        /// <summary>
        /// Guards every read and write of transferList. It is not held while events are raised or
        /// while Checkpoint runs.
        /// </summary>
        private readonly object transferListSync = new object();

        public event EventHandler<TransferEventArgs> TransferAdded;
        public event EventHandler<TransferEventArgs> TransferRemoved;
        public event EventHandler<TransferEventArgs> TransferChanged;
        protected virtual void OnTransferChanged(ITransfer transfer)
        {
            var handler = TransferChanged;
            if (handler != null)
                handler(this, new TransferEventArgs(transfer));
        }

        public event EventHandler<ExceptionEventArgs> ExceptionThrown;

        public StepManager StepManager
        {
            get;
            set;
        }

        public ProfiLinkManager ProfiLinks
        {
            get;
            private set;
        }

        public Manager()
        {
            this.StepManager = new StepManager();
            transferList = new List<Transfer>();
            ProfiLinks = new ProfiLinkManager();
        }

        /// <summary>
        /// Reports a failure from a scheduler pass to ExceptionThrown subscribers with a null
        /// sender. With no subscriber, the exception goes no further here.
        /// </summary>
        protected override void OnException(Exception exc)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(null, new ExceptionEventArgs(exc));
            }
        }
        IProfiLinkManager IManager.ProfiLinks
        {
            get
            {
                return ProfiLinks;
            }
        }
        IEnumerable<ITransfer> IManager.GetTransfers()
        {
            return GetTransfers();
        }

        /// <summary>
        /// Returns a snapshot, so the duplicate check and the scheduler's pass never enumerate the
        /// live list while another thread changes it.
        /// </summary>
        protected override IEnumerable<Transfer> GetTransfers()
        {
            lock (transferListSync)
                return transferList.ToArray();
        }

        public ITransferDownload AddDownload(string url, string localPath, int desiredParts, ServerFileKey key, long? length)
        {
            EnsureNotInListYet(localPath);

            var transfer = new Transfer.Download(this, url, localPath, desiredParts, key, length);
            AddTransfer(transfer);
            return transfer;
        }

        public ITransferUpload AddUpload(string localPath, string description, int desiredPartsCount, ServerFileKey serverKey, string serverUrl)
        {
            EnsureNotInListYet(localPath);

            var transfer = new Transfer.Upload(this, localPath, description, desiredPartsCount, serverKey, serverUrl);
            AddTransfer(transfer);
            return transfer;
        }

        /// <summary>
        /// Compares local paths with ordinary string equality, so paths that differ only in case or
        /// spelling are not treated as duplicates.
        /// </summary>
        private void EnsureNotInListYet(string localPath)
        {
            if (GetTransfers().Any(t => t.LocalPath == localPath))
            {
                throw new ApplicationException("Duplicate file transfer.");
            }
        }

        /// <summary>
        /// A transfer whose steps are all done is marked Completed before Checkpoint, so the pass
        /// does not see it as ready to run. Handlers for the transfer's own events are attached
        /// only after TransferAdded is raised, and each one forwards to TransferChanged.
        /// </summary>
        public ITransfer AddTransfer(Transfer transfer)
        {
            lock (transferListSync)
                transferList.Add(transfer);
            if (transfer.AreAllStepsCompleted())
            {
                transfer.DesiredState = FileTransferDesiredState.Completed;
            }
            Checkpoint();
            if (TransferAdded != null)
                TransferAdded(null, new TransferEventArgs(transfer));
            transfer.DesiredStateChanged += (s, e) => OnTransferChanged(transfer);
            transfer.ServerKeyUpdated += (s, e) => OnTransferChanged(transfer);
            transfer.LengthUpdated += (s, e) => OnTransferChanged(transfer);
            return transfer;
        }

        void IManager.RemoveTransfer(ITransfer transfer)
        {
            RemoveTransfer((Transfer) transfer);
        }
        /// <summary>
        /// Marks the transfer for removal first. Only when no step is running are its temp files
        /// deleted and the transfer dropped from the list, followed by Checkpoint and
        /// TransferRemoved. While a step runs, the call only records the Remove state. A transfer
        /// that is not in the list still has its temp files removed, but no event is raised.
        /// </summary>
        public void RemoveTransfer(Transfer transfer)
        {
            transfer.DesiredState = FileTransferDesiredState.Remove;
            if (transfer.GetCurrentStep() == null)
            {
                transfer.RemoveTempFiles();
                lock (transferListSync)
                {
                    if (!transferList.Contains(transfer))
                        return;

                    transferList.Remove(transfer);
                }
                Checkpoint();
                if (TransferRemoved != null)
                    TransferRemoved(null, new TransferEventArgs(transfer));
            }
        }
    }
}
