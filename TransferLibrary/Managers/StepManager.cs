/*
 * Picks the next step to run for a transfer. It walks a fixed-order, lazily built list of
 * candidate steps and returns the first one whose IsNeeded returns true, or null when none is
 * needed.
 */
using System.Collections.Generic;
using System.Linq;
using TransferLibrary.Steps;
using TransferLibrary.Steps.Download;
using TransferLibrary.Steps.Upload;

namespace TransferLibrary.Managers
{
    internal class StepManager
    {
        /// <summary>
        /// The retry step is yielded first for every transfer, so a pending error is handled before
        /// any other work. Because FirstOrDefault stops at the first match, later steps are never
        /// constructed once an earlier one is needed. A transfer that is neither Download nor
        /// Upload gets only the retry step.
        /// </summary>
        private IEnumerable<StepBase> GetAllSteps(Transfer transfer)
        {
            yield return new StepRetryAfterError(transfer);

            if (transfer is Transfer.Download)
            {
                Transfer.Download download = ((Transfer.Download)transfer);
                yield return new StepGetProfiLink(download);
                yield return new StepDownloadParts(download);
                yield return new StepCompileParts(download);
            }

            if (transfer is Transfer.Upload)
            {
                Transfer.Upload upload = ((Transfer.Upload)transfer);
                yield return new StepInitUpload(upload);
                yield return new StepUploadParts(upload);
                yield return new StepGetDownloadUrl(upload);

                yield return new StepLogToFile(upload);
                yield return new StepReportByEmail(upload);
            }
        }

        public StepBase GetNextStep(Transfer transfer)
        {
            return GetAllSteps(transfer).FirstOrDefault(step => step.IsNeeded());
        }
    }
}
