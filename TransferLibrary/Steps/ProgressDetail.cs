/*
 * Holds one progress value: a weight and a completed fraction, both set only through the
 * constructor. State always reports Progress, whatever the completed value.
 */
using System;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;
using TransferLibrary.Steps;

namespace TransferLibrary.Steps
{
    public class ProgressDetail : IProgressDetail
    {
        private long weight;
        private double completed;

        public long Weight
        {
            get { return weight; }
            private set { weight = value; }
        }

        public double Completed
        {
            get { return completed; }
            private set { completed = value; }
        }

        public ProgressDetail(long weight, double completed)
        {
            Weight = weight;
            Completed = completed;
        }

        public FileTransferPartState State { get { return FileTransferPartState.Progress; } }
    }
}
