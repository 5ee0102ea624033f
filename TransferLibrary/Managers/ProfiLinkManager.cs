namespace TransferLibrary.Managers
{
    using System;
    using System.Text.RegularExpressions;
    using System.Xml;
    using TransferLibrary.Interfaces;

    /// <summary>
    /// Reads file keys out of the service's links. A basic link is a file's public link
    /// ({base}soubor/{id}/{string}/{name}); a profi link ({base}profi.php?id=..&amp;retezec=..&amp;ticket=..)
    /// is the one a logged-in user downloads from with credit, asked for at mulup/profi_link.php.
    /// </summary>
    internal class ProfiLinkManager : IProfiLinkManager
    {
        /// <summary>
        /// For example, ".../soubor/123/abc/name.zip" gives id 123 and str abc. Nothing may follow
        /// the name, not even a query.
        /// </summary>
        private static readonly Regex basicLink = new Regex(@"/soubor/(?<id>\d+)/(?<str>\w+)/[^/?]+$");
        /// <summary>
        /// The parameters must come in exactly this order, with ticket last.
        /// </summary>
        private static readonly Regex profiLink = new Regex(@"/profi\.php\?id=(?<id>\d+)&retezec=(?<str>\w+)&ticket=\w+$");

        public ServerFileKey EnsureProfiLink(ref string url)
        {
            // An existing profi link is returned as it is, without login or a server call.
            var key = ParseUrlProfi(url);
            if (key != null) return key;
            key = ParseUrlBasic(url);
            // Null means the URL is neither shape or not on the service's host and port.
            if (key == null) return null;

            FileTransfer.EnsureLoggedIn();
            var data = new HttpPostBodyBuilder.UrlEncoded();
            data.AddParameter("id", key.ServerId);
            data.AddParameter("retezec", key.FileString);
            XmlDocument xml;
            using (var response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/profi_link.php"), null, data.PrepareRequestData("POST", false)))
                xml = FileTransferManager.ReadXmlStream(response.Stream, (int)response.ContentLength);

            var error = xml.SelectSingleNode("/new_up/error");
            if (error != null) throw new ServerErrorException(error.InnerText, xml);
            // url is changed only when the reply holds no error.
            url = xml.SelectSingleNode("/new_up/link").InnerText;
            return key;
        }

        public bool IsCZShareLink(string url)
        {
            Uri uri;
            var service = new Uri(SupportWebServices.MapPath(""));
            // Same host on another port is not a link of the service. Uri fills in the scheme's
            // default port, so an explicit :80 on http matches none.
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && string.Equals(uri.Host, service.Host, StringComparison.OrdinalIgnoreCase) && uri.Port == service.Port;
        }

        public ServerFileKey ParseUrlBasic(string url)
        {
            return Parse(basicLink, url);
        }

        public ServerFileKey ParseUrlProfi(string url)
        {
            return Parse(profiLink, url);
        }

        private ServerFileKey Parse(Regex link, string url)
        {
            if (!IsCZShareLink(url)) return null;
            var match = link.Match(url);
            return match.Success ? new ServerFileKey(match.Groups["id"].Value, match.Groups["str"].Value) : null;
        }
    }
}
