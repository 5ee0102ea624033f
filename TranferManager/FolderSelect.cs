using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TranferManager
{
    /// <summary>
    /// Folder path box with a browse button that opens a FolderBrowserDialog; the box may also be
    /// typed into.
    /// </summary>
    public class FolderSelect : UserControl
    {
        private readonly TextBox folderBox;
        private readonly Button browseButton;

        public FolderSelect()
        {
            folderBox = new TextBox { Dock = DockStyle.Fill };
            browseButton = new Button { Dock = DockStyle.Right, Text = "...", Width = 30, Padding = Padding.Empty, UseVisualStyleBackColor = true };
            browseButton.Click += browseButton_Click;
            Controls.Add(folderBox);
            Controls.Add(browseButton);
            Size = new Size(300, 23);
        }

        /// <summary>
        /// The folder as shown in the box, not checked for existence.
        /// </summary>
        [DefaultValue("")]
        public string Folder
        {
            get { return folderBox.Text; }
            set { folderBox.Text = value; }
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                // Starts in the current folder when it exists, so a typed path is kept as the
                // starting point.
                if (Directory.Exists(Folder))
                    dlg.SelectedPath = Folder;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Folder = dlg.SelectedPath;
            }
        }
    }
}
