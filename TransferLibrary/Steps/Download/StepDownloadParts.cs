using System.Linq;
using TransferLibrary.Managers;

namespace TransferLibrary.Steps.Download
{
    /// <summary>
    /// Downloads the parts into their part files.
    /// </summary>
    class StepDownloadParts : StepTransferBase<Transfer.Download>
    {
        public StepDownloadParts(Transfer.Download transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Data flowing in any part means progress; otherwise a connecting part means starting,
        /// and all parts finished means finished.
        /// </summary>
        protected override FileTransferState GetStateInternal()
        {
            var states = Transfer.GetTransferProgress().Select(p => p.State).ToArray();
            if (states.Contains(FileTransferPartState.Progress))
                return FileTransferState.Progress;
            if (states.Contains(FileTransferPartState.Starting))
                return FileTransferState.Starting;
            if (states.All(s => s == FileTransferPartState.Finished))
                return FileTransferState.Finished;
            return FileTransferState.NotStarted;
        }
    }
}
