namespace TransferLibrary
{
    public class SupportWebServices
    {
        /// <summary>
        /// The relative path is appended to the fixed service base address.
        /// </summary>
        public static string MapPath(string relPath)
        {
            return "http://files.example/" + relPath;
        }
    }
}
