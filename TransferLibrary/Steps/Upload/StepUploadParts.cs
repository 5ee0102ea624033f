/*
 * Reduces the states of the upload's progress entries to one transfer state. The checks run in
 * priority order: a single finished entry, then any Progress, then Starting, then Stopped (which
 * maps to Queued), and anything else is Unknown.
 */
using System;
using System.Linq;
using TransferLibrary.Managers;
using System.Net.Sockets;
using TransferLibrary.Steps;
using TransferLibrary.Interfaces;

namespace TransferLibrary.Steps.Upload
{
    /// <summary>
    /// Uploads parts on (one active = n.a.) thread.
    /// </summary>
    class StepUploadParts : StepTransferBase<Transfer.Upload>
    {
        public StepUploadParts(Transfer.Upload transfer)
            : base(transfer)
        {
        }

        protected override FileTransferState GetStateInternal()
        {
            FileTransferPartState[] progresses = Transfer.GetTransferProgress().Select(p => p.State).ToArray();

            // Finished requires exactly one entry: states [Finished, Stopped] give Queued, and
            // [Finished, Finished] give Unknown.
            if (progresses.Length == 1 && progresses.Contains(FileTransferPartState.Finished))
                return FileTransferState.Finished;
            else if (progresses.Contains(FileTransferPartState.Progress))
                return FileTransferState.Progress;
            else if (progresses.Contains(FileTransferPartState.Starting))
                return FileTransferState.Starting;
            else if (progresses.Contains(FileTransferPartState.Stopped))
                return FileTransferState.Queued;
            else
                return FileTransferState.Unknown;
        }
    }
}
