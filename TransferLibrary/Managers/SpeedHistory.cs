namespace TransferLibrary.Managers
{
    using System;
    using System.Linq;

    /// <summary>
    /// Counts the bytes reported in each second of a short history; the current speed is the
    /// average of the last complete seconds of the window.
    /// </summary>
    internal class SpeedHistory
    {
        private readonly object sync = new object();
        private readonly long[] bytes;
        private readonly int window;
        private long currentSecond;
        private bool anyReported;

        private SpeedHistory(int historySeconds, int windowSeconds)
        {
            bytes = new long[historySeconds];
            window = Math.Min(windowSeconds, historySeconds - 1);
        }

        public static SpeedHistory Create(int historySeconds, int windowSeconds)
        {
            return new SpeedHistory(historySeconds, windowSeconds);
        }

        /// <summary>
        /// Moves the history on to the present second, clearing the seconds with no reports.
        /// </summary>
        private void Advance(long now)
        {
            if (now - currentSecond >= bytes.Length) Array.Clear(bytes, 0, bytes.Length);
            else for (long s = currentSecond + 1; s <= now; s++) bytes[s % bytes.Length] = 0;
            currentSecond = now;
        }

        private static long Now
        {
            get { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond; }
        }

        public void ReportBytes(long count)
        {
            lock (sync)
            {
                Advance(Now);
                bytes[currentSecond % bytes.Length] += count;
                anyReported = true;
            }
        }

        /// <summary>
        /// Bytes per second over the last complete seconds of the window, or null before any
        /// bytes were reported.
        /// </summary>
        public long? GetCurrentSpeed()
        {
            lock (sync)
            {
                if (!anyReported) return null;
                Advance(Now);
                long sum = Enumerable.Range(1, window).Sum(i => bytes[(currentSecond - i) % bytes.Length]);
                return sum / window;
            }
        }
    }
}
