using System.IO;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// The credit shown in the main window, as the service reports it for the user's account, and
    /// the warning when the downloads in the list need more than that.
    /// </summary>
    public class CreditTests
    {
        const string LowCredit = "Warning: Your credit is not enough to finish all the downloads in the list.";

        /// <summary>
        /// One check of the credit, as the window's credit timer makes it every three seconds.
        /// </summary>
        static string CheckCredit(App app, Form1 main)
        {
            app.WaitFor(() => !Priv.Get<bool>(main, "gettingCreditNow"), "an earlier check of the credit to end");
            Priv.Call(main, "RefreshCredit");
            app.WaitFor(() => !Priv.Get<bool>(main, "gettingCreditNow"), "the check of the credit");
            App.Pump();
            return Priv.Get<Label>(main, "creditLabel").Text.Trim();
        }

        [Fact]
        public void CreditOfTheAccountIsShownInMillionsOfBytes()
        {
            using (var app = new App(credit: 2500000))
            {
                var main = app.MainWindow();
                Assert.Equal("2.5 MiB", CheckCredit(app, main));

                app.User.Credit = 0;
                Assert.Equal("0 MiB", CheckCredit(app, main));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void CreditLabelTellsWhenTheLoginFailsOrIsMissing()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                FileTransferManager.Password = "wrong";
                Assert.Equal("Login failed", CheckCredit(app, main));

                FileTransferManager.Login = null;
                Assert.Equal("Not logged in", CheckCredit(app, main));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void ShortfallIsWarnedOnceUntilTheCreditSuffices()
        {
            using (var app = new App(credit: 1000000))
            {
                var main = app.MainWindow();
                // A paused download whose size is known, as RegStore restores one.
                var link = app.Place("big.iso", App.RandomBytes(1000));
                app.Manager.AddDownload(link, Path.Combine(app.Local, "big.iso"), 2, null, 3000000);

                Assert.Equal("1 MiB", CheckCredit(app, main));
                Assert.Equal(new[] { LowCredit }, app.Dialogs.Seen);
                CheckCredit(app, main);
                Assert.Single(app.Dialogs.Seen);

                app.User.Credit = 5000000;
                Assert.Equal("5 MiB", CheckCredit(app, main));
                Assert.Single(app.Dialogs.Seen);

                app.User.Credit = 2000000;
                CheckCredit(app, main);
                Assert.Equal(new[] { LowCredit, LowCredit }, app.Dialogs.Seen);
            }
        }
    }
}
