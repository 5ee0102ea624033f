/*
 * Lets the user pick search results and a target folder, then passes the selected files' URLs to
 * NewDownloadForm.RunMultiple. Each selection change refreshes a count label such as "3 / 10" and
 * the summed, formatted size of the selected files. The dialog closes with OK only when
 * RunMultiple returns true; otherwise it stays open.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TranferManager.Properties;
using TransferLibrary;
using TransferLibrary.Interfaces;

namespace TranferManager
{
    public partial class SearchForm : Form
    {
        private Button downloadButton;
        private FolderSelect targetFolderSelect;
        private Button cancelBtn;
        private readonly IManager manager;
        private SearchControl searchControl;
        private Label label1;
        private Label selFilesLabel;
        private Label label3;
        private Label totalSizeLabel;

        public SearchForm(IManager manager)
        {
            this.manager = manager;
            // Must run before the next line, because it creates targetFolderSelect and sets its
            // Folder to an empty string.
            InitializeComponent();
            
            targetFolderSelect.Folder = Program.DefaultFolder;
        }

        private void searchControl_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                var selection = searchControl.GetSelection();
                
                selFilesLabel.Text = String.Format("{0} / {1}", selection.Count(), searchControl.GetTotalCount());
                var totalBytes = selection.Sum(f => f.Size);
                totalSizeLabel.Text = Localizer.Instance.FormatBytes(totalBytes);
            }
            catch (Exception ex)
            {

                // Errors while reading the selection are shown to the user instead of escaping the
                // event handler.
                MessageBox.Show(ex.ToString());
            }
        }

        private void DownloadButtonClick(object sender, EventArgs e)
        {
            if (NewDownloadForm.RunMultiple(manager, searchControl.GetSelection().Select(f => f.Url).ToArray(), targetFolderSelect.Folder, Resources.ErrorDownloadNoFiles))
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void SearchControlIsSearchControlFocusedChanged(object sender, EventArgs e)
        {
            // Enter starts a search while the search control has focus, and starts the download
            // otherwise.
            AcceptButton = searchControl.IsSearchControlFocused ? 
                (IButtonControl)searchControl.SearchButton : downloadButton;
        }
    }
}
