/*
 * Asks the server to email the download URL and description to the configured address, sending the
 * file id and string as well. The reply may be XML or the bare two bytes "ok". EmailSent is set
 * only when the reply has no error element; otherwise StopOnServerError is called and EmailSent
 * stays false.
 */
using System.Text;
using TransferLibrary.Managers;
using System.IO;
using System.Security.Cryptography;
using TransferLibrary.Steps;
using System.Xml;

namespace TransferLibrary.Steps.Upload
{
    /// <summary>
    /// Send download url by email form address.
    /// </summary>
    class StepReportByEmail : StepAsyncBase<Transfer.Upload>
    {
        public StepReportByEmail(Transfer.Upload transfer)
            : base(transfer)
        {
        }

        protected override void Process()
        {
            HttpPostBodyBuilder.UrlEncoded urlEncMsg = new HttpPostBodyBuilder.UrlEncoded();

            urlEncMsg.AddParameter("h", Transfer.DownloadUrl);
            urlEncMsg.AddParameter("zprava", Transfer.Description);
            urlEncMsg.AddParameter("pro", FileTransferManager.UploadSendEmail);
            urlEncMsg.AddParameter("id", Transfer.ServerKey.ServerId);
            urlEncMsg.AddParameter("retezec", Transfer.ServerKey.FileString);
            
            HttpMessage.Request request = urlEncMsg.PrepareRequestData("POST", false);
            request.Headers["User-Agent"] = "LanteVia Manager";

            XmlDocument xml;
            using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("newmanag_mail.php"), null, request))
            {
                byte[] buffer = FileTransferManager.ReadAllStreamData(response.Stream, (int)response.ContentLength);

                // A bare "ok" is wrapped as new_up with no error child, so the single error check
                // below treats it as success.
                if (buffer.Length == 2 && Encoding.ASCII.GetString(buffer) == "ok") // plain "ok" answer instead of XML
                {
                    xml = new XmlDocument();
                    xml.LoadXml("<new_up>ok</new_up>");
                }
                else
                    xml = FileTransferManager.ReadXmlData(buffer);
            }

            XmlNode error = xml.SelectSingleNode("/new_up/error");
            if (error != null)
            {
                Transfer.StopOnServerError(error.InnerText, xml);
            }
            else
                Transfer.EmailSent = true;
        }

        public override bool IsNeeded()
        {
            // Runs once per upload, and only when an address is configured.
            return !Transfer.EmailSent && !string.IsNullOrEmpty(FileTransferManager.UploadSendEmail);
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_Upload_Completing;
        }
    }
}
