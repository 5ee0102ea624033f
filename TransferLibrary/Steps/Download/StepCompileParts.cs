/*
 * Joins the finished parts of a download into the target file, in file-offset order. For each part
 * it skips the part file's header and appends the payload. Copying resumes from the output file's
 * current length. Progress is the output position divided by the total size, and an abort stops
 * copying mid-part. Part temp files are removed only after the loop has reached BytesTotal.
 */
using System;
using System.IO;
using System.Linq;
using TransferLibrary.Managers;

namespace TransferLibrary.Steps.Download
{
    /// <summary>
    /// Compiles downloaded parts from local part files into the target file.
    /// Removes the temporary part files afterwards.
    /// </summary>
    class StepCompileParts : StepAsyncBase<Transfer.Download>
    {
        public StepCompileParts(Transfer.Download transfer)
            : base(transfer)
        {

        }

        /// <summary>
        /// Nothing is written when the part lengths do not sum to BytesTotal.
        /// </summary>
        protected override void Process()
        {
            // check
            if (Transfer.BytesTotal != Transfer.Parts.Sum(p => p.Length))
                throw new ApplicationException("Mismatch parts total size!");

            // FileMode.Append opens at the end of any existing data, so an interrupted run
            // resumes. For example, if 3 MB were written before, the loop starts at position 3 MB.
            using (FileStream fsOut = new FileStream(Transfer.LocalPath, FileMode.Append))
            {
                byte[] buffer = new byte[1024 * 1024];
                while (fsOut.Position < Transfer.BytesTotal)
                {
                    // find next file part
                    long pos = fsOut.Position;
                    // The part covering pos satisfies StartAt <= pos < StartAt + Length. With
                    // parts (0, length 4) and (4, length 4), pos 5 selects the second.
                    FileTransferPart.Download part =
                         (FileTransferPart.Download)Transfer.Parts.FirstOrDefault(p => p.StartAt <= pos && p.StartAt + p.Length.Value > pos);
                    if (part == null)
                        throw new ApplicationException("Cannot find part at position " + pos + "!");

                    if (part.Progress.State != FileTransferPartState.Finished)
                        throw new ApplicationException("Cannot copy not finished part (" + part.StartAt + ")!");

                    Log.WriteLine(LogType.Debug, "Compiling part at " + part.StartAt + " - " + (part.StartAt + part.Length.Value));


                    FileTransferPart.Download.Header partHeader = new FileTransferPart.Download.Header();
                    Stream partFileIn = part.ClientStream;

                    partFileIn.Flush();
                    partFileIn.Seek(0, SeekOrigin.Begin);
                    partHeader.Load(partFileIn);
                    // After the header, the part file must hold exactly the part's declared
                    // length.
                    long partFileLen = partFileIn.Length - partFileIn.Position;
                    if (partFileLen != part.Length)
                        throw new TransferException(
                            string.Format("Invalid size of the part (#{0}, {1} <> {2})!", part.StartAt, partFileLen, part.Length),
                            Transfer);

                    // This counts how many payload bytes of this part are already in the output.
                    // With output at 5 and the part starting at 4, one byte past the header is
                    // skipped.
                    long partDownloaded = fsOut.Position - part.StartAt;
                    // skip copied bytes
                    partFileIn.Position += partDownloaded;

                    // write
                    int read;
                    while ((read = partFileIn.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        partDownloaded += read;

                        fsOut.Write(buffer, 0, read);
                        // A null or zero total reports 0 instead of dividing by zero.
                        SetCompleted(Transfer.BytesTotal.HasValue && Transfer.BytesTotal.Value != 0L ? (double)fsOut.Position / Transfer.BytesTotal.Value : 0d);
                        // On abort the output stays partial and the part files are kept, so a
                        // later run resumes from the output length.
                        if (Aborted) return;
                    }

                    if (partDownloaded != part.Length)
                        throw new ApplicationException(
                            string.Format("Mismatch part downloaded bytes with part length (#{0}, {1} <> {2})!", part.StartAt, partDownloaded, part.Length)); 

                }

                fsOut.Flush();

            }

            // delete all parts
            foreach (FileTransferPart part in Transfer.Parts)
                part.RemoveTempFile();
        }

        public override bool IsNeeded()
        {
            string filePath = Transfer.LocalPath;
            // When BytesTotal is null the lifted comparison is false, so an existing file counts
            // as complete.
            return !File.Exists(filePath) || new FileInfo(filePath).Length < Transfer.BytesTotal;
        }

        protected override string GetStateTextInternal()
        {
            return Properties.Resources.State_Download_Completing;
        }
    }
}
