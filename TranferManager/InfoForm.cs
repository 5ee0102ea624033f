using System.Drawing;
using System.Windows.Forms;
using TranferManager.Properties;

namespace TranferManager
{
    /// <summary>
    /// Window with a read-only text, such as the transfers' diagnostic dump (Ctrl+I in the grid).
    /// </summary>
    public class InfoForm : Form
    {
        private InfoForm(string text)
        {
            Text = Resources.InfoTitle;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 400);
            var box = new TextBox
            {
                Text = text,
                ReadOnly = true,
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9f),
            };
            Controls.Add(box);
            // Nothing selected at first, so the whole text is not highlighted.
            Shown += (s, e) => box.Select(0, 0);
        }

        /// <summary>
        /// Opens the window without blocking the caller; it disposes itself when closed.
        /// </summary>
        public static void Show(string text)
        {
            new InfoForm(text).Show();
        }
    }
}
