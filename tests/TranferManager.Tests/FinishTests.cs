/*
 * Drives the main window's after-transfers action through its combo box and checks when that
 * action fires. The close action must wait for the last download rather than the first, and must
 * run just once even when several downloads complete before the window takes in their changes. The
 * default "Do nothing" entry leaves the window open after a download completes.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// The action the main window takes when all transfers are done (FinishProcess, chosen in its
    /// combo box).
    /// </summary>
    public class FinishTests
    {
        /// <summary>
        /// The entry is chosen by its displayed text; IndexOf gives -1 for text that is not in the
        /// list, so the assert stops the test at once instead of leaving no choice made.
        /// </summary>
        static void Choose(Form1 main, string action)
        {
            var combo = Priv.Get<ComboBox>(main, "actionAfterCombo");
            combo.SelectedIndex = combo.Items.IndexOf(action);
            Assert.NotEqual(-1, combo.SelectedIndex);
        }

        [Fact]
        public void CloseActionClosesTheWindowWhenTheLastTransferIsDone()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                bool closed = false;
                main.FormClosed += (s, e) => closed = true;
                Choose(main, "Close the program");
                var first = app.Manager.AddDownload(app.Place("a.txt", App.RandomBytes(1000, 1)), Path.Combine(app.Local, "a.txt"), 1, null, null);
                var second = app.Manager.AddDownload(app.Place("b.txt", App.RandomBytes(1000, 2)), Path.Combine(app.Local, "b.txt"), 1, null, null);

                first.DesiredState = FileTransferDesiredState.Run;
                app.WaitCompleted(first);
                // The window gets time to act after the first completion, and it must stay open
                // because the second download is still paused.
                App.Pump(20);
                Assert.False(closed);

                second.DesiredState = FileTransferDesiredState.Run;
                app.WaitFor(() => closed, "the window to close");
                Assert.Equal(FileTransferDesiredState.Completed, second.DesiredState);
            }
        }

        [Fact]
        public void CloseActionRunsOnceWhenChangesArriveAfterAllAreDone()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                int closings = 0;
                // Cancelling every closing keeps the window alive, so a second run of the action
                // would be counted instead of ending the form.
                main.FormClosing += (s, e) => { closings++; e.Cancel = true; };
                Choose(main, "Close the program");
                var downloads = new[] { "a.txt", "b.txt" }.Select((name, i) => app.Manager.AddDownload(app.Place(name, App.RandomBytes(1000, i)), Path.Combine(app.Local, name), 1, null, null)).ToArray();

                // Both finish before the window takes their changes, so each change finds all done.
                downloads.ForEach(d => d.DesiredState = FileTransferDesiredState.Run);
                Assert.True(SpinWait.SpinUntil(() => downloads.All(d => d.DesiredState == FileTransferDesiredState.Completed), 4000));
                App.Pump(20);

                // Two downloads complete but the action runs once; running it again for the later
                // change would raise the count to 2.
                Assert.Equal(1, closings);
            }
        }

        [Fact]
        public void NothingHappensWithTheNoneAction()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                bool closed = false;
                main.FormClosed += (s, e) => closed = true;
                // "Do nothing" is the combo's default entry, so this test changes no setting.
                Assert.Equal("Do nothing", Priv.Get<ComboBox>(main, "actionAfterCombo").SelectedItem);
                var download = app.Manager.AddDownload(app.Place("a.txt", App.RandomBytes(1000)), Path.Combine(app.Local, "a.txt"), 1, null, null);

                download.DesiredState = FileTransferDesiredState.Run;
                app.WaitCompleted(download);
                App.Pump(20);

                Assert.False(closed);
                Assert.True(main.Visible);
            }
        }
    }
}
