/*
 * Builds the settings dialog in code as a two-column table of labels and controls, fills it from
 * ConfigStore, and on OK validates the input and writes it back. The labels get only names here,
 * and Program.ChangeLanguage then sets their texts. The language combo switches Localizer.Instance
 * as soon as the user picks an entry. okButton_Click checks the folder first, then the login
 * through CheckLogin. Only after both checks pass does it store every setting and hand them to
 * Program.ApplySettings, so an input that fails a check leaves every stored value unchanged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using TranferManager.Properties;
using TransferLibrary;
using TransferLibrary.Interfaces;

namespace TranferManager
{
    /// <summary>
    /// Settings dialog. A language picked here applies at once (Form1 puts the previous one back
    /// on Cancel); the rest applies on OK, after the login has been checked against the service
    /// and the default folder found.
    /// </summary>
    public class SetForm : Form
    {
        /// <summary>
        /// Used only on OK, where it is passed to Program.ApplySettings together with the stored
        /// settings.
        /// </summary>
        private readonly IManager manager;

        private readonly TextBox loginBox;
        private readonly TextBox passwordBox;
        private readonly ComboBox languageCombo;
        private readonly FolderSelect folderSelect;
        private readonly CheckBox balloonCheck;
        private readonly CheckBox beepCheck;
        private readonly NumericUpDown maxRunningBox;
        private readonly NumericUpDown threadsBox;
        private readonly NumericUpDown downloadSpeedBox;
        private readonly NumericUpDown uploadSpeedBox;
        private readonly NumericUpDown retryBox;
        private readonly NumericUpDown timeoutBox;
        private readonly CheckBox termsCheck;
        private readonly TextBox saveToFileBox;
        private readonly TextBox emailBox;
        private readonly TextBox partnerBox;

        /// <summary>
        /// Stored culture names by the language combo's index; null follows the system.
        /// </summary>
        private static readonly string[] languages = { null, "en", "cs" };

        public SetForm(IManager manager)
        {
            this.manager = manager;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 560);

            // Controls added to the table fill its cells left to right, so each AddRow call makes
            // one row: a label on the left and its control on the right. AddHeader makes a label
            // that spans both columns.
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 2,
                Padding = new Padding(8),
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // These labels get a Name and no Text; their captions are set by the
            // Program.ChangeLanguage call at the end of the constructor.
            AddHeader(table, "accountLabel");
            loginBox = AddRow(table, "loginLabel", new TextBox());
            passwordBox = AddRow(table, "passwordLabel", new TextBox { UseSystemPasswordChar = true });

            AddHeader(table, "generalLabel");
            languageCombo = AddRow(table, "languageLabel", new ComboBox { Name = "languageCombo", DropDownStyle = ComboBoxStyle.DropDownList });
            // The item order must match the languages array: index 0 is the system language
            // (null), 1 is "en" and 2 is "cs".
            languageCombo.Items.AddRange(new object[] { "(system)", "English", "Čeština" });
            folderSelect = AddRow(table, "folderLabel", new FolderSelect());
            // An empty-named label fills the left cell, so the check box lands in the right
            // column.
            balloonCheck = AddRow(table, "", new CheckBox { Name = "balloonCheck", AutoSize = true });
            beepCheck = AddRow(table, "", new CheckBox { Name = "beepCheck", AutoSize = true });

            AddHeader(table, "transfersLabel");
            maxRunningBox = AddRow(table, "maxRunningLabel", Number(1, 100));
            threadsBox = AddRow(table, "threadsLabel", Number(1, 50));
            // Both speeds are shown in KiB per second and multiplied by 1024 on OK. The maximum of
            // 2,000,000 gives 2,048,000,000 bytes per second, which is still below int.MaxValue.
            downloadSpeedBox = AddRow(table, "downloadSpeedLabel", Number(0, 2000000));
            uploadSpeedBox = AddRow(table, "uploadSpeedLabel", Number(0, 2000000));
            retryBox = AddRow(table, "retryLabel", Number(0, 86400));
            timeoutBox = AddRow(table, "timeoutLabel", Number(0, 86400));

            AddHeader(table, "uploadLabel");
            termsCheck = AddRow(table, "", new CheckBox { Name = "termsCheck", AutoSize = true });
            saveToFileBox = new TextBox { Dock = DockStyle.Fill };
            var saveToFileBrowse = new Button { Text = "...", Dock = DockStyle.Right, Width = 30, Padding = Padding.Empty, UseVisualStyleBackColor = true };
            saveToFileBrowse.Click += saveToFileBrowse_Click;
            // The save-to-file box and its browse button share one panel, so together they take a
            // single table cell. AddRow then docks the panel to fill that cell.
            var saveToFilePanel = new Panel { Height = 23 };
            saveToFilePanel.Controls.Add(saveToFileBox);
            saveToFilePanel.Controls.Add(saveToFileBrowse);
            AddRow(table, "saveToFileLabel", saveToFilePanel);
            emailBox = AddRow(table, "emailLabel", new TextBox());
            partnerBox = AddRow(table, "partnerLabel", new TextBox());

            // The OK button has no DialogResult, so a failed check leaves the dialog open;
            // okButton_Click sets DialogResult itself once everything has been stored.
            var okButton = new Button { Name = "okButton", Anchor = AnchorStyles.Top | AnchorStyles.Right, UseVisualStyleBackColor = true };
            okButton.Click += okButton_Click;
            // Cancel closes the dialog without writing any setting.
            var cancelButton = new Button { Name = "cancelButton", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right, UseVisualStyleBackColor = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38, Padding = new Padding(8, 4, 8, 4) };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);

            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // The texts come from SetForm.resx for the current language.
            Program.ChangeLanguage(this);

            LoadSettings();
            // Attached after loading, so only the user's choice switches the language.
            languageCombo.SelectedIndexChanged += (s, e) => Localizer.Instance = GetLocalizer(languages[languageCombo.SelectedIndex]);
        }

        private static void AddHeader(TableLayoutPanel table, string name)
        {
            var label = new Label { Name = name, AutoSize = true, Font = new Font(DefaultFont, FontStyle.Bold), Margin = new Padding(0, 8, 0, 2) };
            table.Controls.Add(label);
            table.SetColumnSpan(label, 2);
        }

        /// <summary>
        /// Returns the control it was given, so callers keep a typed reference to it. Check boxes
        /// keep their auto size, while every other control fills its cell.
        /// </summary>
        private static T AddRow<T>(TableLayoutPanel table, string name, T control) where T : Control
        {
            table.Controls.Add(new Label { Name = name, AutoSize = true, Anchor = AnchorStyles.Left });
            if (!(control is CheckBox))
                control.Dock = DockStyle.Fill;
            table.Controls.Add(control);
            return control;
        }

        private static NumericUpDown Number(int min, int max)
        {
            // Only the range is set here. Assigning a Value outside Minimum and Maximum throws,
            // which is why LoadSettings passes stored values through Clamp.
            return new NumericUpDown { Minimum = min, Maximum = max, ThousandsSeparator = true };
        }

        /// <summary>
        /// Chosen as Program.Main does: Czech for a Czech culture, English otherwise; null takes the
        /// thread's culture.
        /// </summary>
        private static Localizer GetLocalizer(string language)
        {
            // The thread culture can have a region, such as "cs-CZ", which is why both names are
            // tested. Any other culture, for example "sk-SK", falls back to English.
            var culture = language == null ? Thread.CurrentThread.CurrentCulture : System.Globalization.CultureInfo.GetCultureInfo(language);
            return culture.Name == "cs" || culture.Name == "cs-CZ" ? Localizer.Czech : Localizer.English;
        }

        private void LoadSettings()
        {
            var config = ConfigStore.Get();
            loginBox.Text = config.Login;
            passwordBox.Text = config.Password;
            var language = config.Language;
            // A stored name other than the three listed still maps to a combo index. For example,
            // "de" gives English, index 1, and is saved as "en" if OK is pressed.
            languageCombo.SelectedIndex = language == null ? 0 : GetLocalizer(language) == Localizer.Czech ? 2 : 1;
            // With no stored folder, the box shows Program.DefaultFolder instead of staying empty.
            folderSelect.Folder = config.DefaultDownloadFolder ?? Program.DefaultFolder;
            balloonCheck.Checked = config.NotifyTransferCompletedByBalloon;
            beepCheck.Checked = config.NotifyTransferCompletedByBeep;
            maxRunningBox.Value = Clamp(maxRunningBox, config.MaxRunningTransfers);
            threadsBox.Value = Clamp(threadsBox, config.MaxThreadsPerFile);
            // The stored bytes per second are divided down to KiB with integer division: 1,536,000
            // shows as 1500. A stored 1500 shows as 1 and is written back as 1024 on OK.
            downloadSpeedBox.Value = Clamp(downloadSpeedBox, config.MaxDownloadBytesPerSecond / 1024);
            uploadSpeedBox.Value = Clamp(uploadSpeedBox, config.MaxUploadBytesPerSecond / 1024);
            retryBox.Value = Clamp(retryBox, config.RetrySeconds);
            timeoutBox.Value = Clamp(timeoutBox, config.ConnTimeout);
            termsCheck.Checked = config.TermsAgreed;
            saveToFileBox.Text = config.UploadSaveToFile;
            emailBox.Text = config.UploadSaveToEmail;
            partnerBox.Text = config.PartnerId;
        }

        private static decimal Clamp(NumericUpDown box, int value)
        {
            // The stored value is kept within the box's range: a stored MaxRunningTransfers of 0
            // shows as 1, and 200 shows as 100.
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        private static string NullIfEmpty(string text)
        {
            // The text is trimmed first, so a box holding only spaces counts as empty and is
            // stored as null.
            text = text.Trim();
            return text.Length == 0 ? null : text;
        }

        private void saveToFileBrowse_Click(object sender, EventArgs e)
        {
            // No overwrite prompt is shown, because the chosen file is appended to and is expected
            // to exist already.
            using (var dlg = new SaveFileDialog { OverwritePrompt = false, FileName = saveToFileBox.Text })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    saveToFileBox.Text = dlg.FileName;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Under Mono a number typed into a box may not be in its Value yet; each box takes its text first, as Enter in it does.
            foreach (var box in new[] { maxRunningBox, threadsBox, downloadSpeedBox, uploadSpeedBox, retryBox, timeoutBox })
                typeof(UpDownBase).GetMethod("ValidateEditText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(box, null);
            // The folder is checked before the login, and both are checked before anything is
            // written. Each failed check returns early with every setting left as it was.
            var folder = NullIfEmpty(folderSelect.Folder);
            if (folder != null && !Directory.Exists(folder))
            {
                Program.Error(Resources.ErrorSettingsFolderNotFound, folder);
                return;
            }

            var login = NullIfEmpty(loginBox.Text);
            // Unlike the login, the password is not trimmed; only a completely empty box becomes
            // null.
            var password = passwordBox.Text.Length == 0 ? null : passwordBox.Text;
            // With no login entered there is nothing to check, and the stored login and password
            // are cleared.
            if (login != null && !CheckLogin(login, password))
                return;

            var config = ConfigStore.Get();
            config.Login = login;
            config.Password = password;
            config.Language = languages[languageCombo.SelectedIndex];
            config.DefaultDownloadFolder = folder;
            config.NotifyTransferCompletedByBalloon = balloonCheck.Checked;
            config.NotifyTransferCompletedByBeep = beepCheck.Checked;
            // The casts cannot overflow, because every box's maximum fits in an int.
            config.MaxRunningTransfers = (int)maxRunningBox.Value;
            config.MaxThreadsPerFile = (int)threadsBox.Value;
            // KiB per second back to bytes: a box showing 1500 stores 1,536,000.
            config.MaxDownloadBytesPerSecond = (int)downloadSpeedBox.Value * 1024;
            config.MaxUploadBytesPerSecond = (int)uploadSpeedBox.Value * 1024;
            config.RetrySeconds = (int)retryBox.Value;
            config.ConnTimeout = (int)timeoutBox.Value;
            config.TermsAgreed = termsCheck.Checked;
            config.UploadSaveToFile = NullIfEmpty(saveToFileBox.Text);
            config.UploadSaveToEmail = NullIfEmpty(emailBox.Text);
            config.PartnerId = NullIfEmpty(partnerBox.Text);

            // Handed over as Program.Main does at start-up.
            Program.DefaultFolder = folder ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Runs only after every property above has been written, so it sees the new values.
            Program.ApplySettings(config, manager);

            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Logs in with the new login; on failure the previous login is put back, the error is
        /// shown and false returned.
        /// </summary>
        private bool CheckLogin(string login, string password)
        {
            // FileTransferManager holds the login and password, so the new ones have to be set
            // before EnsureLoggedIn can test them. The old ones are kept so they can be put back
            // on failure.
            var oldLogin = FileTransferManager.Login;
            var oldPassword = FileTransferManager.Password;
            FileTransferManager.Login = login;
            FileTransferManager.Password = password;
            // EnsureLoggedIn runs on the UI thread, so the dialog does not respond until it
            // returns; the wait cursor shows this.
            Cursor = Cursors.WaitCursor;
            try
            {
                FileTransfer.EnsureLoggedIn();
                return true;
            }
            catch (Exception exc)
            {
                FileTransferManager.Login = oldLogin;
                FileTransferManager.Password = oldPassword;
                // A WebException is reported as a bad login with its message as the detail; any
                // other exception is shown through the general error path.
                if (exc is WebException)
                    Program.Error(Resources.SettingsBadLoginErr, exc.Message);
                else
                    Program.Error(exc);
                return false;
            }
            finally
            {
                // This runs on both success and failure, so the cursor is always restored.
                Cursor = Cursors.Default;
            }
        }
    }
}
