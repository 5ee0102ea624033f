/*
 * Drives SetForm by setting its controls through Priv and calling okButton_Click directly. On
 * success the values land in ConfigStore, in the running manager's Config and
 * FileTransferManager's statics, and in the program's DefaultFolder. A second App.Start and a new
 * SetForm show the stored values are read back. The refusal test checks that a failed login or a
 * missing folder shows an error, leaves DialogResult at None and stores nothing. The comparisons
 * rely on the login, password, one-second retry and app.Local folder that App's constructor wrote.
 */
using System.IO;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// SetForm: settings confirmed with OK are checked, stored by ConfigStore and handed to the
    /// library; the next start and the next settings dialog read them back.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
        /// Maximum, so each value here must fit its box.
        /// </summary>
        static void Set(SetForm form, string box, decimal value) => Priv.Get<NumericUpDown>(form, box).Value = value;

        static void Ok(SetForm form)
        {
            // Priv.Click passes a null sender and EventArgs.Empty; the pump then lets the Dialogs
            // timer answer any message box the handler opened.
            Priv.Click(form, "okButton_Click");
            App.Pump();
        }

        [Fact]
        public void SettingsConfirmedWithOkAreStoredUsedAndReadBack()
        {
            using (var app = new App())
            {
                // A fresh temp folder exists, so the folder check passes; it is deleted at the end
                // because App.Dispose removes only Data and Local.
                var folder = App.NewFolder();
                var links = Path.Combine(app.Local, "links.txt");
                var form = app.Track(new SetForm(app.Manager));
                form.Show();
                Priv.Get<FolderSelect>(form, "folderSelect").Folder = folder;
                Set(form, "maxRunningBox", 2);
                Set(form, "threadsBox", 5);
                Set(form, "downloadSpeedBox", 300);
                Set(form, "uploadSpeedBox", 50);
                Set(form, "retryBox", 7);
                Set(form, "timeoutBox", 45);
                Priv.Get<CheckBox>(form, "balloonCheck").Checked = false;
                Priv.Get<CheckBox>(form, "beepCheck").Checked = true;
                Priv.Get<CheckBox>(form, "termsCheck").Checked = false;
                Ui.Type(form, "saveToFileBox", links);
                // The surrounding spaces test that the address is trimmed before it is stored.
                Ui.Type(form, "emailBox", " friend@example.com ");
                // An empty partner box is stored as null.
                Ui.Type(form, "partnerBox", "");

                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Empty(app.Dialogs.Seen);
                var config = ConfigStore.Get();
                Assert.Equal(folder, config.DefaultDownloadFolder);
                // The box is in KB: 300 × 1024 = 307,200 bytes per second.
                Assert.Equal(300 * 1024, config.MaxDownloadBytesPerSecond);
                Assert.Equal("friend@example.com", config.UploadSaveToEmail);
                Assert.Null(config.PartnerId);
                Assert.True(config.NotifyTransferCompletedByBeep);
                Assert.False(config.NotifyTransferCompletedByBalloon);
                // The password box was left as it was, so the stored password keeps the
                // constructor's value.
                Assert.Equal("secret", config.Password);
                // In use at once.
                Assert.Equal(folder, Priv.GetStatic("TranferManager.Program", "DefaultFolder"));
                Assert.Equal(5, app.Manager.Config.MaxThreadsPerFile);
                Assert.Equal(50 * 1024, app.Manager.Config.MaxUploadBytesPerSecond);
                Assert.Equal(7, FileTransferManager.RetryAfterSeconds);
                Assert.Equal(45, FileTransferManager.ConnectionTimeout);
                Assert.Equal(links, FileTransferManager.UploadSaveFile);
                Assert.False(FileTransferManager.UploadTermsAgreed);

                // Read back at the next start and by the next settings dialog.
                var next = app.Start();
                // The run limit is checked only on the new manager, which read it from
                // ConfigStore.
                Assert.Equal(2, next.Config.MaxRunningTransfers);
                Assert.Equal(300 * 1024, next.Config.MaxDownloadBytesPerSecond);
                var again = app.Track(new SetForm(next));
                Assert.Equal(300, Priv.Get<NumericUpDown>(again, "downloadSpeedBox").Value);
                Assert.Equal(7, Priv.Get<NumericUpDown>(again, "retryBox").Value);
                // The login was never typed in the form, so it still shows the constructor's
                // value.
                Assert.Equal("user", Priv.Get<TextBox>(again, "loginBox").Text);
                Assert.Equal("secret", Priv.Get<TextBox>(again, "passwordBox").Text);
                Assert.Equal(links, Priv.Get<TextBox>(again, "saveToFileBox").Text);
                Assert.Equal(folder, Priv.Get<FolderSelect>(again, "folderSelect").Folder);
                Assert.True(Priv.Get<CheckBox>(again, "beepCheck").Checked);
                Assert.False(Priv.Get<CheckBox>(again, "termsCheck").Checked);
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void WrongPasswordOrMissingFolderIsRefusedAndNothingChanges()
        {
            using (var app = new App())
            {
                var form = app.Track(new SetForm(app.Manager));
                form.Show();
                Set(form, "retryBox", 9);
                // Only the password is wrong, so the login check is what refuses OK.
                Ui.Type(form, "passwordBox", "wrong");

                Ok(form);

                Assert.StartsWith("Error: Login failed. Check your user name and password.\n", app.Dialogs.Last);
                Assert.Equal("secret", FileTransferManager.Password);
                Assert.Equal("secret", ConfigStore.Get().Password);
                // RetrySeconds stays at the constructor's 1 even though retryBox holds 9.
                Assert.Equal(1, ConfigStore.Get().RetrySeconds);
                Assert.Equal(DialogResult.None, form.DialogResult);

                var gone = Path.Combine(app.Local, "gone");
                // With the right password back, only the missing folder can fail this second OK.
                Ui.Type(form, "passwordBox", "secret");
                Priv.Get<FolderSelect>(form, "folderSelect").Folder = gone;
                Ok(form);

                Assert.Equal("Error: The folder \"" + gone + "\" does not exist.", app.Dialogs.Last);
                // Exactly two dialogs show that each refused OK raised one message.
                Assert.Equal(2, app.Dialogs.Seen.Count);
                // The folder and the retry setting both keep their constructor values after the
                // second refusal.
                Assert.Equal(app.Local, ConfigStore.Get().DefaultDownloadFolder);
                Assert.Equal(1, FileTransferManager.RetryAfterSeconds);
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
