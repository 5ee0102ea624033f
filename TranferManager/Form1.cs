/*
 * Runs the main transfer window. It wires an IManager's transfer events to a RegStore so that
 * added, removed and changed transfers are stored, and a 500 ms timer refreshes the grid, the
 * progress panels and the toolbar buttons. A 3 s timer starts a thread-pool fetch of the user
 * state, at most one at a time, then parses the credit and hands the result back through Invoke to
 * colour the credit label and warn when pending downloads exceed it. Manager events are routed
 * through RunInGUIThread because they may arrive off the UI thread. When every transfer's desired
 * state becomes Completed, the finish action picked in the combo runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using TransferLibrary;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;
using System.Xml;
using TranferManager.UI;
using System.Threading;

namespace TranferManager
{
    public partial class Form1 : Form
    {
        private IManager manager;
        private readonly RegStore regStore;

        public Form1(IManager manager)
        {
            Log.WriteLine(LogType.Gui, "Starting main form!");
            this.manager = manager;

            // Published for the rest of the program while the form lives; Form1_FormClosed sets it
            // back to null.
            Program.MainForm = this;

            InitializeComponent();

            actionAfterCombo.SelectedIndex = 0;

            // Position window
            var winpos = ConfigStore.Get().MainWindowPosition;
            if (winpos == null)
                StartPosition = FormStartPosition.CenterScreen;
            else
            {
                // A saved position bypasses centring. A window saved as minimized reopens as
                // Normal so it is not hidden at startup.
                StartPosition = FormStartPosition.Manual;
                WindowState = winpos.State;
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                Location = winpos.Position.Location;
                Size = winpos.Position.Size;
            }

            this.manager.ExceptionThrown += (s, ev) => Program.Error(ev.Exception);

            // Setup of post-download action combobox
            finishProcesses = FinishProcess.GetSupported(this).ToArray();
            actionAfterCombo.Items.Clear();
            // The combo items are built from finishProcesses in the same order, so a combo index
            // is also an index into finishProcesses; Finished depends on this.
            actionAfterCombo.Items.AddRange(finishProcesses.Select(p => (object)p.Name).ToArray());
            actionAfterCombo.SelectedIndex = 0;

            transfersGrid.Init(manager);
            totalStats.Init(manager);

            regStore = new RegStore(this.manager);
            // Stored transfers are loaded before the Added/Removed/Changed handlers are attached,
            // so any TransferAdded raised during the load does not reach regStore.AddTransfer.
            LoadTransfersFromRegStore();

            this.manager.TransferAdded += FileTransferManager_TransferAdded;
            this.manager.TransferRemoved += FileTransferManager_TransferRemoved;
            this.manager.TransferChanged += FileTransferManager_TransferChanged;

            RefreshButtonsState();
            Localizer.InstanceChanged += (s, e) => Program.ChangeLanguage(this);

            RefreshCredit();
        }

        private void LoadTransfersFromRegStore()
        {
            regStore.LoadTransfers();
        }

        /// <summary>
        /// Runs the action at the combo's selected index, which lines up with finishProcesses
        /// because of how the items were filled.
        /// </summary>
        private void Finished()
        {
            finishProcesses[actionAfterCombo.SelectedIndex].ToDo();
        }

        private void RefreshCredit()
        {
            // The flag is checked and set under the lock, so a creditTimer tick that arrives while
            // a fetch is running returns without queuing a second one. RefreshCreditAsync clears
            // the flag in its finally block.
            lock (gettingCreditSync)
            {
                if (gettingCreditNow)
                    return;
                gettingCreditNow = true;
            }

            ThreadPool.QueueUserWorkItem(dummy => RefreshCreditAsync());
        }

        enum CreditGetResult
        {
            Ok,
            NoLogin,
            BadLogin,
            LoginFailed,
            GenException
        };

        private bool currentCreditOk = true;

        /// <summary>
        /// Called from the worker thread. Invoke blocks that thread until the UI thread has updated
        /// the label, so the finally in RefreshCreditAsync clears the busy flag only after the
        /// result is shown.
        /// </summary>
        private void CreditResult(CreditGetResult getResult, long? currentCredit = null, Exception exc = null)
        {
            if (!IsHandleCreated)
                return;

            this.Invoke((Action)(() =>
            {
                bool creditNotEnough = false;

                switch (getResult)
                {
                    case CreditGetResult.Ok:
                        try
                        {
                            // Divides the raw credit by 1,000,000; for example, 5,000,000 becomes
                            // 5 and is shown with the MiB suffix.
                            creditLabel.Text = ((currentCredit ?? 0) / (1000.0 * 1000)).ToString("### ### ##0.#", CultureInfo.CurrentUICulture) + " MiB";
                            // Downloads whose BytesTotal is null are left out, because their
                            // remaining size cannot be known.
                            var transfers =
                                manager.GetTransfers()
                                .OfType<ITransferDownload>()
                                .Select(d => new {
                                    BytesTotal = d.BytesTotal,
                                    BytesCompleted = d.BytesCompleted
                                })
                                .Where(r => r.BytesTotal != null)
                                .ToList();

                            // Remaining bytes across downloads. For example, totals of 3,000,000
                            // and 1,000,000 with 2,000,000 and 0 completed give 1,000,000 +
                            // 1,000,000 = 2,000,000.
                            long sum = transfers.Sum(r => (r.BytesTotal ?? 0) - r.BytesCompleted);

                            // With a credit of 1,500,000 and 2,000,000 remaining, ok is false and
                            // the label turns red. A null credit is never ok.
                            bool ok = sum <= (currentCredit ?? 0) && currentCredit != null;
                            creditLabel.ForeColor = ok ? SystemColors.ControlText : Color.Red;

                            // currentCreditOk starts true, so the warning box appears on the first
                            // shortfall and after each return from ok to short, and not on every 3
                            // s tick while the credit stays short.
                            if (!ok && currentCreditOk)
                                creditNotEnough = true;
                            currentCreditOk = ok;
                        }
                        catch (Exception e2)
                        {
                            exc = e2;
                            creditLabel.Text = Properties.Resources.CreditErrGenException;
                        }
                        break;

                    case CreditGetResult.BadLogin:
                        creditLabel.Text = Properties.Resources.CreditErrBadLogin;
                        break;
                    case CreditGetResult.NoLogin:
                        creditLabel.Text = Properties.Resources.CreditErrNoLogin;
                        break;
                    case CreditGetResult.LoginFailed:
                        creditLabel.Text = Properties.Resources.CreditErrLoginFailed;
                        break;
                    case CreditGetResult.GenException:
                        creditLabel.Text = Properties.Resources.CreditErrGenException;
                        break;
                    default:
                        creditLabel.Text = "- - -";
                        break;
                }

                // This block runs after the switch and keeps the red colour set in the Ok case
                // for a shortfall, while red, underline and a hand cursor mark a stored exception
                // that clicking the label will report.
                creditLabel.Font = new Font(creditLabel.Font,
                    exc == null ? FontStyle.Bold : FontStyle.Underline);
                creditLabel.Cursor = exc == null ? Cursors.Default : Cursors.Hand;
                if (exc != null || getResult != CreditGetResult.Ok)
                    creditLabel.ForeColor = exc == null ? SystemColors.ControlText : Color.Red;
                // Kept so creditLabel_Click can report it. A later result with no exception clears
                // it.
                creditGetException = exc;

                if (creditNotEnough)
                    ShowCreditWarning();
            }));
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each outcome is reported through CreditResult exactly
        /// once, and the return paths inside the try still reach the finally that frees the next
        /// fetch.
        /// </summary>
        private void RefreshCreditAsync()
        {
            try
            {
                if (!IsHandleCreated)
                    return;

                if (string.IsNullOrEmpty(FileTransferManager.Login))
                {
                    CreditResult(CreditGetResult.NoLogin);
                    return;
                }

                XmlDocument xdoc;
                try
                {
                    // A WebException is reported as LoginFailed rather than as an exception, so
                    // the label carries no underline or click report in that case.
                    xdoc = FileTransfer.GetUserState();
                }
                catch (WebException)
                {
                    CreditResult(CreditGetResult.LoginFailed);
                    return;
                }
                catch (Exception e)
                {
                    CreditResult(CreditGetResult.GenException, exc: e);
                    return;
                }

                var xnode = xdoc.SelectSingleNode("/new_up/kredit");
                // A response without the node, or with only whitespace in it, is treated as a
                // failed login.
                if (xnode == null || string.IsNullOrWhiteSpace(xnode.InnerText))
                {
                    CreditResult(CreditGetResult.LoginFailed);
                    return;
                }

                long currentCredit;
                try
                {
                    // A FormatException is wrapped with the rejected text. An OverflowException
                    // for a value beyond long range reaches the outer catch and is reported as
                    // GenException.
                    currentCredit = long.Parse(xnode.InnerText);
                }
                catch (FormatException)
                {
                    CreditResult(CreditGetResult.GenException, exc: new ApplicationException("Cannot parse: \"" + xnode.InnerText + "\""));
                    return;
                }

                CreditResult(CreditGetResult.Ok, currentCredit: currentCredit);
            }
            catch (Exception e)
            {
                CreditResult(CreditGetResult.GenException, exc: e);
            }
            finally
            {
                lock (gettingCreditSync)
                {
                    this.gettingCreditNow = false;
                }
            }
        }

        /// <summary>
        /// Does something only when the last credit result stored an exception, which is also when
        /// the label is underlined and shows a hand cursor.
        /// </summary>
        private void creditLabel_Click(object sender, EventArgs e)
        {
            if (creditGetException != null)
            {
                Program.Error(creditGetException);
            }
        }


        private static void ShowCreditWarning()
        {
            MessageBox.Show(Properties.Resources.DownloadLowCredit, Properties.Resources.WarningLabel,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }


        private void FileTransferManager_TransferRemoved(object sender, TransferEventArgs e)
        {
            regStore.RemoveTransfer(e.Transfer);
        }
        
        private void FileTransferManager_TransferAdded(object sender, TransferEventArgs e)
        {
            regStore.AddTransfer(e.Transfer);
        }
        
        private object gettingCreditSync = new object();
        private bool gettingCreditNow = false;
        private Exception creditGetException = null;
        private FinishProcess[] finishProcesses;
        private bool allCompleted = false;

        /// <summary>
        /// DesiredState is read on the raising thread before marshalling, so the queued lambda acts
        /// on the state as it was when the event fired.
        /// </summary>
        private void FileTransferManager_TransferChanged(object sender, TransferEventArgs e)
        {
            var transfer = e.Transfer;

            var desiredState = transfer.DesiredState;

            RunInGUIThread(() =>
            {
                regStore.UpdateTransfer(transfer);

                if (desiredState == FileTransferDesiredState.Completed)
                {
                    // Runs for each change event whose captured state is Completed.
                    NotifyCompleted(transfer);
                }

                if (transfersGrid.SelectedTransfers.Contains(transfer))
                    RefreshButtonsState();

                // The finish action runs once, when the transfers become all completed, and not
                // again on later change events while they stay so. All() is true for an empty
                // list.
                bool wasCompleted = allCompleted;
                allCompleted = manager.GetTransfers().All(t => t.DesiredState == FileTransferDesiredState.Completed);
                if (allCompleted && !wasCompleted)
                    Finished();
            });
        }

        /// <summary>
        /// The balloon and the beep are switched separately by config, so either, both or neither
        /// may happen. The balloon shows only the file name from LocalPath.
        /// </summary>
        private void NotifyCompleted(ITransfer transfer)
        {
            var cfg = ConfigStore.Get();

            if (cfg.NotifyTransferCompletedByBalloon)
            {
                notifyIcon1.ShowBalloonTip(10000,
                    Properties.Resources.NotifyDownloadCompletedTitle,
                    Path.GetFileName(transfer.LocalPath),
                    ToolTipIcon.Info
                    );
            }

            if (cfg.NotifyTransferCompletedByBeep)
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        #region Threading
        public void RunInGUIThread(Action todo, bool sync = false)
        {
            if (InvokeRequired)
            {
                if (sync)
                    Invoke(todo);
                else
                    BeginInvoke(todo);
            }
            else
                todo();
        }
        #endregion

        /// <summary>
        /// Fires every 500 ms. Returns before the handle exists, and passes any refresh exception
        /// to Program.Error so the timer keeps ticking.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            if (!IsHandleCreated)
                return;

            try
            {
                transfersGrid.RefreshData();
                RefreshButtonsState();

                fileStats.Refresh();

                totalStats.RefreshData();
            }
            catch (Exception e1)
            {
                Program.Error(e1);
            }
        }

        /// <summary>
        /// Play, stop and delete follow the grid's current selection through its controller.
        /// Download and search both need a non-empty login, and upload needs the terms to have been
        /// agreed.
        /// </summary>
        private void RefreshButtonsState()
        {
            playButton.Enabled = transfersGrid.Controller.CanRun();
            stopButton.Enabled = transfersGrid.Controller.CanStop();
            deleteButton.Enabled = transfersGrid.Controller.CanDelete();

            transfersGrid.RefreshControls();

            uploadButton.Enabled = FileTransferManager.UploadTermsAgreed;
            downloadButton.Enabled = searchButton.Enabled = !string.IsNullOrEmpty(FileTransferManager.Login);
        }

        private void playButton_ButtonClick(object sender, EventArgs e)
        {
            transfersGrid.Controller.Run();
        }

        private void stopButton_ButtonClick(object sender, EventArgs e)
        {
            transfersGrid.Controller.Stop();
        }

        private void downloadButton_ButtonClick(object sender, EventArgs e)
        {
            using (var frm = new NewDownloadForm(manager))
                frm.ShowDialog();
        }

        private void deleteButton_ButtonClick(object sender, EventArgs e)
        {
            transfersGrid.Controller.Delete();
        }

        private void uploadButton_ButtonClick(object sender, EventArgs e)
        {
            using (var frm = new NewUploadForm(manager))
                frm.ShowDialog();
        }

        private void settingsBtn_ButtonClick(object sender, EventArgs e)
        {
            // Captured before the dialog so that a result other than OK puts back the localizer
            // that was active when it opened.
            var origLocalizer = Localizer.Instance;

            DialogResult dlgres;
            using (var frm = new SetForm(manager))
                dlgres = frm.ShowDialog();

            if (dlgres != DialogResult.OK)
                Localizer.Instance = origLocalizer;
            else
                RefreshButtonsState();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When maximized or minimized the normal bounds come from RestoreBounds, so the saved
            // rectangle is always the normal-size window, while State records the maximized or
            // minimized mode for the constructor.
            var rect =
                WindowState == FormWindowState.Maximized || WindowState == FormWindowState.Minimized
                ? this.RestoreBounds
                : new Rectangle(Left, Top, Width, Height);

            var cfg = ConfigStore.Get();
            cfg.MainWindowPosition = new WindowPosition()
                {
                    State = WindowState,
                    Position = rect
                };

            transfersGrid.SaveGridSetup(cfg);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            Program.OpenURL(@"http://seldalor.cz/");
        }

        private void creditTimer_Tick(object sender, EventArgs e)
        {
            RefreshCredit();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // A minimized window leaves the taskbar. The notify icon's double-click or its show
            // item brings it back by setting Normal.
            ShowInTaskbar = WindowState != FormWindowState.Minimized;
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void notifyContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == showMenuItem)
            {
                WindowState = FormWindowState.Normal;
                Activate();
            }
            else if (e.ClickedItem == exitMenuItem)
            {
                // Close raises FormClosing, so leaving through the tray menu still saves the
                // window position and grid setup.
                Close();
            }
        }

        private void searchButton_ButtonClick(object sender, EventArgs e)
        {
            using (var frm = new SearchForm(manager))
                frm.ShowDialog();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Program.MainForm = null;
        }

        private void plannerTimer_Tick(object sender, EventArgs e)
        {
            // Passes the nominal 200 ms interval as the elapsed time on every tick, not a measured
            // duration.
            Planner.Tick(TimeSpan.FromMilliseconds(plannerTimer.Interval));
        }

        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void transfersGrid_SelectionChanged(object sender, EventArgs e)
        {
            ITransfer[] selected = transfersGrid.SelectedTransfers;
            // Per-file statistics appear only when exactly one transfer is selected. No selection
            // or several selections pass null.
            fileStats.Show(selected.Length == 1 ? selected[0] : null);

            RefreshButtonsState();
        }
    }
}
