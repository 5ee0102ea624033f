/*
 * Drives the main window as a user would, through the Ui helpers, against an App whose options
 * each test sets in its constructor callback. Each test checks both the transfers in app.Manager
 * and what the grid, tool bar and dialogs show. A test selects rows with Ui.Select and presses
 * tool bar buttons with Ui.Press, which asserts that the button is enabled. It then waits with
 * app.WaitFor or pumps messages with App.Pump, because transfers run on their own threads and the
 * grid only catches up on its refresh. Download speed caps keep transfers running long enough to
 * be paused, preempted or removed mid-way.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// Run, pause, priority and removal of the transfers selected in the main window's grid, through
    /// its tool bar and context menu (TransfersGrid and its TransfersController).
    /// </summary>
    public class TransfersGridTests
    {
        /// <summary>
        /// Pauses a download mid-way and resumes it. While paused, it keeps its bytes and part
        /// files, and the resumed run ends with the exact source bytes.
        /// </summary>
        [Fact]
        public void SelectedDownloadRunsPausesAndResumesToTheEnd()
        {
            // At 300 KiB/s the 900000-byte file takes roughly three seconds, so the stop press
            // lands while data is still coming.
            using (var app = new App(c => c.MaxDownloadBytesPerSecond = 300 * 1024))
            {
                var bytes = App.RandomBytes(900000);
                var target = Path.Combine(app.Local, "disk.iso");
                var main = app.MainWindow();
                var download = app.Manager.AddDownload(app.Place("disk.iso", bytes), target, 2, null, null);
                // Lets the grid show the new row before the button state is read; with nothing
                // selected, play stays disabled.
                App.Pump();
                Assert.False(Ui.IsEnabled(main, "playButton"));

                Ui.Select(main, download);
                // The row is selected but its download is not running, so stop is disabled.
                Assert.False(Ui.IsEnabled(main, "stopButton"));
                Ui.Press(main, "playButton");
                // Waiting past 100000 bytes makes sure the pause falls inside the file, not before
                // any data.
                app.WaitFor(() => download.BytesCompleted > 100000, "some data");
                Ui.Press(main, "stopButton");
                // Stop only asks for a pause, so the test waits until the state text turns to
                // Paused.
                app.WaitFor(() => download.GetProgress().State == "Paused", "the pause");
                long done = download.BytesCompleted;
                // At least 100000 and at most 899999 bytes proves the pause came before the end of
                // the file.
                Assert.InRange(done, 100000, bytes.Length - 1);
                // The part files, named after the target, stay on disk for the resume.
                Assert.NotEmpty(Directory.GetFiles(app.Local, "disk.iso.part*"));
                // After more message pumping the count must not have moved: a paused download
                // takes no more data.
                App.Pump(20);
                Assert.Equal(done, download.BytesCompleted);

                Ui.Press(main, "playButton");
                // Resuming continues from the part files, yet the target must then equal the
                // source byte for byte.
                app.WaitCompleted(download);

                Assert.Equal(bytes, File.ReadAllBytes(target));
                // The row follows the transfer only on the grid's next refresh, hence a wait
                // rather than a direct check.
                app.WaitFor(() => Ui.Rows(main).Single().StateText == "Done", "the grid to show it done");
                // A finished transfer can be neither run nor stopped again from the tool bar.
                Assert.False(Ui.IsEnabled(main, "playButton"));
                Assert.False(Ui.IsEnabled(main, "stopButton"));
                // The whole run raised no dialog.
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        /// <summary>
        /// With a single running slot, raising a waiting download's priority and starting it must
        /// push the running one back to Waiting until the higher one has finished.
        /// </summary>
        [Fact]
        public void HigherPriorityTakesTheOnlySlotFromARunningDownload()
        {
            // At 500 KiB/s the 600000-byte first download runs for over a second, long enough for
            // the takeover.
            using (var app = new App(c => { c.MaxRunningTransfers = 1; c.MaxDownloadBytesPerSecond = 500 * 1024; }))
            {
                var main = app.MainWindow();
                var bytes = App.RandomBytes(600000, 1);
                var first = app.Manager.AddDownload(app.Place("first.bin", bytes), Path.Combine(app.Local, "first.bin"), 1, null, null);
                var low = app.Manager.AddDownload(app.Place("low.bin", App.RandomBytes(1000, 2)), Path.Combine(app.Local, "low.bin"), 1, null, null);
                var high = app.Manager.AddDownload(app.Place("high.bin", App.RandomBytes(300000, 3)), Path.Combine(app.Local, "high.bin"), 1, null, null);
                var finished = new System.Collections.Generic.List<ITransfer>();
                // Records each transfer once, in the order in which its desired state first
                // reaches Completed; the lock keeps the handler's additions and the test's reads
                // from overlapping.
                app.Manager.TransferChanged += (s, e) => { lock (finished) if (e.Transfer.DesiredState == FileTransferDesiredState.Completed && !finished.Contains(e.Transfer)) finished.Add(e.Transfer); };
                Ui.Select(main, first);
                Ui.Press(main, "playButton");
                app.WaitFor(() => first.BytesCompleted > 0, "the first download to run");

                Ui.Select(main, high);
                // Clicking this context menu item with high selected sets its priority to 2, as
                // the next line checks.
                Priv.Get<ToolStripMenuItem>(Ui.TransfersGrid(main), "gridCtxMenuItemH2").PerformClick();
                Assert.Equal(2, high.Priority);
                // Low and high are started together while first holds the only slot.
                Ui.Select(main, low, high);
                Ui.Press(main, "playButton");
                // High must get data while first goes back to Waiting: the higher priority took
                // the slot rather than queueing behind first.
                app.WaitFor(() => high.BytesCompleted > 0 && first.GetProgress().State == "Waiting", "the high priority download to run instead of the first");

                Assert.NotEqual(FileTransferDesiredState.Completed, high.DesiredState);
                // Low does not get the slot and stays queued.
                Assert.Equal("Waiting", low.GetProgress().State);
                app.WaitCompleted(first, low, high);
                // High ends first, then first resumes and ends before low.
                Assert.Equal(new[] { high, first, low }, finished);
                // Though interrupted, first's file is intact.
                Assert.Equal(bytes, File.ReadAllBytes(first.LocalPath));
            }
        }

        /// <summary>
        /// Covers removal through the delete button: a row chosen by setting the current cell, a
        /// declined confirmation that keeps the transfer, and the removal of two selected transfers
        /// at once.
        /// </summary>
        [Fact]
        public void RemovalAsksFirstAndTakesTheTransfersAway()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                var zero = app.Manager.AddDownload(app.Place("zero.bin", App.RandomBytes(1000, 3)), Path.Combine(app.Local, "zero.bin"), 1, null, null);
                var first = app.Manager.AddDownload(app.Place("one.bin", App.RandomBytes(1000, 1)), Path.Combine(app.Local, "one.bin"), 1, null, null);
                var second = app.Manager.AddDownload(app.Place("two.bin", App.RandomBytes(1000, 2)), Path.Combine(app.Local, "two.bin"), 1, null, null);
                // Setting the current cell selects zero's row as a click would, not through
                // Ui.Select.
                Ui.Grid(main).CurrentCell = Ui.Grid(main).Rows[0].Cells[0];
                Ui.Press(main, "deleteButton");
                // The buttons act on the row that the grid highlights after the removal of the clicked row.
                Assert.Equal(Ui.Grid(main).SelectedRows.Cast<DataGridViewRow>().Select(r => Ui.Rows(main)[r.Index].Transfer), Ui.TransfersGrid(main).SelectedTransfers);
                // Only zero was removed, so two downloads remain in the saved list.
                Assert.Equal(2, App.SavedTransfers("Download").Length);

                Ui.Select(main, second);
                // The dialog helper answers No to the next question, so this removal is refused.
                app.Dialogs.Answer(DialogResult.No);
                Ui.Press(main, "deleteButton");
                // The question names a single transfer by its file.
                Assert.Equal("Remove transfer: Remove the transfer of \"two.bin\" from the list?", app.Dialogs.Last);
                // Both transfers are still in the manager and in the grid.
                Assert.Equal(2, app.Transfers.Length);
                Assert.Equal(2, Ui.Rows(main).Length);

                Ui.Select(main, first, second);
                Ui.Press(main, "deleteButton");
                // With two selected, the question gives their count instead of a name.
                Assert.Equal("Remove transfer: Remove the 2 selected transfers from the list?", app.Dialogs.Last);

                // Both are gone from the manager, the grid and the saved list. Delete is disabled,
                // with no row left to act on.
                Assert.Empty(app.Transfers);
                Assert.Empty(Ui.Rows(main));
                Assert.Empty(App.SavedTransfers("Download"));
                Assert.False(Ui.IsEnabled(main, "deleteButton"));
            }
        }

        /// <summary>
        /// A download that keeps failing waits between attempts. Removing it during that wait must
        /// take it away and show only the confirmation.
        /// </summary>
        [Fact]
        public void RemovingADownloadWaitingToRetryShowsNoError()
        {
            // Two seconds between attempts keeps the wait short.
            using (var app = new App(c => c.RetrySeconds = 2))
            {
                var main = app.MainWindow();
                // A service link to a file that is not there, so each attempt fails and a retry is
                // planned.
                var failing = app.Manager.AddDownload(SupportWebServices.MapPath("soubor/9999/abcdef123456/nothere.bin"), Path.Combine(app.Local, "nothere.bin"), 1, null, null);
                // Started directly on the transfer, not through the grid.
                failing.DesiredState = FileTransferDesiredState.Run;
                app.WaitFor(() => Ui.Rows(main).Single().StateText.Contains("Retrying in"), "the download to wait for a retry");

                Ui.Select(main, failing);
                Ui.Press(main, "deleteButton");
                // The grid's refresh reads the countdown, which then ends and takes the transfer away.
                App.Pump(100);

                Assert.Empty(Ui.Rows(main));
                // Besides the confirmation no dialog appeared, so the ended countdown raised no
                // error.
                Assert.Equal(new[] { "Remove transfer: Remove the transfer of \"nothere.bin\" from the list?" }, app.Dialogs.Seen);
                Assert.Empty(app.Transfers);
            }
        }

        /// <summary>
        /// A running download is taken away when its step has stopped, on the transfer's thread,
        /// which holds the transfer's lock while it tells the grid (TransfersGrid waits on Invoke for
        /// the window's thread). The window's thread reads the transfer's state to refresh and paint
        /// its row; the handler added here only keeps the transfer's thread there for one second,
        /// long enough for a refresh of the grid (every half second) to come in.
        /// </summary>
        [Fact]
        public void RemovingARunningDownloadLeavesTheWindowWorking()
        {
            // At 100 KiB/s the 1000000-byte download takes around ten seconds, so it is still
            // running when removed.
            using (var app = new App(c => c.MaxDownloadBytesPerSecond = 100 * 1024))
            {
                // The test runs on the window's thread; the handler below tells that thread apart
                // from the transfer's.
                var windowThread = System.Threading.Thread.CurrentThread;
                app.Manager.TransferRemoved += (s, e) => { if (System.Threading.Thread.CurrentThread != windowThread) System.Threading.Thread.Sleep(1000); };
                var main = app.MainWindow();
                var running = app.Manager.AddDownload(app.Place("big.bin", App.RandomBytes(1000000, 1)), Path.Combine(app.Local, "big.bin"), 2, null, null);
                running.DesiredState = FileTransferDesiredState.Run;
                // Both a part file on disk and received bytes are required, so the download is
                // really under way.
                app.WaitFor(() => Directory.GetFiles(app.Local, "big.bin.part*").Any() && running.BytesCompleted > 0, "the download to run");

                Ui.Select(main, running);
                Ui.Press(main, "deleteButton");
                // The row going away shows that the window's thread kept handling messages while
                // the transfer's thread was held.
                app.WaitFor(() => Ui.Rows(main).Length == 0, "the row to go");

                Assert.Empty(app.Transfers);
                // Removal also deletes the part files, leaving the folder empty.
                Assert.Empty(Directory.GetFiles(app.Local));
                Assert.Empty(App.SavedTransfers("Download"));
                // Nothing was recorded in app.Problems during the removal.
                Assert.Empty(app.Problems);
            }
        }
    }
}
