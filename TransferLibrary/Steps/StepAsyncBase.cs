/*
 * Base for steps whose work is one blocking Process call, run on a new background thread named
 * after the step's type. An exception from Process is logged and passed to the transfer's
 * StopOnError. Finished is raised in the finally block, so the transfer moves on even after a
 * failure. AbortAsync only sets a flag, so Process has to poll Aborted to stop early. Progress is
 * a single detail at the fraction last given to SetCompleted, which is 0 until the first call.
 */
using System;
using System.Threading;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;

namespace TransferLibrary.Steps
{
    /// <summary>
    /// A step whose work runs in Process on a thread of its own; it finishes when Process ends,
    /// and an exception from it stops the transfer on that error.
    /// </summary>
    abstract class StepAsyncBase<T> : StepBase where T : Transfer
    {
        /// <summary>
        /// This is volatile because AbortAsync sets it on one thread while Process reads it on the
        /// worker thread.
        /// </summary>
        private volatile bool aborted;
        private double completed;

        protected StepAsyncBase(T transfer)
        {
            Transfer = transfer;
        }

        public T Transfer { get; private set; }

        protected bool Aborted
        {
            get { return aborted; }
        }

        protected abstract void Process();
        protected abstract string GetStateTextInternal();

        protected void SetCompleted(double fraction)
        {
            completed = fraction;
        }

        public override void RunAsync()
        {
            new Thread(() =>
            {
                try
                {
                    Process();
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogType.ProcessManagement, Transfer, "{0} failed: {1}", this, exc.Message);
                    Transfer.StopOnError(exc);
                }
                finally
                {
                    OnFinished();
                }
            }) { IsBackground = true, Name = ToString() }.Start();
        }

        public override void AbortAsync()
        {
            aborted = true;
        }

        public override IProgress GetProgress()
        {
            return GetPercentageProgress(completed);
        }

        protected override string GetStateText()
        {
            return aborted ? Properties.Resources.State_Stopping : GetStateTextInternal();
        }
    }
}
