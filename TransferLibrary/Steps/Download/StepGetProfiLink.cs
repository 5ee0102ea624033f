/*
 * Replaces the download's server URL with a profi link before the parts run, and is skipped when
 * the URL already parses as one. On its own thread it asks the manager's profi-link service to
 * rewrite the URL, then stores both the rewritten URL and the returned key on the transfer. An
 * exception from that call becomes a transfer error without the permanent flag, while a null key
 * becomes a permanent one.
 */
using System;
using TransferLibrary.Managers;

namespace TransferLibrary.Steps.Download
{
    /// <summary>
    /// Turns the download's link into a profi link, so the parts download with the user's credit.
    /// </summary>
    class StepGetProfiLink : StepAsyncBase<Transfer.Download>
    {
        public StepGetProfiLink(Transfer.Download transfer)
            : base(transfer)
        {
        }

        public override bool IsNeeded()
        {
            return Transfer.Manager.ProfiLinks.ParseUrlProfi(Transfer.ServerUrl) == null;
        }

        protected override void Process()
        {
            // EnsureProfiLink rewrites only this local copy, so a failure leaves
            // Transfer.ServerUrl as it was.
            string url = Transfer.ServerUrl;
            ServerFileKey key;
            try
            {
                key = Transfer.Manager.ProfiLinks.EnsureProfiLink(ref url);
            }
            catch (Exception exc)
            {
                throw new TransferException(Properties.Resources.ErrorDownloadGetProfiLinkFailed, Transfer, exc);
            }
            if (key == null)
                throw new TransferException(Properties.Resources.ErrorDownloadGetProfiLinkFailed, Transfer, isPermanent: true);

            Transfer.ServerUrl = url;
            Transfer.ServerKey = key;
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_Download_Starting;
        }
    }
}
