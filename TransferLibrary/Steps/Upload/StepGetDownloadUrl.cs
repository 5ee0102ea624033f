/*
 * Asks the service to generate a download link for an uploaded file and stores it on the transfer.
 * Process posts the server id and file string from the transfer's server key as a URL-encoded
 * form, reads the XML reply and takes the link text. IsNeeded and the reply check share
 * IsDownloadUrl, so the step is skipped once a link is stored. The server key must already be set.
 */
using TransferLibrary.Managers;
using System.Xml;
using TransferLibrary.Steps;
using System.IO;

namespace TransferLibrary.Steps.Upload
{
    /// <summary>
    /// Get download url.
    /// </summary>
    class StepGetDownloadUrl : StepAsyncBase<Transfer.Upload>
    {
        public StepGetDownloadUrl(Transfer.Upload transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Runs until a non-empty download link has been stored.
        /// </summary>
        public override bool IsNeeded()
        {
            return !IsDownloadUrl(Transfer.DownloadUrl);
        }

        /// <summary>
        /// Any non-null, non-empty string counts as a link; whitespace alone still passes.
        /// </summary>
        private static bool IsDownloadUrl(string url)
        {
            return !string.IsNullOrEmpty(url);
        }

        protected override void Process()
        {
            HttpPostBodyBuilder.UrlEncoded urlEncMsg = new HttpPostBodyBuilder.UrlEncoded();
            urlEncMsg.AddParameter("id", Transfer.ServerKey.ServerId);
            urlEncMsg.AddParameter("retezec", Transfer.ServerKey.FileString);

            HttpMessage.Request request = urlEncMsg.PrepareRequestData("POST", false);
            // The request goes to the configured service base address with this relative path
            // appended.
            using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/generate_link.php"), null, request))
            {
                XmlDocument xml = FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);
                // An empty or missing link is reported as a server error and stops the transfer,
                // leaving the link unset.
                string downloadUrl = xml.SelectSingleNode("/new_up/link")?.InnerText;
                if (!IsDownloadUrl(downloadUrl))
                {
                    Transfer.StopOnServerError("Invalid download url!", xml);
                    return;
                }
                // Once the link is stored, IsNeeded returns false, so the step does not run again.
                Transfer.DownloadUrl = downloadUrl;
            }
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_GenerateLink;
        }
    }
}
