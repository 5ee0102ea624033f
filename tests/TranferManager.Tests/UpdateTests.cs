using System;
using System.Deployment.Application;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// The update dialog Program.Main shows at start when the application is network deployed,
    /// against the ClickOnce stand-in (stubs/System.Deployment). The stand-in reads the version it
    /// offers from appSettings UpdateVersion: this project's App.config offers 1.0.1.0, and the test
    /// host has no entry assembly, so the running version is 0.0.0.0 until the stand-in "installs"
    /// the update (it then sets STANDIN_DEPLOYMENT_VERSION for the restarted process).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        const string InstalledVersion = "STANDIN_DEPLOYMENT_VERSION";
        readonly Dialogs dialogs;

        public UpdateTests()
        {
            Environment.SetEnvironmentVariable(InstalledVersion, null);
            // The stand-in keeps the deployment of the process; each test starts as a new process would.
            typeof(ApplicationDeployment).GetField("current", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Localizer.InstanceChanged = null;
            Localizer.Instance = Localizer.English;
            dialogs = new Dialogs();
        }

        public void Dispose()
        {
            dialogs.Dispose();
            Environment.SetEnvironmentVariable(InstalledVersion, null);
        }

        /// <summary>
        /// Shows the dialog as Program.Main does (ShowDialog, whose result Program.Main ignores);
        /// <paramref name="whileOpen"/> acts in it as a person would, and true from it closes it.
        /// </summary>
        static DialogResult ShowAtStart(NewVersionDownload dialog, Func<bool> whileOpen = null)
        {
            Assert.True(ApplicationDeployment.IsNetworkDeployed);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using (var hand = new System.Windows.Forms.Timer { Interval = 50 })
            {
                hand.Tick += (s, e) =>
                {
                    if ((whileOpen != null && whileOpen()) || sw.Elapsed.TotalSeconds > 20)
                    {
                        hand.Stop();
                        dialog.Close();
                    }
                };
                hand.Start();
                var result = dialog.ShowDialog();
                Assert.True(sw.Elapsed.TotalSeconds < 20, "The dialog did not end");
                // The stand-in's last events may still be on their way to the dialog.
                App.Pump(30);
                return result;
            }
        }

        [Fact]
        public void AcceptedUpdateIsDownloadedAndInstalled()
        {
            var dialog = new NewVersionDownload();
            Assert.Equal("Checking for updates", dialog.Text);
            dialogs.Answer(DialogResult.Yes);

            // Installed, the update restarts the program with Application.Restart, which cannot
            // restart a test host (it has no entry assembly): the test closes the dialog instead.
            ShowAtStart(dialog, () => dialogs.Seen.Count == 2);

            Assert.Equal(new[] {
                "New version: A new version is available (2 MB). Do you want to install it now?",
                "Update complete: The update has been installed. The program will now restart." }, dialogs.Seen);
            Assert.Equal("Downloading the update", dialog.Text);
            Assert.Equal("Downloaded 2 MB of 2 MB (100%)", Priv.Get<Label>(dialog, "activityLabel").Text);
            Assert.Equal(100, Priv.Get<ProgressBar>(dialog, "progressBar1").Value);
            Assert.Equal("1.0.1.0", Environment.GetEnvironmentVariable(InstalledVersion));
            // The update gets the trust the user gives it, none in advance.
            Assert.Empty(System.Security.Policy.ApplicationSecurityManager.UserApplicationTrusts);
            dialog.Dispose();
        }

        [Fact]
        public void DeclinedOrCancelledUpdateInstallsNothing()
        {
            dialogs.Answer(DialogResult.No);
            var declined = new NewVersionDownload();
            Assert.Equal(DialogResult.Cancel, ShowAtStart(declined));
            declined.Dispose();

            // The same deployment serves the next dialog, as in one process.
            var cancelled = new NewVersionDownload();
            var result = ShowAtStart(cancelled, () =>
            {
                var progress = Priv.Get<ProgressBar>(cancelled, "progressBar1");
                if (cancelled.Text == "Downloading the update" && progress.Value > 0)
                    Priv.Get<Button>(cancelled, "cancelBtn").PerformClick();
                return false;
            });
            Assert.Equal(DialogResult.Cancel, result);
            cancelled.Dispose();

            Assert.Equal(2, dialogs.Seen.Count);
            Assert.Null(Environment.GetEnvironmentVariable(InstalledVersion));
        }

        [Fact]
        public void NoNewerVersionLetsTheProgramStart()
        {
            // As after the update: the restarted program runs the version offered.
            Environment.SetEnvironmentVariable(InstalledVersion, "1.0.1.0");
            var dialog = new NewVersionDownload();

            Assert.Equal(DialogResult.OK, ShowAtStart(dialog));
            Assert.Empty(dialogs.Seen);
            dialog.Dispose();
        }
    }
}
