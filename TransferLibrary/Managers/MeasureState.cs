/*
 * Measures a transfer's average speed and remaining time over the periods in which it both should
 * run and has a step in progress, and exposes the short-term speed from a SpeedHistory.
 * CheckMeasureStartStop opens and closes those periods, and InitNew restarts the whole
 * measurement. All state is read and written under the sync object passed in by the owner.
 */
using System;

namespace TransferLibrary.Managers
{
    internal class MeasureState
    {
        public SpeedHistory History { get; private set; }
        public MeasureState(Transfer transfer, object sync)
        {
            this.transfer = transfer;
            this.sync = sync;
            
            History = SpeedHistory.Create(30, 4);
            InitNew();
        }

        private TimeSpan totalMeasuredTime;
        private long originalMeasuredBytes;
        private DateTime lastMeasureStart;
        private bool isMeasuringNow;
        private readonly Transfer transfer;
        private readonly object sync;

        /// <summary>
        /// If a period is already open, CheckMeasureStartStop sees no transition. Resetting
        /// lastMeasureStart here is therefore what makes the open period count from now rather than
        /// from before the reset.
        /// </summary>
        public void InitNew()
        {
            lock (sync)
            {
                totalMeasuredTime = TimeSpan.Zero;
                originalMeasuredBytes = transfer.BytesCompleted;
                lastMeasureStart = DateTime.Now;
                CheckMeasureStartStop();
            }
        }

        public long TotalSpeed
        {
            get
            {
                return
                    transfer.GetCurrentStep() != null
                        ? History.GetCurrentSpeed() ?? 0
                        : 0;
            }
        }

        /// <summary>
        /// Returns null when the total size is unknown, when under one second has been measured, or
        /// when the speed is below one byte per second. Example: 5000 bytes over 10 measured
        /// seconds gives 500 B/s. If BytesTotal minus the starting byte count is 20000, the total
        /// time is 40 s, so 30 s remain.
        /// </summary>
        public TimeSpan? EstimateRemainingTime()
        {
            if (transfer.BytesTotal == null)
                return null;

            TimeSpan measuredTotalTime;
            long measuredBytes;
            lock (sync)
            {
                measuredTotalTime = totalMeasuredTime;
                if (isMeasuringNow)
                {
                    measuredTotalTime += DateTime.Now - lastMeasureStart;
                }

                measuredBytes = transfer.BytesCompleted - originalMeasuredBytes;

                if (measuredTotalTime.TotalSeconds < 1)
                    return null;
            }

            var speed = measuredBytes / measuredTotalTime.TotalSeconds;

            if (speed < 1)
                return null;

            var desiredBytes = transfer.BytesTotal.Value - originalMeasuredBytes;
            var totalTime = TimeSpan.FromSeconds(desiredBytes / speed);

            return totalTime - measuredTotalTime;
        }

        public double? GetAverageSpeed()
        {
            TimeSpan measuredTotalTime;
            long measuredBytes;
            lock (sync)
            {
                measuredTotalTime = totalMeasuredTime;
                if (isMeasuringNow)
                {
                    measuredTotalTime += DateTime.Now - lastMeasureStart;
                }

                measuredBytes = transfer.BytesCompleted - originalMeasuredBytes;

                if (measuredTotalTime.TotalSeconds < 1)
                    return null;
            }

            var speed = measuredBytes / measuredTotalTime.TotalSeconds;

            if (speed < 1)
                return null;

            return speed;
        }

        /// <summary>
        /// Acts only on a transition. Starting stamps the period start; stopping adds the elapsed
        /// period to the total. Repeated calls in the same state change nothing.
        /// </summary>
        public void CheckMeasureStartStop()
        {
            lock (sync)
            {
                var next = transfer.DesiredState == FileTransferDesiredState.Run && transfer.GetCurrentStep() != null;
                if (isMeasuringNow != next)
                {
                    isMeasuringNow = next;
                    if (next)
                    {
                        lastMeasureStart = DateTime.Now;
                    }
                    else
                    {
                        totalMeasuredTime += DateTime.Now - lastMeasureStart;
                    }
                }
            }
        }
    }
}
