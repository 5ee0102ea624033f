/*
 * Dialog that turns user input into downloads on the IManager passed to the constructor, through
 * three tabs: one URL with a chosen path and part count, a list of URLs saved into one folder, and
 * entries read from the user state XML. Target paths come from GetDefaultFileName, which either
 * asks the server for a Content-Disposition name (for links EnsureProfiLink recognizes) or cuts
 * the name from the URL text. Each candidate then passes ValidateDownload, which rejects links
 * IsCZShareLink refuses and shifts the path away from duplicates with EnsureNotDuplicate. Only
 * then does AddDownload create the transfer and its DesiredState is set to Run. When a tab
 * succeeds, okButton_Click sets DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TransferLibrary;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;

namespace TranferManager
{
    public class NewDownloadForm : Form
    {
        /// <summary>
        /// Supplies configuration, link checks, existing transfers and AddDownload to every tab; it
        /// is set once in the constructor.
        /// </summary>
        private IManager manager;

        /// <summary>
        /// Set after the first switch to the started-downloads tab, so LoadStartedDownloads fills
        /// the list only once; running it again would add every item a second time.
        /// </summary>
        private bool startedLoaded = false;
        private TextBox urlAddressBox;
        private TextBox saveAsBox;
        private Label label1;
        private Label label2;
        private Button saveAsBrowseBtn;
        private Button okButton;
        private Button cancelButton;
        private SaveFileDialog saveFileDialog;
        private NumericUpDown partCountBox;
        private System.ComponentModel.IContainer components = null;
        private Label label3;
        private TabControl tabCtrl;
        private TabPage tabSinglePage;
        private TabPage tabMultiplePage;
        private Label label4;
        private TextBox urlsBox;
        private TabPage startedDownloadsTab;
        private CheckedListBox downloadsToStart;
        private Label label7;
        /// <summary>
        /// Target folder for the multiple-URL tab; stFolderSelect below plays the same role for the
        /// started-downloads tab.
        /// </summary>
        private FolderSelect folderSelect;
        private FolderSelect stFolderSelect;

        public NewDownloadForm(IManager manager)
        {
            this.manager = manager;
            InitializeComponent();
            
            // Default part count is twice MaxThreadsPerFile, e.g. 4 threads gives 8; the result
            // must lie within the control's 1 to 10000 range, or setting NumericUpDown.Value
            // throws.
            partCountBox.Value = this.manager.Config.MaxThreadsPerFile * 2;
            folderSelect.Folder = Program.DefaultFolder;
            stFolderSelect.Folder = Program.DefaultFolder;

            if (Clipboard.ContainsText())
            {
                string[] lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                string[] httpLines = lines.Where(text => text.StartsWith("http://")).ToArray();

                // A single recognized link selects the single tab and resolves its file name at
                // once by calling the Leave handler directly. Two or more http lines go to the
                // multiple tab unchecked. A lone line IsCZShareLink rejects leaves the form as
                // designed.
                if (httpLines.Length == 1 && manager.ProfiLinks.IsCZShareLink(httpLines[0]))
                {
					tabCtrl.SelectedTab = tabSinglePage;
                    urlAddressBox.Text = httpLines[0];
                    urlAddressBox_Leave(null, null);
                }
                else if (httpLines.Length > 1)
                {
					tabCtrl.SelectedTab = tabMultiplePage;
                    urlsBox.Text = String.Join(Environment.NewLine, httpLines);
                }
            }
        }

        /// <summary>
        /// Returns folder combined with a file name taken from url, or null when url is empty or no
        /// usable name results. URLs ending in / or containing .php go to EnsureProfiLink. When it
        /// yields a key, the name is asked of the server and the URL text is never cut.
        /// </summary>
        private static string GetDefaultFileName(IManager manager, string folder, string url)
        {
            if (String.IsNullOrEmpty(url))
                return null;

            string fileName = url;

            if (fileName.EndsWith("/") || fileName.Contains(".php"))
            {
                // fileName is passed by ref and may be rewritten, so the request below uses the
                // rewritten URL.
                ServerFileKey profiKey = manager.ProfiLinks.EnsureProfiLink(ref fileName);
                if (profiKey != null)
                {
                    // web request to get file name from response
                    try
                    {
                        using (var connection = HttpConnection.Create(HttpTransferType.HttpWebRequest))
                        {
							// Redirects are accepted so the header is read from the final
							// response.
							connection.Redirected += (s, e) => e.Proceed = true;

                            using (var request = new TransferLibrary.HttpMessage.Request(null, "GET"))
                            {
                                // Asks only for bytes 0 through 10; the headers are what matter
                                // here.
                                request.AddRange(0, 10);

                                using (HttpMessage.Response response = FileTransferManager.SyncWebRequest(fileName, connection, request))
                                {
                                    // parse header: Content-Disposition   attachment; filename="VIP.gif"
                                    string contdisp = response.Headers["Content-Disposition"];
                                    if (contdisp == null)
                                        return null;

                                    // Only the exact form attachment; filename="name" matches, so
                                    // attachment; filename="report.zip" yields report.zip, while
                                    // an unquoted name or extra parameters lead to null.
                                    Match match = Regex.Match(contdisp, @"^attachment; filename=""(?<filename>.+)""$");
                                    if (match.Captures.Count == 0)
                                        return null;

                                    // Path.GetFileName keeps only the last segment of the
                                    // server-supplied name before it is combined with folder.
                                    fileName = Path.GetFileName(match.Groups["filename"].Value);
                                    if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                                        return null;
                                }

                                return Path.Combine(folder, fileName);
                            }
                        }
                    }
                    catch(Exception)
                    {
                        // Any network or parsing failure becomes null, which callers treat as a
                        // name that cannot be determined.
                        return null;
                    }
                    // EOF web request
                }
            }

            int lastSlashIndex = fileName.LastIndexOf("/");
            if (lastSlashIndex >= 0)
            {
                fileName = fileName.Substring(lastSlashIndex + 1);
            }
            int questionMarkIndex = fileName.IndexOf("?");
            if (questionMarkIndex >= 0)
            {
                fileName = fileName.Substring(0, questionMarkIndex);
            }
            int hashtagIndex = fileName.IndexOf("#");
            if (hashtagIndex >= 0)
            {
                fileName = fileName.Substring(0, hashtagIndex);
            }

            // A URL ending in / leaves an empty name here, which returns null.
            fileName = Path.GetFileName(fileName);
            if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                return null;

            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Seeds the dialog with the current path. OverwritePrompt is off in the designer, so an
        /// existing file is only questioned in okButton_Click.
        /// </summary>
        private void saveAsBrowseBtn_Click(object sender, EventArgs e)
        {
            // Set FileName, if the box contains non-empty string
            if (!String.IsNullOrEmpty(saveAsBox.Text))
            {
                saveFileDialog.FileName = saveAsBox.Text;
            }

            DialogResult result = saveFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                saveAsBox.Text = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Fills saveAsBox only while it is empty, so a path the user typed or browsed is never
        /// replaced. The folder is always Program.DefaultFolder. Lookup errors are shown instead of
        /// thrown, since this runs from focus changes and from the constructor.
        /// </summary>
        private void urlAddressBox_Leave(object sender, EventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(saveAsBox.Text))
                {
                    saveAsBox.Text = GetDefaultFileName(manager, Program.DefaultFolder, urlAddressBox.Text);
                }
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on the selected tab. Every early return leaves DialogResult unset so the user
        /// can correct the input, and exceptions are reported instead of propagated.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                string url;
                string saveAs;
                ITransferDownload tr;

                if (tabCtrl.SelectedTab == tabSinglePage)
                {
                    url = urlAddressBox.Text;
                    if (url != null)
                        url = url.Trim();

                    // Nemùže být prázdný nebo mít hodnotu z nápovìdy
                    if (String.IsNullOrEmpty(url) || url == "http://")
                    {
                        Program.Error(Properties.Resources.ErrorDownloadNoURL);
                        return;
                    }

                    // Pokud je složka výstupu prázdná
                    if (String.IsNullOrEmpty(saveAsBox.Text))
                    {
                        Program.Error(Properties.Resources.ErrorDownloadNoPath);
                        return;
                    }

                    // An existing target is deleted only for a link of the service, which
                    // ValidateDownload below then accepts, and only after the user confirms;
                    // declining leaves the dialog open.
                    if (File.Exists(saveAsBox.Text) && manager.ProfiLinks.IsCZShareLink(url))
                    {
                        if (Program.Confirm(Properties.Resources.ErrorDownloadFileExistLabel, Properties.Resources.ErrorDownloadFileExist, saveAsBox.Text))
                        {
                            File.Delete(saveAsBox.Text);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // ValidateDownload may change saveAs to a numbered variant, so the value is
                    // passed by ref and the updated path is what AddDownload receives.
                    saveAs = saveAsBox.Text;

                    // validace, pokud chyba, abort
                    if (!ValidateDownload(this.manager, url, ref saveAs))
                        return;

                    // Stáhnout
                    tr = this.manager.AddDownload(url, saveAs, (int)partCountBox.Value, null, null);
                    tr.DesiredState = FileTransferDesiredState.Run;
                }
                else if (tabCtrl.SelectedTab == tabMultiplePage)
                {
                    String[] urls = urlsBox.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

					// RunMultiple shows its own errors; on false the dialog stays open, although
					// downloads queued before the failing line remain queued.
					if (!RunMultiple(manager, urls, folderSelect.Folder, Properties.Resources.ErrorDownloadNoURL))
	                    return;
                }
                else if (tabCtrl.SelectedTab == startedDownloadsTab)
                {
                    int count = 0;

                    for (int i = 0; i < downloadsToStart.Items.Count; i++)
                    {
                        // Only fully checked items are started; Indeterminate items are skipped.
                        if (downloadsToStart.GetItemCheckState(i) != CheckState.Checked)
                            continue;

                        var item = (StartedDownload)downloadsToStart.Items[i];
                        // The stored file name, not the URL, goes through GetDefaultFileName and
                        // is combined with stFolderSelect.Folder.
                        string defaultPath = GetDefaultFileName(manager, stFolderSelect.Folder, item.FileName);
                        if (!ValidateDownload(manager, item.Url, ref defaultPath))
                            return;
                        
						// Part count here is fixed at twice MaxThreadsPerFile, as in RunMultiple,
						// and item.Id is passed in a new ServerFileKey.
						tr = manager.AddDownload(item.Url, defaultPath, manager.Config.MaxThreadsPerFile * 2, new ServerFileKey(item.Id, null), null);
                        tr.DesiredState = FileTransferDesiredState.Run;

                        count++;
                    }

                    // No checked item means nothing was queued; the error is shown and the dialog
                    // stays open.
                    if (count == 0)
                    {
                        Program.Error(Properties.Resources.ErrorDownloadNoFiles);
                        return;
                    }
                }

                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Program.Error(ex);
            }
        }

        /// <summary>
        /// Queues each non-empty line as a download into folder. It returns false for an empty
        /// folder, at the first line whose name cannot be derived or that fails validation (earlier
        /// lines stay queued), or when nothing was queued, in which case emptyErrMsg is shown. An
        /// exception on one line is reported and the loop continues.
        /// </summary>
        public static bool RunMultiple(IManager manager, string[] fileUrls, string folder, string emptyErrMsg)
        {
            if (String.IsNullOrEmpty(folder))
            {
                Program.Error(Properties.Resources.ErrorDownloadNoFolder);
                return false;
            }

            int count = 0;

            foreach (string line in fileUrls)
            {
                try
                {
                    if (line.IsEmpty())
                        continue;

                    string url = line.Trim();
                    string saveAs = GetDefaultFileName(manager, folder, url);
                    if (String.IsNullOrEmpty(saveAs))
                    {
                        Program.Error(Properties.Resources.ErrorCannotDetermineFileNameFromUrl, url);
                        return false;
                    }

                    if (!ValidateDownload(manager, url, ref saveAs))
                        return false;

                    ITransferDownload tr = manager.AddDownload(url, saveAs, manager.Config.MaxThreadsPerFile * 2, null, null);
                    tr.DesiredState = FileTransferDesiredState.Run;

                    count++;
                }
                catch (Exception ex)
                {
                    Program.Error(Properties.Resources.NewDownloadError, line, ex.Message);
                }
            }

            if (count == 0)
            {
                Program.Error(emptyErrMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns originalName when isDuplicate rejects it. Otherwise it inserts a rising counter
        /// before the extension until isDuplicate returns false: C:\d\a.zip is tried as C:\d\a
        /// [1].zip, then C:\d\a [2].zip.
        /// </summary>
        private static string EnsureNotDuplicate(string originalName, Func<string, bool> isDuplicate)
        {
            if (!isDuplicate(originalName))
                return originalName;

            // Rebuilding from the directory and the stem keeps the original folder; a name without
            // an extension gets an empty ext.
            string withoutExt = Path.Combine(Path.GetDirectoryName(originalName), Path.GetFileNameWithoutExtension(originalName));
            string ext = Path.GetExtension(originalName);
            int n = 1;
            string result;

            // The format places argument 2 (n) in the brackets and argument 1 (ext) after them.
            while (isDuplicate(result = String.Format("{0} [{2}]{1}", withoutExt, ext, n)))
            {
                n++;
            }

            return result;
        }

        /// <summary>
        /// Rejects URLs IsCZShareLink refuses, then moves saveAs off any existing file or any
        /// download transfer whose LocalPath matches it ignoring case. Callers must use the updated
        /// saveAs.
        /// </summary>
        private static bool ValidateDownload(IManager manager, string url, ref string saveAs)
        {
            // Není CZShare URL
            if (!manager.ProfiLinks.IsCZShareLink(url))
            {
                Program.Error(Properties.Resources.ErrorDownloadNotCzShareLink, url);
                return false;
            }
            
            // allTrs is a deferred query, so each duplicate check enumerates the transfers again.
            var allTrs = manager.GetTransfers().OfType<ITransferDownload>();
            saveAs = EnsureNotDuplicate(saveAs, f => File.Exists(f) || allTrs.Any(tr => String.Equals(f, tr.LocalPath, StringComparison.OrdinalIgnoreCase)));

            // Existující soubor
            if (saveAs == null)
            {
                Program.Error(Properties.Resources.ErrorDownloadDuplicateFile, saveAs);
                return false;
            }

            return true;
        }


        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Loads the started-downloads list the first time its tab is shown, not in the
        /// constructor.
        /// </summary>
        private void tabCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabCtrl.SelectedTab == startedDownloadsTab && !startedLoaded)
            {
                LoadStartedDownloads();
                startedLoaded = true;
            }
        }

        #region StartedDownload

        /// <summary>
        /// List entry for the started tab; ToString returns FileName, so the CheckedListBox shows
        /// the name.
        /// </summary>
        private struct StartedDownload
        {
            private string name;
            private string url;
            private string id;

            public string FileName
            {
                get { return name; }
                set { name = value; }
            }

            public string Url
            {
                get { return url; }
                set { url = value; }
            }

            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            public override string ToString()
            {
                return FileName;
            }
        }

        #endregion

        /// <summary>
        /// Reads the /new_up/soubor entries of FileTransfer.GetUserState, taking child elements
        /// nazev, odkaz and id as FileName, Url and Id. A missing child makes SelectSingleNode
        /// return null, and reading its InnerText then throws.
        /// </summary>
        private void LoadStartedDownloads()
        {
            XmlDocument doc = FileTransfer.GetUserState();
            IEnumerable<ITransfer> existingDownloads = this.manager.GetTransfers();

            var downloads = new List<StartedDownload>();
            foreach( XmlNode xmlFile in doc.SelectNodes("/new_up/soubor") )
            {
                var file = new StartedDownload
                {
                    FileName = xmlFile.SelectSingleNode("nazev").InnerText,
                    Url = xmlFile.SelectSingleNode("odkaz").InnerText,
                    Id = xmlFile.SelectSingleNode("id").InnerText
                };
                downloads.Add(file);
            }

            // Entries with the same Id collapse to the first one read, and those kept are ordered
            // by FileName. For ids 7, 3, 7 named b, a, c, the list shows a (3) and then b (7).
            var distinctFiles = from file in downloads
                                group file by file.Id
                                    into gr
                                    select new { list = gr, f = gr.First() }
                    into c
                    orderby c.f.FileName
                    select c.f;

            foreach (var file in distinctFiles)
            {
                var index = downloadsToStart.Items.Add(file);
                var fileId = file.Id;
                // An entry whose Id equals the ServerId obtained from an existing transfer's
                // ServerKey is shown Indeterminate, so okButton_Click skips it.
                if (existingDownloads.Any(tr => tr.ServerKey.TryGet(k => k.ServerId) == fileId))
                {
                    downloadsToStart.SetItemCheckState(index, CheckState.Indeterminate);
                }
            }
        }

        /// <summary>
        /// Keeps Indeterminate items fixed. With CheckOnClick set, a click would otherwise move
        /// them to another state and let okButton_Click start them.
        /// </summary>
        private void downloadsToStart_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // togle checkbox that would ended indeterminate state
            if (e.CurrentValue == CheckState.Indeterminate)
            {
                e.NewValue = CheckState.Indeterminate;
            }
        }

        /// <summary>
        /// Disposes the designer components when disposing is true, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewDownloadForm));
            urlAddressBox = new TextBox();
            saveAsBox = new TextBox();
            label1 = new Label();
            label2 = new Label();
            saveAsBrowseBtn = new Button();
            okButton = new Button();
            cancelButton = new Button();
            saveFileDialog = new SaveFileDialog();
            partCountBox = new NumericUpDown();
            label3 = new Label();
            tabCtrl = new TabControl();
            tabSinglePage = new TabPage();
            tabMultiplePage = new TabPage();
            folderSelect = new FolderSelect();
            label4 = new Label();
            urlsBox = new TextBox();
            startedDownloadsTab = new TabPage();
            stFolderSelect = new FolderSelect();
            label7 = new Label();
            downloadsToStart = new CheckedListBox();
            ((ISupportInitialize)(partCountBox)).BeginInit();
            this.tabCtrl.SuspendLayout();
            this.tabSinglePage.SuspendLayout();
            this.tabMultiplePage.SuspendLayout();
            this.startedDownloadsTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // urlAddressBox
            // 
            resources.ApplyResources(this.urlAddressBox, "urlAddressBox");
            this.urlAddressBox.Name = "urlAddressBox";
            this.urlAddressBox.Leave += new System.EventHandler(this.urlAddressBox_Leave);
            // 
            // saveAsBox
            // 
            resources.ApplyResources(this.saveAsBox, "saveAsBox");
            this.saveAsBox.Name = "saveAsBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // saveAsBrowseBtn
            // 
            resources.ApplyResources(this.saveAsBrowseBtn, "saveAsBrowseBtn");
            this.saveAsBrowseBtn.Name = "saveAsBrowseBtn";
            this.saveAsBrowseBtn.UseVisualStyleBackColor = true;
            this.saveAsBrowseBtn.Click += new System.EventHandler(this.saveAsBrowseBtn_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // saveFileDialog
            // 
            saveFileDialog.OverwritePrompt = false;
            // 
            // partCountBox
            // 
            resources.ApplyResources(this.partCountBox, "partCountBox");
            this.partCountBox.Maximum = new decimal(new[] {
            10000,
            0,
            0,
            0});
            this.partCountBox.Minimum = new decimal(new[] {
            1,
            0,
            0,
            0});
            this.partCountBox.Name = "partCountBox";
            this.partCountBox.Value = new decimal(new[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tabCtrl
            // 
            resources.ApplyResources(this.tabCtrl, "tabCtrl");
            this.tabCtrl.Controls.Add(this.tabSinglePage);
            this.tabCtrl.Controls.Add(this.tabMultiplePage);
            this.tabCtrl.Controls.Add(this.startedDownloadsTab);
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            this.tabCtrl.SelectedIndexChanged += new System.EventHandler(this.tabCtrl_SelectedIndexChanged);
            // 
            // tabSinglePage
            // 
            this.tabSinglePage.Controls.Add(this.urlAddressBox);
            this.tabSinglePage.Controls.Add(this.label3);
            this.tabSinglePage.Controls.Add(this.saveAsBox);
            this.tabSinglePage.Controls.Add(this.partCountBox);
            this.tabSinglePage.Controls.Add(this.label1);
            this.tabSinglePage.Controls.Add(this.label2);
            this.tabSinglePage.Controls.Add(this.saveAsBrowseBtn);
            resources.ApplyResources(this.tabSinglePage, "tabSinglePage");
            this.tabSinglePage.Name = "tabSinglePage";
            this.tabSinglePage.UseVisualStyleBackColor = true;
            // 
            // tabMultiplePage
            // 
            this.tabMultiplePage.Controls.Add(this.folderSelect);
            this.tabMultiplePage.Controls.Add(this.label4);
            this.tabMultiplePage.Controls.Add(this.urlsBox);
            resources.ApplyResources(this.tabMultiplePage, "tabMultiplePage");
            this.tabMultiplePage.Name = "tabMultiplePage";
            this.tabMultiplePage.UseVisualStyleBackColor = true;
            // 
            // folderSelect
            // 
            resources.ApplyResources(this.folderSelect, "folderSelect");
            this.folderSelect.Folder = "";
            this.folderSelect.Name = "folderSelect";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // urlsBox
            // 
            this.urlsBox.AcceptsReturn = true;
            resources.ApplyResources(this.urlsBox, "urlsBox");
            this.urlsBox.Name = "urlsBox";
            // 
            // startedDownloadsTab
            // 
            this.startedDownloadsTab.Controls.Add(this.stFolderSelect);
            this.startedDownloadsTab.Controls.Add(this.label7);
            this.startedDownloadsTab.Controls.Add(this.downloadsToStart);
            resources.ApplyResources(this.startedDownloadsTab, "startedDownloadsTab");
            this.startedDownloadsTab.Name = "startedDownloadsTab";
            this.startedDownloadsTab.UseVisualStyleBackColor = true;
            // 
            // stFolderSelect
            // 
            resources.ApplyResources(this.stFolderSelect, "stFolderSelect");
            this.stFolderSelect.Folder = "";
            this.stFolderSelect.Name = "stFolderSelect";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // downloadsToStart
            // 
            resources.ApplyResources(this.downloadsToStart, "downloadsToStart");
            this.downloadsToStart.CheckOnClick = true;
            this.downloadsToStart.FormattingEnabled = true;
            this.downloadsToStart.Name = "downloadsToStart";
            this.downloadsToStart.ItemCheck += new ItemCheckEventHandler(this.downloadsToStart_ItemCheck);
            // 
            // NewDownloadForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabCtrl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewDownloadForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((ISupportInitialize)(this.partCountBox)).EndInit();
            this.tabCtrl.ResumeLayout(false);
            this.tabSinglePage.ResumeLayout(false);
            this.tabSinglePage.PerformLayout();
            this.tabMultiplePage.ResumeLayout(false);
            this.tabMultiplePage.PerformLayout();
            this.startedDownloadsTab.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


	}
}
