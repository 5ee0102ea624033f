/*
 * Base for transfer limits that a subclass stores and reacts to.
 */
namespace TransferLibrary.Interfaces
{
    public abstract class ConfigBase
    {
        public abstract int MaxRunningTransfers { get; set; }
        public abstract int MaxThreadsPerFile { get; set; }
        public abstract int MaxDownloadBytesPerSecond { get; set; }
        public abstract int MaxUploadBytesPerSecond { get; set; }

        public abstract void NotifyChanged();

        /// <summary>
        /// All four values are set before NotifyChanged is called once. The target therefore sees
        /// one consistent change instead of four partial ones.
        /// </summary>
        public void CopyTo(ConfigBase other)
        {
            other.MaxRunningTransfers = MaxRunningTransfers;
            other.MaxThreadsPerFile = MaxThreadsPerFile;
            other.MaxDownloadBytesPerSecond = MaxDownloadBytesPerSecond;
            other.MaxUploadBytesPerSecond = MaxUploadBytesPerSecond;
            other.NotifyChanged();
        }
    }
}
