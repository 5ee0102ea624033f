namespace TransferLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Runs actions once their time has come. Time advances only through Tick (the GUI calls it
    /// from a timer); tasks may be added and cancelled from any thread.
    /// </summary>
    public static class Planner
    {
        private static readonly object sync = new object();
        private static readonly List<Task> tasks = new List<Task>();

        public class Task
        {
            internal TimeSpan Remaining;
            internal Action Action;

            public void Cancel()
            {
                lock (sync) tasks.Remove(this);
            }
        }

        public static Task Add(TimeSpan delay, Action action)
        {
            var task = new Task { Remaining = delay, Action = action };
            lock (sync) tasks.Add(task);
            return task;
        }

        /// <summary>
        /// Counts the elapsed time off every task and runs, outside the lock, those that are due.
        /// </summary>
        public static void Tick(TimeSpan elapsed)
        {
            Task[] due;
            lock (sync)
            {
                foreach (var t in tasks) t.Remaining -= elapsed;
                due = tasks.Where(t => t.Remaining <= TimeSpan.Zero).ToArray();
                foreach (var t in due) tasks.Remove(t);
            }
            foreach (var t in due) t.Action();
        }
    }
}
