namespace TransferLibrary.Managers
{
    using TransferLibrary.Interfaces;

    /// <summary>
    /// Plain auto-properties with no locking. Changes take effect only when NotifyChanged calls
    /// manager.Checkpoint.
    /// </summary>
    class Config : ConfigBase
    // It's not synchronized due to frequent checkpoints done by RTM already
    // and even not exposed to the user to avoid illegal casts
    {
        private readonly RunningTransfersManager manager;

        public override int MaxRunningTransfers { get; set; }
        public override int MaxThreadsPerFile { get; set; }
        public override int MaxDownloadBytesPerSecond { get; set; }
        public override int MaxUploadBytesPerSecond { get; set; }

        public Config(RunningTransfersManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// CopyTo calls this once after setting every value.
        /// </summary>
        public override void NotifyChanged()
        {
            // When config is changed, notify the manager of the changes
            manager.Checkpoint();
        }
    }
}
