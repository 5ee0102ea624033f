/*
 * Packs a transfer part and its progress into event data; both values are set only by the
 * constructor.
 */
namespace TransferLibrary
{
    using System;

    internal class TransferPartEventArgs : EventArgs
    {
        public FileTransferPart Part { get; private set; }

        public FileTransferProgress Progress { get; private set; }

        public TransferPartEventArgs(FileTransferPart part, FileTransferProgress progress)
        {
            this.Part = part;
            this.Progress = progress;
        }
    }
}
