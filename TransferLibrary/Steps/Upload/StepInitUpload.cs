/*
 * Registers an upload with the server and gets a server id string for each part, computing MD5
 * hashes along the way. Without a server key, it hashes the whole file, announces it through
 * new_up.php, then announces every part. With a key, it asks view_part.php which parts the server
 * knows and updates the local parts from the reply. If every part is finished, the transfer
 * completes; otherwise only parts still lacking an id are hashed and announced through
 * new_part.php. The whole-file hash fills the bar up to 0.5, and part hashes map into 0.5 to 1.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using TransferLibrary.Managers;
using System.IO;
using System.Security.Cryptography;
using TransferLibrary.Steps;

namespace TransferLibrary.Steps.Upload
{
    /// <summary>
    /// Inits file upload.
    /// Checks if all parts are uploaded.
    /// Creates parts to upload if not exist.
    /// </summary>
    class StepInitUpload : StepAsyncBase<Transfer.Upload>
    {
        public StepInitUpload(Transfer.Upload transfer)
            : base(transfer)
        {

        }

        protected override void Process()
        {
            using (FileStream fs = new FileStream(Transfer.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A key whose ServerId is null is treated the same as no key.
                if (Transfer.ServerKey == null || Transfer.ServerKey.ServerId == null)
                {
                    // if file is going to be created firstly
                    ReportNewUpload(fs);
                }
                else
                {
                    // if file is existing, create parts to upload
                    XmlDocument xml = GetUploadedPartsInfoXml();

                    // When the server reports an error, the transfer is stopped and no parts are
                    // announced.
                    XmlNode error = xml.SelectSingleNode("/new_up/error");
                    if (error != null)
                    {
                        Transfer.StopOnServerError(error.InnerText, xml);
                        return;
                    }

                    if (Transfer.Parts != null)
                    {
                        UpdatePartsInfo(xml);

                        // Every part is already finished on the server, so nothing is left to
                        // announce.
                        if (Transfer.Parts.All(p => p.Progress.State == FileTransferPartState.Finished))
                        {
                            Transfer.DesiredState = FileTransferDesiredState.Completed;
                            return;
                        }
                    }

                    Transfer.Measure.InitNew();
                }

                if (Transfer.Parts != null) // if not reset due to error
                {
                    // Checked before hashing and the network request.
                    if (Aborted) return;

                    ReportParts(fs);
                }
            }
        }

        private void ReportParts(FileStream fs)
        {
            HttpPostBodyBuilder.UrlEncoded urlEncMsg = new HttpPostBodyBuilder.UrlEncoded();

            // partNo is the 1-based position of each part in Parts and advances for every part.
            // partArrIndex is the 0-based request-array slot and advances only for announced
            // parts. If parts 1 and 2 already have ids, part 3 is sent as cast[0]=3.
            int partNo = 1, partArrIndex = 0;
            foreach (FileTransferPart op in Transfer.Parts)
            {
                // report only new parts
                FileTransferPart.Upload part = (FileTransferPart.Upload)op;
                if (!string.IsNullOrEmpty(part.FilePartString))
                {
                    partNo++;
                    continue;
                }

                // A computed hash is kept on the part, so a repeated run does not hash it again.
                if (string.IsNullOrEmpty(part.MD5))
                    part.MD5 = GetMD5(fs, part.StartAt, part.Length.Value, pos =>
                        SetCompleted((part.StartAt + pos) / (double)(fs.Length * 2) + 0.5));

                ServerFileKey fileKey = Transfer.ServerKey;
                urlEncMsg.AddParameter("id[" + partArrIndex + "]", fileKey.ServerId);
                urlEncMsg.AddParameter("cast[" + partArrIndex + "]", partNo.ToString());
                urlEncMsg.AddParameter("MD5[" + partArrIndex + "]", part.MD5);
                urlEncMsg.AddParameter("retezec[" + partArrIndex + "]", fileKey.FileString);
                urlEncMsg.AddParameter("velikost[" + partArrIndex + "]", part.Length.Value.ToString());
            
                partNo++;
                partArrIndex++;
            }

            HttpMessage.Request request = urlEncMsg.PrepareRequestData("POST", false);
            XmlDocument xml;
            // All new parts go in one request, and the reply lists them by part number.
            using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/new_part.php"), null, request))
                xml = FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);

            // set ids
            partNo = 1;
            foreach (FileTransferPart p in Transfer.Parts)
            {
                // report only new parts
                FileTransferPart.Upload part = (FileTransferPart.Upload)p;
                if (!string.IsNullOrEmpty(part.FilePartString))
                {
                    partNo++;
                    continue;
                }

                // The reply entry is found by cislo_casti equal to partNo. If one is missing, an
                // exception is thrown; parts already assigned in this loop keep their ids, while
                // the rest stay unassigned, so IsNeeded remains true.
                XmlNode idNode = xml.SelectSingleNode("/new_up/part[cislo_casti='" + partNo + "']/retezec");
                if (idNode == null)
                    throw new ApplicationException("Cannot get part id for #" + partNo);
                part.FilePartString = idNode.InnerText;
                part.PartIndex = partNo;
                Log.WriteLine(LogType.WebServices, 
                    "Notify: new_part [" + part.PartIndex + "], md5 " + part.MD5);

                partNo++;
            }
        }

        private void UpdatePartsInfo(XmlDocument xml)
        {
            foreach (XmlNode partNode in xml.SelectNodes("/new_up/part"))
            {
                // Server part numbers are 1-based, so number 3 maps to Parts[2]. A non-numeric
                // value or a number beyond the array throws.
                int partIndex = int.Parse(partNode.SelectSingleNode("cislo_casti").InnerText);
                FileTransferPart.Upload part = (FileTransferPart.Upload)Transfer.Parts[partIndex - 1];
                part.PartIndex = partIndex;
                part.FilePartString = partNode.SelectSingleNode("retezec").InnerText;

                // Parts the server has not marked done with "1" are reset to Stopped with 0 bytes,
                // so they are uploaded again.
                bool finished = partNode.SelectSingleNode("dokonceno").InnerText == "1";
                if (finished)
                    part.UpdateProgress(FileTransferPartState.Finished, part.Length.Value);
                else
                    part.UpdateProgress(FileTransferPartState.Stopped, 0);
            }
        }

        private XmlDocument GetUploadedPartsInfoXml()
        {
            HttpPostBodyBuilder.UrlEncoded urlEncMsg = new HttpPostBodyBuilder.UrlEncoded();

            ServerFileKey fileKey = Transfer.ServerKey;
            urlEncMsg.AddParameter("id", fileKey.ServerId);
            urlEncMsg.AddParameter("retezec", fileKey.FileString);

            HttpMessage.Request request = urlEncMsg.PrepareRequestData("POST", false);

            using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/view_part.php"), null, request))
                return FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);
        }

        private void ReportNewUpload(FileStream fs)
        {
            // report new file upload
            HttpPostBodyBuilder.UrlEncoded urlEncMsg = new HttpPostBodyBuilder.UrlEncoded();

            urlEncMsg.AddParameter("nazev", Path.GetFileName(Transfer.LocalPath));
            urlEncMsg.AddParameter("popis", Transfer.Description);
            urlEncMsg.AddParameter("text", null);
            // Progress here is pos / (2 × file length), so hashing the whole file covers 0 to 0.5
            // of the bar.
            urlEncMsg.AddParameter("MD5", GetMD5(fs, 0, fs.Length, pos => SetCompleted((double)pos / (fs.Length * 2))));
            urlEncMsg.AddParameter("pocet_casti", Transfer.Parts.Length.ToString());
            urlEncMsg.AddParameter("velikost", fs.Length.ToString());
            urlEncMsg.AddParameter("partnerske_id", FileTransferManager.PartnerID);

            HttpMessage.Request request = urlEncMsg.PrepareRequestData("POST", false);
            XmlDocument xml;
            using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/new_up.php"), null, request))
                xml = FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);

            // The key and server URL come from the reply; a missing node causes a
            // NullReferenceException.
            Transfer.ServerKey = new ServerFileKey(xml.SelectSingleNode("/new_up/soubor/id").InnerText, 
                xml.SelectSingleNode("/new_up/soubor/retezec").InnerText);
            Transfer.ServerUrl = xml.SelectSingleNode("/new_up/soubor/server").InnerText;
        }

        private string GetMD5(Stream stream, long start, long length, Action<long> progressChangedAction)
        {
            // The abort callback lets hashing be interrupted through the wrapping stream.
            LimitedReadStream fs = new LimitedReadStream(stream, start, length, () => Aborted);
            
            fs.Position = 0;
            fs.ReadStarted += (s, e) => progressChangedAction(e.Start);

            MD5 md5 = MD5.Create();
            byte[] retVal = md5.ComputeHash(fs);

            StringBuilder sb = new StringBuilder();
            // Produces lowercase hex, two characters per byte, 32 characters for MD5.
            for (int i = 0; i < retVal.Length; i++)
                sb.Append(retVal[i].ToString("x2"));
            return sb.ToString();
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_Upload_Starting;
        }

        public override bool IsNeeded()
        {
            // When ServerKey is null the check stops there, so Parts is not examined.
            return Transfer.ServerKey == null || Transfer.Parts.Any(p => string.IsNullOrEmpty(((FileTransferPart.Upload)p).FilePartString));
        }
    }
}
