/*
 * Gathers one or more file paths from the user and queues each one as an upload on the IManager
 * passed in, each with a description and a part count. Two tabs give two paths to the same OK
 * handler: the one-file tab uses the path box and part-count spinner, and the multiple-files tab
 * uses a de-duplicated list of paths with one shared description. When the form is first shown it
 * opens the file dialog at once and picks the tab from how many files were chosen. The one
 * OpenFileDialog is shared by three handlers, so each sets Multiselect itself before showing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TransferLibrary.Interfaces;
using System.IO;
using TransferLibrary.Managers;

namespace TranferManager
{
    public partial class NewUploadForm : Form
    {
        private IManager manager;

        public NewUploadForm(IManager manager)
        {
            this.manager = manager;
            
            InitializeComponent();
        }

        private void fileBrowseBtn_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(filePathBox.Text))
            {
                openFileDialog.FileName = filePathBox.Text;
            }

            // The shared dialog may still have Multiselect on from an earlier use, so it is turned
            // off here to return a single FileName.
            openFileDialog.Multiselect = false;
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                filePathBox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// On any validation error the handler returns without setting DialogResult, so the form
        /// stays open for correction. Every upload it adds gets DesiredState Run, so it is asked to
        /// start right away.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (tabCtrl.SelectedTab == oneFileTab)
            {
                if (string.IsNullOrEmpty(filePathBox.Text))
                {
                    Program.Error(Properties.Resources.ErrorUploadNoPath);
                    return;
                }
                else if (!File.Exists(filePathBox.Text))
                {
                    Program.Error(Properties.Resources.ErrorUploadFileNotFound, filePathBox.Text);
                    return;
                }
                else
                {
                    ITransferUpload up = manager.AddUpload(filePathBox.Text, descriptionBox.Text, (int)partCountBox.Value, null, null);
                    up.DesiredState = TransferLibrary.FileTransferDesiredState.Run;
                    this.DialogResult = DialogResult.OK;
                }
            }
            else if (tabCtrl.SelectedTab == multipleFilesTab)
            {
                string[] paths = multiListBox.Items.OfType<string>().ToArray();
                if (paths.Length == 0)
                {
                    Program.Error(Properties.Resources.ErrorUploadNoPaths);
                    return;
                }

                // Every path is checked before any upload is added, so a missing file leaves
                // nothing queued and the user can correct the list and try again.
                foreach (string path in paths)
                {
                    if (!File.Exists(path))
                    {
                        Program.Error(Properties.Resources.ErrorUploadFileNotFound, path);
                        return;
                    }
                }

                foreach (string path in paths)
                {
                    // Each file gets its own part count from its size, since the spinner belongs
                    // to the other tab; all of them share multiDescrBox's text.
                    ITransferUpload up = manager.AddUpload(path, multiDescrBox.Text, (int)GetPreferredPartCount(path), null, null);
                    up.DesiredState = TransferLibrary.FileTransferDesiredState.Run;
                }
                
                this.DialogResult = DialogResult.OK;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The path box can be set by typing, the browse button or the Shown handler, so this is
        /// the single place the spinner follows the chosen file. Paths that do not exist leave the
        /// spinner unchanged.
        /// </summary>
        private void filePathBox_TextChanged(object sender, EventArgs e)
        {
            if (File.Exists(filePathBox.Text))
            {
                partCountBox.Value = GetPreferredPartCount(filePathBox.Text);
            }
        }

        /// <summary>
        /// Integer division gives one part per whole MiB plus one, clamped to 20. A 0-byte file
        /// gives 1, a 3.5 MiB file (3670016 bytes) gives 3 + 1 = 4, and a 50 MiB file gives 51,
        /// which becomes 20. The result is always between 1 and 20, the spinner's Minimum and
        /// Maximum, so assigning it to the spinner stays in range.
        /// </summary>
        private long GetPreferredPartCount(string path)
        {
            long len = new FileInfo(path).Length;
            long parts = len / 1048576 + 1; // around 1 MB per part
            return parts > 20 ? 20 : parts; // limit to 20
        }

        private void NewUploadForm_Shown(object sender, EventArgs e)
        {
            openFileDialog.Multiselect = true;
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // With exactly one file chosen, setting the path box text raises TextChanged,
                // which fills in the part count.
                if (openFileDialog.FileNames.Length == 1)
                {
                    tabCtrl.SelectedTab = oneFileTab;
                    filePathBox.Text = openFileDialog.FileName;
                }
                else
                {
                    tabCtrl.SelectedTab = multipleFilesTab;
                    foreach (string path in openFileDialog.FileNames)
                    {
                        // Paths already in the list are skipped using an ordinal string
                        // comparison, so the same file given with different letter case is listed
                        // twice.
                        if(!multiListBox.Items.OfType<string>().Contains(path))
                        {
                            multiListBox.Items.Add(path);
                        }
                    }

                    // The delete button is reset after the list changes because no item is
                    // selected yet.
                    RefreshMultiDeleteBtn();
                }
            }            
        }

        private void multiAddBtn_Click(object sender, EventArgs e)
        {
            openFileDialog.Multiselect = true;
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                foreach (string path in openFileDialog.FileNames)
                {
                    if (!multiListBox.Items.OfType<string>().Contains(path))
                    {
                        multiListBox.Items.Add(path);
                    }
                }

                RefreshMultiDeleteBtn();
            }      
        }

        private void RefreshMultiDeleteBtn()
        {
            multiDeleteBtn.Enabled = multiListBox.SelectedItems.Count > 0;
        }

        private void multiDeleteBtn_Click(object sender, EventArgs e)
        {
            // The selection is copied to an array first, because removing items changes the live
            // SelectedItems collection while it is being read.
            string[] markedPaths = multiListBox.SelectedItems.OfType<string>().ToArray();
            foreach (string path in markedPaths)
            {
                multiListBox.Items.Remove(path);
            }

            RefreshMultiDeleteBtn();
        }

        private void multiListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshMultiDeleteBtn();
        }
    }
}
