using System;
using TransferLibrary.Interfaces;

namespace TransferLibrary.Steps
{
    /// <summary>
    /// One stage of a transfer. The transfer runs the first needed step and starts the next one
    /// when Finished is raised.
    /// </summary>
    abstract class StepBase : IDisposable
    {
        public event EventHandler Finished;

        public abstract bool IsNeeded();
        public abstract void RunAsync();
        public abstract void AbortAsync();
        public abstract IProgress GetProgress();
        protected abstract string GetStateText();

        /// <summary>
        /// A progress made of one detail completed to the given fraction.
        /// </summary>
        protected IProgress GetPercentageProgress(double percentage)
        {
            return new Progress(GetStateText(), new IProgressDetail[] { new ProgressDetail(1, percentage) });
        }

        protected void OnFinished()
        {
            Finished.Try(f => f(this, EventArgs.Empty));
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
