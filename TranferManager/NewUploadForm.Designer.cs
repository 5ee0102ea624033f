namespace TranferManager
{
    partial class NewUploadForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewUploadForm));
            this.filePathBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.fileBrowseBtn = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.label3 = new System.Windows.Forms.Label();
            this.partCountBox = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.descriptionBox = new System.Windows.Forms.TextBox();
            this.tabCtrl = new System.Windows.Forms.TabControl();
            this.oneFileTab = new System.Windows.Forms.TabPage();
            this.multipleFilesTab = new System.Windows.Forms.TabPage();
            this.label5 = new System.Windows.Forms.Label();
            this.multiDescrBox = new System.Windows.Forms.TextBox();
            this.multiDeleteBtn = new System.Windows.Forms.Button();
            this.multiAddBtn = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.multiListBox = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.partCountBox)).BeginInit();
            this.tabCtrl.SuspendLayout();
            this.oneFileTab.SuspendLayout();
            this.multipleFilesTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // filePathBox
            // 
            resources.ApplyResources(this.filePathBox, "filePathBox");
            this.filePathBox.Name = "filePathBox";
            this.filePathBox.TextChanged += new System.EventHandler(this.filePathBox_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // fileBrowseBtn
            // 
            resources.ApplyResources(this.fileBrowseBtn, "fileBrowseBtn");
            this.fileBrowseBtn.Name = "fileBrowseBtn";
            this.fileBrowseBtn.UseVisualStyleBackColor = true;
            this.fileBrowseBtn.Click += new System.EventHandler(this.fileBrowseBtn_Click);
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
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // partCountBox
            // 
            resources.ApplyResources(this.partCountBox, "partCountBox");
            this.partCountBox.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.partCountBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.partCountBox.Name = "partCountBox";
            this.partCountBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // descriptionBox
            // 
            resources.ApplyResources(this.descriptionBox, "descriptionBox");
            this.descriptionBox.Name = "descriptionBox";
            // 
            // tabCtrl
            // 
            resources.ApplyResources(this.tabCtrl, "tabCtrl");
            this.tabCtrl.Controls.Add(this.oneFileTab);
            this.tabCtrl.Controls.Add(this.multipleFilesTab);
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            // 
            // oneFileTab
            // 
            this.oneFileTab.Controls.Add(this.filePathBox);
            this.oneFileTab.Controls.Add(this.descriptionBox);
            this.oneFileTab.Controls.Add(this.label2);
            this.oneFileTab.Controls.Add(this.label1);
            this.oneFileTab.Controls.Add(this.fileBrowseBtn);
            this.oneFileTab.Controls.Add(this.label3);
            this.oneFileTab.Controls.Add(this.partCountBox);
            resources.ApplyResources(this.oneFileTab, "oneFileTab");
            this.oneFileTab.Name = "oneFileTab";
            this.oneFileTab.UseVisualStyleBackColor = true;
            // 
            // multipleFilesTab
            // 
            this.multipleFilesTab.Controls.Add(this.label5);
            this.multipleFilesTab.Controls.Add(this.multiDescrBox);
            this.multipleFilesTab.Controls.Add(this.multiDeleteBtn);
            this.multipleFilesTab.Controls.Add(this.multiAddBtn);
            this.multipleFilesTab.Controls.Add(this.label4);
            this.multipleFilesTab.Controls.Add(this.multiListBox);
            resources.ApplyResources(this.multipleFilesTab, "multipleFilesTab");
            this.multipleFilesTab.Name = "multipleFilesTab";
            this.multipleFilesTab.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // multiDescrBox
            // 
            resources.ApplyResources(this.multiDescrBox, "multiDescrBox");
            this.multiDescrBox.Name = "multiDescrBox";
            // 
            // multiDeleteBtn
            // 
            resources.ApplyResources(this.multiDeleteBtn, "multiDeleteBtn");
            this.multiDeleteBtn.Name = "multiDeleteBtn";
            this.multiDeleteBtn.UseVisualStyleBackColor = true;
            this.multiDeleteBtn.Click += new System.EventHandler(this.multiDeleteBtn_Click);
            // 
            // multiAddBtn
            // 
            resources.ApplyResources(this.multiAddBtn, "multiAddBtn");
            this.multiAddBtn.Name = "multiAddBtn";
            this.multiAddBtn.UseVisualStyleBackColor = true;
            this.multiAddBtn.Click += new System.EventHandler(this.multiAddBtn_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // multiListBox
            // 
            resources.ApplyResources(this.multiListBox, "multiListBox");
            this.multiListBox.FormattingEnabled = true;
            this.multiListBox.Name = "multiListBox";
            this.multiListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.multiListBox.SelectedIndexChanged += new System.EventHandler(this.multiListBox_SelectedIndexChanged);
            // 
            // NewUploadForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabCtrl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewUploadForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.NewUploadForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.partCountBox)).EndInit();
            this.tabCtrl.ResumeLayout(false);
            this.oneFileTab.ResumeLayout(false);
            this.oneFileTab.PerformLayout();
            this.multipleFilesTab.ResumeLayout(false);
            this.multipleFilesTab.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox filePathBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button fileBrowseBtn;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown partCountBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox descriptionBox;
        private System.Windows.Forms.TabControl tabCtrl;
        private System.Windows.Forms.TabPage oneFileTab;
        private System.Windows.Forms.TabPage multipleFilesTab;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox multiDescrBox;
        private System.Windows.Forms.Button multiDeleteBtn;
        private System.Windows.Forms.Button multiAddBtn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ListBox multiListBox;
    }
}
