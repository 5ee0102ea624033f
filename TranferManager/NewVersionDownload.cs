/*
 * Runs the start-up ClickOnce update check as a modal dialog and, when an update is found, either
 * asks the user or announces that it is mandatory before downloading it. The constructor
 * subscribes to the deployment's four events and starts the asynchronous check. Progress handlers
 * update the label and bar. The completion handlers marshal onto the form's thread with Invoke,
 * then either set DialogResult to close the dialog or start the download through BeginUpdate.
 * After a successful install the application restarts, and DialogResult becomes Abort so the
 * caller can stop.
 */
using System;
using System.Windows.Forms;
using System.Deployment.Application;
using System.ComponentModel;
using TranferManager.Properties;
using TransferLibrary;

namespace TranferManager
{
    /// <summary>
    /// Start-up dialog that checks for a ClickOnce update, offers or forces it, and installs it.
    /// DialogResult OK means no update was found; Cancel means an error or the user declined;
    /// Abort means the update was installed and a new process has been started.
    /// </summary>
    public class NewVersionDownload : Form
    {
        /// <summary>
        /// The current deployment is shared by the check and the update phases, and by the cancel
        /// button, which cancels both.
        /// </summary>
        ApplicationDeployment ad;
        ProgressBar progressBar1;
        Label activityLabel;
        Button cancelBtn;

        private Container components = null;
        
        /// <summary>
        /// Every handler is attached before CheckForUpdateAsync starts, so no completion or
        /// progress event can be raised before this form listens for it.
        /// </summary>
        public NewVersionDownload()
        {
            InitializeComponent();
            Text = Resources.UpdateStateChecking;

            ad = ApplicationDeployment.CurrentDeployment;
            ad.CheckForUpdateCompleted +=
                new CheckForUpdateCompletedEventHandler(OnCheckForUpdateCompleted);
            ad.CheckForUpdateProgressChanged +=
                new DeploymentProgressChangedEventHandler(OnCheckForUpdateProgressChanged);
            ad.UpdateCompleted += 
                new AsyncCompletedEventHandler(ad_UpdateCompleted);
            ad.UpdateProgressChanged +=
                new DeploymentProgressChangedEventHandler(ad_UpdateProgressChanged);

            ad.CheckForUpdateAsync();
        }

        private void OnCheckForUpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            Localizer.SetupThread();
            // The label gets the phase name, the bytes done and the total bytes, each formatted by
            // the localizer, for example "app files, 1.2 MB of 3.4 MB".
            activityLabel.Text = string.Format(Resources.UpdateStateDownloadProgress, GetProgressString(e.State), Localizer.Instance.FormatBytes(e.BytesCompleted), Localizer.Instance.FormatBytes(e.BytesTotal));
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Only the two named download states get their own text; every other state, including the
        /// deployment manifest phase, falls back to the deployment-manifest text.
        /// </summary>
        private static string GetProgressString(DeploymentProgressState state)
        {
            switch (state)
            {
                case DeploymentProgressState.DownloadingApplicationFiles:
                    return Resources.UpdatePartAppFiles;

                case DeploymentProgressState.DownloadingApplicationInformation:
                    return Resources.UpdatePartAppManifest;

                default:
                    return Resources.UpdatePartDeployManifest;
            }
        }

        /// <summary>
        /// Closing the dialog is done by assigning DialogResult, so each branch that ends the check
        /// sets it, except the two that go on to BeginUpdate and leave the dialog open.
        /// </summary>
        private void OnCheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            Localizer.SetupThread();
            Invoke(new Action(() => {
                // A cancelled check has no result to read; cancelBtn_Click has already closed the
                // dialog.
                if (e.Cancelled)
                    return;

                if (e.Error != null)
                {
                    MessageBox.Show(string.Format(Resources.UpdateError, e.Error.Message));
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    if (e.UpdateAvailable)
                    {
                        // An optional update asks Yes/No and shows its size; a required update
                        // only informs the user and then always downloads.
                        if (!e.IsUpdateRequired)
                        {
                            DialogResult dr = MessageBox.Show(string.Format(Resources.UpdateStateNewVersionAvailable, Localizer.Instance.FormatBytes(e.UpdateSizeBytes)), Resources.UpdateStateNewVersionLabel, MessageBoxButtons.YesNo);
                            if (DialogResult.Yes == dr)
                            {
                                BeginUpdate();
                            }
                            else
                            {
                                DialogResult = DialogResult.Cancel;
                            }
                        }
                        else
                        {
                            MessageBox.Show(Resources.UpdateStateNewVersionMandatory, Resources.UpdateStateNewVersionLabel);
                            BeginUpdate();
                        }
                    }
                    else
                    {
                        // No update is available, so OK tells the caller to continue start-up
                        // normally.
                        DialogResult = DialogResult.OK;
                    }
                }
            }));
        }

        /// <summary>
        /// The title switches to the downloading state; UpdateAsync then reports through
        /// ad_UpdateProgressChanged and ad_UpdateCompleted.
        /// </summary>
        private void BeginUpdate()
        {
            Text = Resources.UpdateStateDownloading;
            ad.UpdateAsync();
        }

        private void ad_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            Localizer.SetupThread();
            // The update progress text shows the bytes done, the total bytes and the percentage,
            // and the bar uses the same percentage from 0 to 100.
            string progressText = string.Format(Resources.UpdateStateDownloadUpdateProgress, Localizer.Instance.FormatBytes(e.BytesCompleted), Localizer.Instance.FormatBytes(e.BytesTotal), e.ProgressPercentage);
            progressBar1.Value = e.ProgressPercentage;
            activityLabel.Text = progressText;
        }

        private void ad_UpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Invoke(new Action(() => {
                if (e.Cancelled)
                {

                }
                else if (e.Error != null)
                {
                    MessageBox.Show(string.Format(Resources.UpdateInstallError, e.Error.Message));
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    MessageBox.Show(Resources.UpdateCompleted, Resources.UpdateCompletedLabel, MessageBoxButtons.OK);
                    // Application.Restart shuts this instance down and launches a new one; Abort
                    // then tells Main not to go on with the old process.
                    System.Windows.Forms.Application.Restart();
                    DialogResult = DialogResult.Abort;
                }
            }));
        }

        /// <summary>
        /// The button does not know which phase is running, so it cancels both the check and the
        /// update and closes the dialog with Cancel.
        /// </summary>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            ad.CheckForUpdateAsyncCancel();
            ad.UpdateAsyncCancel();
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            // The deployment outlives the dialog, so its events must no longer reach this form.
            if (disposing)
            {
                ad.CheckForUpdateCompleted -= OnCheckForUpdateCompleted;
                ad.CheckForUpdateProgressChanged -= OnCheckForUpdateProgressChanged;
                ad.UpdateCompleted -= ad_UpdateCompleted;
                ad.UpdateProgressChanged -= ad_UpdateProgressChanged;
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewVersionDownload));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.activityLabel = new System.Windows.Forms.Label();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // activityLabel
            // 
            resources.ApplyResources(this.activityLabel, "activityLabel");
            this.activityLabel.Name = "activityLabel";
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // NewVersionDownload
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.activityLabel);
            this.Controls.Add(this.progressBar1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewVersionDownload";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
