namespace TransferLibrary.Interfaces
{
    using System;
    using System.Collections.Generic;
    using TransferLibrary.Managers;

    /// <summary>
    /// Interface to transfers manager
    /// </summary>
    public interface IManager
    {
        /// <summary>
        /// Event is called when transfer is added into the lists (new transfer instance)
        /// </summary>
        event EventHandler<TransferEventArgs> TransferAdded;
        /// <summary>
        /// Event is called when transfer is removed from the lists
        /// </summary>
        event EventHandler<TransferEventArgs> TransferRemoved;
        /// <summary>
        /// Event is called when desired transfer status or transfer status is changed
        /// </summary>
        event EventHandler<TransferEventArgs> TransferChanged;
        /// <summary>
        /// Event is called when an exception is thrown (TransferException, FileTransferException)
        /// It's not called always in the correct thread, if it's necesssary, the GUI code should ensure the 
        /// correct thread
        /// </summary>
        event EventHandler<ExceptionEventArgs> ExceptionThrown;

        /// <summary>
        /// Creates new downoload and starts it (it's put into correct list - all init)
        /// </summary>
        /// <param name="url">pdf:// url</param>
        /// <param name="localPath">Local path - should be empty or not existing</param>
        /// <param name="desiredParts">Desired parts count</param>
        /// <param name="key">Server key associated with this transfer</param>
        /// <param name="length">Transferring file length (0 or null if unknown)</param>
        /// <returns>New ITransferDownload instance</returns>
        ITransferDownload AddDownload(string url, string localPath, int desiredParts, ServerFileKey key, long? length);
        /// <summary>
        /// Creates new uload and starts it (it's put into correct list - all init)
        /// </summary>
        /// <param name="localPath">Local path - should exist - valid extensions pdf and txt</param>
        /// <param name="description">User description</param>
        /// <param name="desiredPartsCount">Desired parts count</param>
        /// <param name="serverKey">Server request key associated with this transfer (null if not yet created)</param>
        /// <param name="serverUrl">Server url possibly includeing some parameters, to override defaults (hash, sli, etch.) - null if nonw (they're taken from serverKey in transfer's server key). The pdf:// url with paramters expected, since the database could be checked for existing file</param>
        /// <returns>New ITransferUpload instance</returns>
        ITransferUpload AddUpload(string localPath, string description, int desiredPartsCount, ServerFileKey serverKey, string serverUrl);
        /// <summary>
        /// Removes the transfer from lists
        /// </summary>
        /// <param name="transfer">Transfer instance</param>
        void RemoveTransfer(ITransfer transfer);

        /// <summary>
        /// Returns the list of all active transfers
        /// </summary>
        IEnumerable<ITransfer> GetTransfers();

        /// <summary>
        /// Manager for profi link related functions
        /// </summary>
        IProfiLinkManager ProfiLinks { get; }

        /// <summary>
        /// Configuration for currently used app
        /// </summary>
        ConfigBase Config { get; }
    }
}
