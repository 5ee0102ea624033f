namespace TransferLibrary
{
    using System.Xml;

    /// <summary>
    /// The user's calls to the service: logging in (the session is kept in
    /// FileTransferManager.Cookies) and reading the user's state.
    /// </summary>
    public static class FileTransfer
    {
        /// <summary>
        /// Logs in with FileTransferManager.Login and Password; a refused login raises WebException.
        /// </summary>
        public static void EnsureLoggedIn()
        {
            var data = new HttpPostBodyBuilder.UrlEncoded();
            data.AddParameter("login", FileTransferManager.Login);
            data.AddParameter("heslo", FileTransferManager.Password);
            FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("login.php"), null, data.PrepareRequestData("POST", false)).Dispose();
        }

        /// <summary>
        /// The user's credit (kredit) and the downloads the user started on the service (soubor).
        /// </summary>
        public static XmlDocument GetUserState()
        {
            EnsureLoggedIn();
            using (var response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/user_state.php")))
                return FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);
        }
    }
}
