/*
 * Binds the generic scheduler to Transfer objects. A transfer is running while it has a current
 * step and ready while its desired state is Run. Starting runs its next step, and stopping ends
 * the current step and continues. The instance and speed limits come from Config.
 */
using System;
using System.Collections.Generic;
using TransferLibrary.Interfaces;
using System.Linq;

namespace TransferLibrary.Managers
{
    internal abstract class RunningTransfersManager : RunningInstancesManager<Transfer>
    {
        public ConfigBase Config
        {
            get;
            private set;
        }

        protected abstract IEnumerable<Transfer> GetTransfers();

        /// <summary>
        /// Config is created in the base constructor, so it exists before a subclass constructor
        /// body runs.
        /// </summary>
        protected RunningTransfersManager()
        {
            this.Config = new Config(this);
        }

        /// <summary>
        /// Higher Priority transfers come first, so they take the free slots. OrderByDescending is
        /// stable, so ties keep the order GetTransfers returns.
        /// </summary>
        protected override IEnumerable<Transfer> GetItems()
        {
            return GetTransfers().OrderByDescending(tr => tr.Priority);
        }
        
        protected override void Run(Transfer item)
        {
            item.StartNextStep();
        }

        protected override bool IsRunning(Transfer item)
        {
            return item.GetCurrentStep() != null;
        }

        protected override bool ReadyToRun(Transfer item)
        {
            return item.DesiredState == FileTransferDesiredState.Run;
        }
        protected override void LogMessage(Transfer item, string msg, params object[] param)
        {
            Log.WriteLine(LogType.ProcessManagement, item, msg, param);
        }

        protected override void Stop(Transfer item)
        {
            item.StopCurrentStepAndContinue();
        }
        protected override int MaxUploadBytesPerSecond
        {
            get
            {
                return this.Config.MaxUploadBytesPerSecond;
            }
        }

        protected override int MaxDownloadBytesPerSecond
        {
            get
            {
                return this.Config.MaxDownloadBytesPerSecond;
            }
        }
        protected override FileTransferType GetTransferType(Transfer item)
        {
            return item.Type;
        }

        protected override int GetPossibleInstanceCount()
        {
            return this.Config.MaxRunningTransfers;
        }

        /// <summary>
        /// Receives the even share that the base scheduler works out for this transfer's direction.
        /// </summary>
        protected override void SetSpeed(Transfer item, int speed)
        {
            item.MaxSpeed = speed;
        }
    }
}
