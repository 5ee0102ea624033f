namespace TransferLibrary.Managers
{
    /// <summary>
    /// Identifies a file on the service: its id and its string (either may be null while unknown).
    /// </summary>
    public class ServerFileKey
    {
        public string ServerId { get; private set; }
        public string FileString { get; private set; }

        public ServerFileKey(string serverId, string fileString)
        {
            ServerId = serverId;
            FileString = fileString;
        }
    }
}
