namespace TransferLibrary
{
    using System;
    using System.IO;
    using System.Threading;
    using TransferLibrary.Managers;

    /// <summary>
    /// Wraps a stream so every read and write first goes through a BandWidthManager, which may
    /// block the calling thread to hold the configured rate.
    /// </summary>
    public class BandwidthControlledStream : WatchedStream
    {
        public BandWidthManager ReadSpeed { get; private set; }
        public BandWidthManager WriteSpeed { get; private set; }

        public BandwidthControlledStream(Stream innerStream)
            : base(innerStream)
        {
            // Both directions start at 0, which means unthrottled; set BytesPerSecond later to
            // turn limiting on.
            ReadSpeed = new BandWidthManager(0);
            WriteSpeed = new BandWidthManager(0);

            // Runs before each transfer, so a sleep in DemandNextData delays the data itself.
            BeforeRead += (s, e) => ReadSpeed.DemandNextData(e.Bytes);
            BeforeWrite += (s, e) => WriteSpeed.DemandNextData(e.Bytes);
        }
    }

    public class BandWidthManager
    {
        private readonly object dataSync = new object();
        private DateTime nextCheckpoint;
        private int dataDemanded;
        private int dataLimit;

        private int bytesPerSecond;
        public int BytesPerSecond 
        {
            get { return bytesPerSecond; }
            set
            {
                lock (dataSync)
                {
                    bytesPerSecond = value; // 0 means disabled
                    dataDemanded = 0;
                    // Budget per checkpoint window, e.g. 50000 B/s with 0.1 s windows allows 5000
                    // bytes. The counter is reset so the new rate starts from zero.
                    dataLimit = BytesPerSecond == 0 ? int.MaxValue : (int)(BytesPerSecond * CheckpointSeconds);
                }
            }
        }
        public BandWidthManager(int bytesPerSecond)
        {
            CheckpointSeconds = 0.1;
            nextCheckpoint = DateTime.Now;
            dataLimit = int.MaxValue;
            BytesPerSecond = bytesPerSecond;
        }

        public double CheckpointSeconds { get; set; }

        public void DemandNextData(int bytes)
        {
            var now = DateTime.Now;
            TimeSpan wait = TimeSpan.Zero; // negative means we can also compensate for past overuses

            lock (dataSync)
            {
                // Limiting only starts once the budget is exceeded, so the first call after a
                // reset never waits.
                if (dataDemanded > dataLimit)
                {
                    // Calculate how much we should wait and how much do we actually need
                    var overuse = (double)dataDemanded / dataLimit; // Exceeded of limit by this (decimal) multiple
                    // Example: limit 5000, demanded 10000 gives overuse 2 and 0.2 s to compensate.
                    // If the checkpoint is 0.05 s ahead, 0.05 s of the window has passed, so the
                    // wait is 0.15 s.
                    var compensateFor = TimeSpan.FromSeconds(CheckpointSeconds * overuse);
                    var timeToCheckpoint = TimeSpan.FromSeconds(CheckpointSeconds) - (nextCheckpoint - now); // from previous checkpoint, we should have waited this time already (theoretically = at most now)
                    wait = compensateFor - timeToCheckpoint; // positive == wait before transfer, negative = can also compensate for past overuses

                    if (wait > TimeSpan.Zero)
                    {
                        // In case of wait, reset data counter => end of overuse
                        dataDemanded = 0;
                    }
                    else
                    {
                        // we don't need to wait, so transfer the data. Still high overload
                        dataDemanded = (int)(-(overuse - 1) * dataLimit);
                    }

                    // Set next checkpoint
                    nextCheckpoint = now.Add(wait).AddSeconds(CheckpointSeconds);
                }

                dataDemanded += bytes;
            }

            // The sleep happens outside the lock, so other threads can change BytesPerSecond while
            // this one waits.
            if (wait > TimeSpan.Zero)
            {
                Log.WriteLine(LogType.DataFlow, "Waiting {0:0} ms", wait.TotalMilliseconds);
                Thread.Sleep(wait);
            }
        }
    }
}
