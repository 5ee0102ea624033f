/*
 * Shows an error as a modal dialog with an icon, the message, an OK button and a detail text box
 * that starts hidden below them. The static Show is the only way in: it builds the form, blocks
 * until the form closes and then disposes it. The detail button calls ToggleDetail, which flips
 * the box's visibility, swaps the button's caption and grows or shrinks the window by
 * DetailHeight, so the box and the window height always change together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TranferManager.Properties;

namespace TranferManager
{
    /// <summary>
    /// Error message box whose read-only detail (usually the exception's full text) opens below
    /// the message on demand.
    /// </summary>
    public class ErrorDetail : Form
    {
        /// <summary>
        /// Pixels the window grows by when the detail opens; the detail box is made this high less
        /// a 12-pixel margin.
        /// </summary>
        private const int DetailHeight = 220;

        private readonly TextBox detailBox;
        private readonly Button detailButton;

        private ErrorDetail(string message, string detail)
        {
            Text = Resources.ErrorLabel;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The label, OK button and detail box below are placed against this 480 by 130 client
            // area; for example, the OK button sits at 480 − 87 = 393 from the left.
            ClientSize = new Size(480, 130);
            MinimumSize = new Size(360, 160);

            var icon = new PictureBox
            {
                Image = SystemIcons.Error.ToBitmap(),
                SizeMode = PictureBoxSizeMode.AutoSize,
                Location = new Point(12, 12),
            };
            var messageLabel = new Label
            {
                Text = message,
                Location = new Point(60, 12),
                Size = new Size(ClientSize.Width - 72, 70),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                AutoEllipsis = true,
            };
            var okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(ClientSize.Width - 87, 90),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                UseVisualStyleBackColor = true,
            };
            detailButton = new Button
            {
                Text = Resources.ErrorDetailShow,
                Location = new Point(12, 90),
                Size = new Size(100, 23),
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Enabled = !string.IsNullOrEmpty(detail),
                UseVisualStyleBackColor = true,
            };
            detailButton.Click += (s, e) => ToggleDetail();
            detailBox = new TextBox
            {
                Text = detail,
                ReadOnly = true,
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Font = new Font(FontFamily.GenericMonospace, 8.25f),
                Location = new Point(12, 125),
                Size = new Size(ClientSize.Width - 24, DetailHeight - 12),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Visible = false,
            };

            Controls.AddRange(new Control[] { icon, messageLabel, okButton, detailButton, detailBox });
            // Both point at OK, so Enter and Escape each close the dialog with DialogResult.OK.
            AcceptButton = okButton;
            CancelButton = okButton;
        }

        /// <summary>
        /// Opens the detail box by growing the window, or closes it by shrinking it back.
        /// </summary>
        private void ToggleDetail()
        {
            detailBox.Visible = !detailBox.Visible;
            detailButton.Text = detailBox.Visible ? Resources.ErrorDetailHide : Resources.ErrorDetailShow;
            // The change is applied to the current height, so a resize made while the detail is
            // open is kept: a window 200 high opens to 420, and if it is resized to 500 while open
            // it closes to 280.
            Height += detailBox.Visible ? DetailHeight : -DetailHeight;
        }

        /// <summary>
        /// Shows the message modally; the detail button is disabled when there is no detail.
        /// </summary>
        public static void Show(string message, string detail)
        {
            using (var form = new ErrorDetail(message, detail))
            {
                form.ShowDialog();
            }
        }
    }
}
