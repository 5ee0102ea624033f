/*
 * Appends an entry to the configured save file: the upload's description in brackets, its download
 * URL and a blank line. The transfer is then flagged so the entry is written only once, and the
 * step is skipped when no save file is configured.
 */
using TransferLibrary.Managers;
using System.IO;
using TransferLibrary.Steps;

namespace TransferLibrary.Steps.Upload
{
    /// <summary>
    /// Log to configurated file.
    /// </summary>
    class StepLogToFile : StepAsyncBase<Transfer.Upload>
    {
        public StepLogToFile(Transfer.Upload transfer)
            : base(transfer)
        {
        }

        protected override void Process()
        {
            // The shared lock keeps entries from concurrent uploads from interleaving in the same
            // file.
            lock (FileTransferManager.SaveFileSync)
            {
                using (StreamWriter sw = new StreamWriter(FileTransferManager.UploadSaveFile, true))
                {
                    sw.WriteLine("[{0}]", Transfer.Description);
                    sw.WriteLine(Transfer.DownloadUrl);
                    sw.WriteLine();
                }
            }

            // Set only after the write succeeds; if writing throws, the step stays needed.
            Transfer.SavedInFile = true;
        }

        public override bool IsNeeded()
        {
            return !Transfer.SavedInFile && !string.IsNullOrEmpty(FileTransferManager.UploadSaveFile);
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_Upload_Completing;
        }
    }
}
