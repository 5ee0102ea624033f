/*
 * Checks that transfers made on one manager come back in a new manager from App.Start once a new
 * Form1 is built on it, as the program finds them at its next start. Each test adds a transfer
 * while a first window is open, closes that window, starts a second manager, and then reads
 * GetTransfers and the grid rows. A download that was never started comes back stopped. A finished
 * one comes back done. A paused upload keeps its server key. A download whose folder was deleted
 * is reported once and removed from the saved values.
 */
using System.IO;
using System.Linq;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// Transfers saved by RegStore while the program runs, and restored into the grid when Form1 is
    /// created at the next start.
    /// </summary>
    public class RestoreTests
    {
        [Fact]
        public void SavedDownloadIsRestoredIntoTheGridAndFinishes()
        {
            using (var app = new App())
            {
                // These 300000 bytes use the default seed 1, and the same array is compared with
                // the file on disk at the end, so the check is byte-exact.
                var bytes = App.RandomBytes(300000);
                var link = app.Place("movie.avi", bytes);
                var target = Path.Combine(app.Local, "movie.avi");
                var first = app.MainWindow();
                // DesiredState is never set to Run here, so nothing is fetched before the restart,
                // which is why the restored entry is expected in Stop.
                app.Manager.AddDownload(link, target, 2, null, null);
                first.Close();

                // The restore into the grid happens when Form1 is built on this manager, so
                // GetTransfers is read only after the window exists.
                var manager = app.Start();
                var main = app.MainWindow(manager);

                // Single fails if the restore made no entry or more than one, so a duplicate saved
                // by the first manager would be caught.
                var restored = manager.GetTransfers().Single();
                Assert.Equal(new[] { "movie.avi" }, Ui.Rows(main).Select(r => r.FileName));
                Assert.Equal(link, restored.ServerUrl);
                Assert.Equal(target, restored.LocalPath);
                Assert.Equal(2, restored.DesiredPartCount);
                Assert.Equal(FileTransferDesiredState.Stop, restored.DesiredState);
                // The download connects only after this line; WaitCompleted returns once
                // DesiredState is Completed and then pumps the window.
                restored.DesiredState = FileTransferDesiredState.Run;
                app.WaitCompleted(restored);
                Assert.Equal(bytes, File.ReadAllBytes(target));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void PausedUploadIsRestoredWithItsKeyAndFinishes()
        {
            // A 400 KB/s cap (409,600 B/s) stretches the 1,500,000-byte upload to about 3.7 s,
            // which leaves time to pause it part way.
            using (var app = new App(c => c.MaxUploadBytesPerSecond = 400 * 1024))
            {
                var path = Path.Combine(app.Local, "backup.zip");
                var bytes = App.RandomBytes(1500000, 3);
                File.WriteAllBytes(path, bytes);
                var first = app.MainWindow();
                var upload = app.Manager.AddUpload(path, "my backup", 3, null, null);
                upload.DesiredState = FileTransferDesiredState.Run;
                // Waiting for the first bytes makes the stop land mid-upload, so the saved entry
                // must carry the server key of a partial file.
                app.WaitFor(() => upload.BytesCompleted > 0, "the upload to send data");
                upload.DesiredState = FileTransferDesiredState.Stop;
                // App.Pump lets the window take the posted pause before it closes.
                app.WaitFor(() => upload.GetProgress().State == "Paused", "the pause");
                App.Pump();
                first.Close();

                var manager = app.Start();
                var main = app.MainWindow(manager);

                // The cast fails if the saved entry came back as a download.
                var restored = (TransferLibrary.Interfaces.ITransferUpload)manager.GetTransfers().Single();
                Assert.Equal(new[] { "backup.zip" }, Ui.Rows(main).Select(r => r.FileName));
                Assert.Equal("my backup", restored.Description);
                // Equal ServerId and FileString show the restored upload continues the same
                // server-side file.
                Assert.Equal(upload.ServerKey.ServerId, restored.ServerKey.ServerId);
                Assert.Equal(upload.ServerKey.FileString, restored.ServerKey.FileString);
                restored.DesiredState = FileTransferDesiredState.Run;
                app.WaitCompleted(restored);
                // The service keeps uploads in app.Data under the local file name; the next check
                // also reads the file back through DownloadUrl.
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(app.Data, "backup.zip")));
                Assert.Equal(bytes, App.Fetch(restored.DownloadUrl));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void FinishedDownloadIsRestoredAsDoneAndNotFetchedAgain()
        {
            using (var app = new App())
            {
                var bytes = App.RandomBytes(300000, 2);
                var target = Path.Combine(app.Local, "song.mp3");
                var first = app.MainWindow();
                var download = app.Manager.AddDownload(app.Place("song.mp3", bytes), target, 2, null, null);
                download.DesiredState = FileTransferDesiredState.Run;
                // The download finishes before the restart, so what is saved is a completed entry.
                app.WaitCompleted(download);
                first.Close();
                // Credit is read after completion; the same value after the restart shows the
                // restored entry did not fetch the file again.
                long credit = app.User.Credit;

                var manager = app.Start();
                var main = app.MainWindow(manager);
                var restored = manager.GetTransfers().Single();

                Assert.Equal(target, restored.LocalPath);
                Assert.Equal(FileTransferDesiredState.Completed, restored.DesiredState);
                Assert.Equal(bytes.Length, restored.BytesTotal);
                Assert.Equal(new[] { "100%" }, Ui.Rows(main).Select(r => r.PercentTransferred));
                Assert.Equal(credit, app.User.Credit);
                Assert.Equal(bytes, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void EntryThatCannotBeRestoredIsReportedAndDropped()
        {
            using (var app = new App())
            {
                var link = app.Place("gone.zip", App.RandomBytes(1000));
                var folder = Path.Combine(app.Local, "sub");
                Directory.CreateDirectory(folder);
                var first = app.MainWindow();
                app.Manager.AddDownload(link, Path.Combine(folder, "gone.zip"), 1, null, null);
                first.Close();
                // Deleting the folder after the first window closes makes the saved download
                // impossible to resume at the next start.
                Directory.Delete(folder);

                // The failure shows as a message box that the Dialogs timer answers with Yes, or
                // OK.
                app.MainWindow(app.Start());

                Assert.StartsWith("Remove transfer: The download of \"" + Path.Combine(folder, "gone.zip") + "\" cannot be resumed", Assert.Single(app.Dialogs.Seen));
                // No Download values remain under RegStore's key, so the entry was deleted and not
                // just skipped.
                Assert.Empty(App.SavedTransfers("Download"));
                // A second start that adds no new dialog shows the entry stays dropped.
                app.MainWindow(app.Start());
                Assert.Single(app.Dialogs.Seen);
            }
        }
    }
}
