namespace TransferLibrary.Managers
{
    using System;
    using TransferLibrary.Interfaces;

    /// <summary>
    /// Names the transfer an IManager event is about.
    /// </summary>
    public class TransferEventArgs : EventArgs
    {
        public ITransfer Transfer { get; private set; }

        public TransferEventArgs(ITransfer transfer)
        {
            Transfer = transfer;
        }
    }
}
