/*
 * Shows a fixed-size dialog with the uploaded file's name, a read-only box holding its link, and
 * copy and close buttons. PrepareURL fills both fields; when it returns false they keep their
 * earlier text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TranferManager.Properties;
using TransferLibrary.Interfaces;

namespace TranferManager
{
    /// <summary>
    /// Shows the download link of a finished upload, with a button that copies it.
    /// </summary>
    public class UploadLink : Form
    {
        private readonly Label fileLabel;
        private readonly TextBox linkBox;

        public UploadLink()
        {
            Text = Resources.UploadLinkTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 100);

            fileLabel = new Label { Location = new Point(12, 12), Size = new Size(436, 18), AutoEllipsis = true };
            linkBox = new TextBox { Location = new Point(12, 34), Size = new Size(436, 20), ReadOnly = true };
            var copyButton = new Button { Text = Resources.UploadLinkCopy, Location = new Point(292, 66), UseVisualStyleBackColor = true };
            copyButton.Click += (s, e) => Clipboard.SetText(linkBox.Text);
            // Setting DialogResult lets this button close a modal dialog without a click handler.
            var closeButton = new Button { Text = Resources.UploadLinkClose, Location = new Point(373, 66), DialogResult = DialogResult.Cancel, UseVisualStyleBackColor = true };

            Controls.AddRange(new Control[] { fileLabel, linkBox, copyButton, closeButton });
            // Enter copies the link and Esc closes the dialog.
            AcceptButton = copyButton;
            CancelButton = closeButton;
            // The text is selected once the dialog is shown, so the whole link is highlighted for
            // copying by hand.
            Shown += (s, e) => linkBox.SelectAll();
        }

        /// <summary>
        /// Fills in the upload's link; false when the upload has none yet, and then there is
        /// nothing to show.
        /// </summary>
        public bool PrepareURL(ITransferUpload upload)
        {
            // Both fields are left untouched when this returns false.
            if (upload == null || string.IsNullOrEmpty(upload.DownloadUrl))
                return false;
            // Only the name part of the local path is shown, and AutoEllipsis shortens a name too
            // long for the label.
            fileLabel.Text = Path.GetFileName(upload.LocalPath);
            linkBox.Text = upload.DownloadUrl;
            return true;
        }
    }
}
