namespace TransferLibrary
{
    using System.Configuration;

    public class SupportWebServices
    {
        /// <summary>
        /// The service's base address: the ServiceUrl application setting, by default
        /// http://files.example/.
        /// </summary>
        public static string BaseUrl { get; set; } = ConfigurationManager.AppSettings["ServiceUrl"] ?? "http://files.example/";

        /// <summary>
        /// The relative path is appended to the service base address.
        /// </summary>
        public static string MapPath(string relPath)
        {
            return BaseUrl + relPath;
        }
    }
}
