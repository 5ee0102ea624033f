namespace TranferManager {
    public partial class SearchForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
            downloadButton = new global::System.Windows.Forms.Button();
            cancelBtn = new global::System.Windows.Forms.Button();
            label1 = new global::System.Windows.Forms.Label();
            selFilesLabel = new global::System.Windows.Forms.Label();
            label3 = new global::System.Windows.Forms.Label();
            totalSizeLabel = new global::System.Windows.Forms.Label();
            targetFolderSelect = new global::TranferManager.FolderSelect();
            searchControl = new global::TranferManager.SearchControl();
            this.SuspendLayout();
            // 
            // downloadButton
            // 
            resources.ApplyResources(downloadButton, "downloadButton");
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new global::System.EventHandler(this.DownloadButtonClick);
            // 
            // cancelBtn
            // 
            resources.ApplyResources(cancelBtn, "cancelBtn");
            this.cancelBtn.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            this.label1.Name = "label1";
            // 
            // selFilesLabel
            // 
            resources.ApplyResources(selFilesLabel, "selFilesLabel");
            this.selFilesLabel.Name = "selFilesLabel";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            this.label3.Name = "label3";
            // 
            // totalSizeLabel
            // 
            resources.ApplyResources(totalSizeLabel, "totalSizeLabel");
            this.totalSizeLabel.Name = "totalSizeLabel";
            // 
            // targetFolderSelect
            // 
            resources.ApplyResources(targetFolderSelect, "targetFolderSelect");
            this.targetFolderSelect.Folder = "";
            this.targetFolderSelect.Name = "targetFolderSelect";
            // 
            // searchControl
            // 
            resources.ApplyResources(searchControl, "searchControl");
            this.searchControl.IsSearchControlFocused = false;
            this.searchControl.MinimumSize = new global::System.Drawing.Size(544, 172);
            this.searchControl.Name = "searchControl";
            this.searchControl.SelectionChanged += new global::System.EventHandler(this.searchControl_SelectionChanged);
            this.searchControl.IsSearchControlFocusedChanged += new global::System.EventHandler(this.SearchControlIsSearchControlFocusedChanged);
            // 
            // SearchForm
            // 
            this.AcceptButton = this.downloadButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelBtn;
            this.Controls.Add(this.totalSizeLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.selFilesLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.targetFolderSelect);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.searchControl);
            this.Name = "SearchForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
