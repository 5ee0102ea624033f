/*
 * Runs a countdown after a transfer error before the step sequence continues. RunAsync starts the
 * clock, and each GetProgress call re-checks it. Once RetryAfterSeconds have passed, the error is
 * cleared. The step finishes when no error is left or after an abort. A permanent error sets the
 * transfer to stop and finishes the step at once.
 */
using System;
using TransferLibrary.Managers;
using TransferLibrary.Steps;
using TransferLibrary.Steps.Download;
using TransferLibrary.Steps.Upload;
using System.Security.Cryptography;

namespace TransferLibrary.Steps
{
    /// <summary>
    /// Dispatch retry after error.
    /// </summary>
    class StepRetryAfterError : StepBase
    {
        private DateTime? countdownStarted;
        private readonly Transfer transfer;
        private bool aborted;
        private readonly object abortedSync = new object();

        public StepRetryAfterError(Transfer transfer)
        {
            this.transfer = transfer;
        }

        private double GetRemainingSeconds()
        {
            // Returns 0 before RunAsync has run. With RetryAfterSeconds 30 and 12 s elapsed it
            // gives 18, and it goes negative after expiry.
            return countdownStarted.HasValue ? (FileTransferManager.RetryAfterSeconds - (DateTime.Now - countdownStarted.Value).TotalSeconds) : 0;
        }

        private void CheckIfElapsed()
        {
            // Shares the lock with AbortAsync, so the abort flag and the error check are read
            // together.
            lock (abortedSync)
            {
                if (GetRemainingSeconds() <= 0)
                    transfer.CleanError();

                Error error = transfer.GetLastError();

                if (error == null || aborted)
                {
                    OnFinished(); // exit if no exc or retrying
                    return;
                }

                // A permanent error is never retried: the desired state becomes Stop no matter how
                // much time remains.
                if (error.Exception != null && IsPermanentException(error.Exception))
                {
                    transfer.DesiredState = FileTransferDesiredState.Stop;
                    OnFinished(); // exit if it has permanet exc
                }

            }
        }

        public override Interfaces.IProgress GetProgress()
        {
            CheckIfElapsed();

            int retrySeconds = FileTransferManager.RetryAfterSeconds;
            // The bar runs down as time passes: 18 of 30 seconds left gives 0.6.
            double percentage = FileTransferManager.RetryAfterSeconds > 0 ?
                GetRemainingSeconds() / retrySeconds : 1; // switch if it will retry

            return GetPercentageProgress(percentage);
        }

        public override void RunAsync()
        {
            countdownStarted = DateTime.Now;
        }

        public override void AbortAsync()
        {
            lock (abortedSync)
            {
                aborted = true;
            }
        }

        protected override string GetStateText()
        {
            Error error = transfer.GetLastError();

            if (error != null)
            {
                // Floor plus one turns 17.4 seconds into 18, so the final second shows 1, not 0.
                return string.Format(Properties.Resources.State_Error_CountDown, error.Message,
                    Math.Floor(GetRemainingSeconds()) + 1);
            }
            else
                return string.Empty;
        }

        public override bool IsNeeded()
        {
            // Retrying is disabled entirely when RetryAfterSeconds is zero or negative.
            return transfer.GetLastError() != null && FileTransferManager.RetryAfterSeconds > 0;
        }


        internal static bool IsPermanentException(Exception exc)
        {
            IPermanentException permError = exc as IPermanentException;
            return permError != null && permError.IsPermanent;
        }


    }
}
