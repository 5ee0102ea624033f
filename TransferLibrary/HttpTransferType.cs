namespace TransferLibrary
{
    using System.Xml;

    /// <summary>
    /// Callback request method - either to DLC.aspx to directly transfer a binary file (use Content-Disposition header for the filename) or WebServices.aspx#UploadProgressCallback to transfer xml file (contains the needed informations)
    /// </summary>
    public enum HttpTransferType
    {
        /// <summary>
        /// Binary responses take the filename from the Content-Disposition header; Xml responses
        /// carry it inside.
        /// </summary>
        Binary,
        Xml,
        HttpWebRequest
    }
}
