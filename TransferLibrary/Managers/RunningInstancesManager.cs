/*
 * Schedules generic items. Checkpoint requests a pass, and each pass walks the items in order: it
 * starts ready ones while free slots remain and stops running ones that should no longer run. It
 * then sets AllDone and splits the speed limits among the running items. Passes run on the thread
 * pool, and a request that arrives during a pass makes that pass walk again. Subclasses supply the
 * items, the limits, and the run, stop and speed actions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using TransferLibrary.Interfaces;

namespace TransferLibrary.Managers
{
    internal abstract class RunningInstancesManager<T>
    {
        /// <summary>
        /// Numbers the queued passes. It is read and incremented under checkpointSync and only
        /// names the pass in log messages.
        /// </summary>
        private long checkpointThreadInstance = 1;
        private readonly object checkpointSync = new object();
        // The running flag is cleared as soon as a pass finds no new request, so a later request
        // can queue a pass while one is still going; passes take this lock to run one at a time.
        private readonly object passSync = new object();
        private bool isCheckpointRunning;
        private bool restartStartStopRequired;

        private bool allDoneState = true;
        private readonly object allDoneSync = new object();

        public event EventHandler AllDoneChanged;

        protected RunningInstancesManager()
        {
        }

        protected abstract int GetPossibleInstanceCount();
        protected abstract void OnException(Exception exc);
        protected abstract void LogMessage(T item, string msg, params object[] param);

        protected abstract IEnumerable<T> GetItems();
        protected abstract bool IsRunning(T item);
        protected abstract bool ReadyToRun(T item);

        protected abstract void Run(T item);
        protected abstract void Stop(T item);

        public bool AllDone
        {
            get
            {
                lock (allDoneSync)
                    return allDoneState;
            }
            // Raises AllDoneChanged only when the value flips, after leaving the lock, with a null
            // sender and null arguments.
            private set
            {
                lock (allDoneSync)
                {
                    if (allDoneState == value)
                        return;

                    allDoneState = value;
                }

                if (AllDoneChanged != null)
                {
                    AllDoneChanged(null, null);
                }
            }
        }

        protected abstract FileTransferType GetTransferType(T item);
        /// <summary>
        /// If a pass is running, this only flags a restart for it. Otherwise it marks a pass as
        /// running and queues one, so a burst of calls becomes repeated walks of a single pass.
        /// </summary>
        public void Checkpoint()
        {
            lock (checkpointSync)
            {
                if (isCheckpointRunning)
                {
                    restartStartStopRequired = true;
                }
                else
                {
                    isCheckpointRunning = true;
                    ThreadPool.QueueUserWorkItem(CheckpointAsync, checkpointThreadInstance++);
                }
            }
        }

        protected void LogMessage(string msg, params object[] param)
        {
            LogMessage(default(T), msg, param);
        }

        protected abstract int MaxUploadBytesPerSecond { get; }
        protected abstract int MaxDownloadBytesPerSecond { get; }

        /// <summary>
        /// Loops while RepeatRequested holds. A walk cut short returns null, but the restart it
        /// consumed has already set repeat again, so the check after it is true and continue skips
        /// the null list. On any exception, the running flag is cleared, AllDone becomes false and
        /// OnException reports it, which ends the pass.
        /// </summary>
        private void CheckpointAsync(object instance)
        {
            var instanceId = (long)instance;
            var iteration = 0;
            var checkpointName = string.Format("Checkpoint {0}-{1}", GetType().Name, instanceId);

            lock (passSync)
            {
                try
                {
                    var state = new CheckpointState(this);

                    while (state.RepeatRequested)
                    {
                        var checkPointIteration = string.Format("{0}:{1}", checkpointName, iteration++);

                        state.OnRepeating();

                        LogMessage("{0}: starting", checkPointIteration);

                        var runningItems = StartStopItems(state, checkPointIteration);

                        if (state.RepeatRequested)
                            continue;

                        AllDone = runningItems.Count == 0;

                        UpdateTransferSpeed(runningItems);
                        LogMessage("{0}: done ({1})", checkPointIteration, runningItems.Count);
                    }
                }
                catch (Exception exc)
                {
                    lock (checkpointSync)
                        isCheckpointRunning = false;

                    AllDone = false;
                    OnException(exc);
                }
            }
        }

        protected abstract void SetSpeed(T item, int speed);

        /// <summary>
        /// shouldRun needs a free slot, and a running item is counted even while it is being
        /// stopped. Example with a limit of 2, where A is running and ready, B is running but not
        /// ready, and C is ready but idle: A and B fill the list, B is stopped, and C is not
        /// started in this pass.
        /// </summary>
        private List<T> StartStopItems(CheckpointState state, string checkPointIteration)
        {
            var transfers = GetItems();

            var runningItems = new List<T>();
            var possibleInstancesCount = GetPossibleInstanceCount();
            foreach (var item in transfers)
            {
                if (state.RepeatRequested)
                    return null;

                var shouldRun = ReadyToRun(item) && runningItems.Count < possibleInstancesCount;
                var running = IsRunning(item);

                if (running)
                {
                    runningItems.Add(item);
                    if (!shouldRun)
                    {
                        LogMessage("{0}: item stop {1}", checkPointIteration, item);
                        Stop(item);
                    }
                }
                else
                {
                    if (shouldRun)
                    {
                        runningItems.Add(item);
                        LogMessage("{0}: item start {1}", checkPointIteration, item);
                        Run(item);
                    }
                }
            }

            return runningItems;
        }

        /// <summary>
        /// Tracks whether the current pass must walk again. A new state starts with repeat set, so
        /// the first walk always runs, and OnRepeating clears it at the start of each walk.
        /// </summary>
        private class CheckpointState
        {
            private readonly RunningInstancesManager<T> manager;
            private bool repeat;

            public CheckpointState(RunningInstancesManager<T> manager)
            {
                this.manager = manager;

                repeat = true;
            }

            public void OnRepeating()
            {
                repeat = false;
            }

            /// <summary>
            /// Reading this has side effects under checkpointSync. It consumes a pending restart
            /// request, or, when there is none, marks the pass as no longer running so the next
            /// Checkpoint queues a fresh one.
            /// </summary>
            public bool RepeatRequested
            {
                get
                {
                    if (repeat)
                    {
                        return true;
                    }

                    lock (manager.checkpointSync)
                    {
                        if (manager.restartStartStopRequired)
                        {
                            repeat = true;
                            manager.restartStartStopRequired = false;
                            return true;
                        }

                        manager.isCheckpointRunning = false;

                        return false;
                    }
                }
            }
        }
        private void UpdateTransferSpeed(List<T> runningItems)
        {
            SetTransfersSpeed(runningItems.Where(item => GetTransferType(item) == FileTransferType.Download), MaxDownloadBytesPerSecond);
            SetTransfersSpeed(runningItems.Where(item => GetTransferType(item) == FileTransferType.Upload), MaxUploadBytesPerSecond);
        }

        /// <summary>
        /// Shares the limit evenly with integer division and drops the remainder: 1000 bytes per
        /// second over 3 items gives 333 each. It returns early when there are no items, which also
        /// avoids dividing by zero.
        /// </summary>
        private void SetTransfersSpeed(IEnumerable<T> items, int totalSpeed)
        {
            var itemsArray = items.ToArray();
            var count = itemsArray.Length;
            if (count == 0)
                return;

            var speed = totalSpeed / count;

            foreach (var item in itemsArray)
            {
                SetSpeed(item, speed);
            }
        }
    }
}
