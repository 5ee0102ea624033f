namespace TranferManager
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyContextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.showMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshTimer = new System.Windows.Forms.Timer();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.downloadButton = new TranferManager.MainButton();
            this.uploadButton = new TranferManager.MainButton();
            this.searchButton = new TranferManager.MainButton();
            this.deleteButton = new TranferManager.MainButton();
            this.playButton = new TranferManager.MainButton();
            this.stopButton = new TranferManager.MainButton();
            this.settingsBtn = new TranferManager.MainButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.creditLabel = new System.Windows.Forms.Label();
            this.creditTimer = new System.Windows.Forms.Timer();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.actionAfterCombo = new System.Windows.Forms.ComboBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon();
            this.components.Add(this.notifyIcon1);
            this.plannerTimer = new System.Windows.Forms.Timer();
            this.totalStats = new TranferManager.UI.ProgressTotalControl();
            this.fileStats = new TranferManager.UI.ProgressFileControl();
            this.transfersGrid = new TranferManager.UI.TransfersGrid();
            this.notifyContextMenu.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyContextMenu
            // 
            this.notifyContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showMenuItem,
            this.exitMenuItem});
            this.notifyContextMenu.Name = "notifyContextMenu";
            resources.ApplyResources(this.notifyContextMenu, "notifyContextMenu");
            this.notifyContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.notifyContextMenu_ItemClicked);
            // 
            // showMenuItem
            // 
            this.showMenuItem.Name = "showMenuItem";
            resources.ApplyResources(this.showMenuItem, "showMenuItem");
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            resources.ApplyResources(this.exitMenuItem, "exitMenuItem");
            // 
            // refreshTimer
            // 
            this.refreshTimer.Enabled = true;
            this.refreshTimer.Interval = 500;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.downloadButton);
            this.flowLayoutPanel1.Controls.Add(this.uploadButton);
            this.flowLayoutPanel1.Controls.Add(this.searchButton);
            this.flowLayoutPanel1.Controls.Add(this.deleteButton);
            this.flowLayoutPanel1.Controls.Add(this.playButton);
            this.flowLayoutPanel1.Controls.Add(this.stopButton);
            this.flowLayoutPanel1.Controls.Add(this.settingsBtn);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // downloadButton
            // 
            resources.ApplyResources(this.downloadButton, "downloadButton");
            this.downloadButton.Image = global::TranferManager.Properties.Resources.icon48_down;
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.ButtonClick += new System.EventHandler(this.downloadButton_ButtonClick);
            // 
            // uploadButton
            // 
            resources.ApplyResources(this.uploadButton, "uploadButton");
            this.uploadButton.Image = global::TranferManager.Properties.Resources.icon48_up;
            this.uploadButton.Name = "uploadButton";
            this.uploadButton.ButtonClick += new System.EventHandler(this.uploadButton_ButtonClick);
            // 
            // searchButton
            // 
            resources.ApplyResources(this.searchButton, "searchButton");
            this.searchButton.Image = global::TranferManager.Properties.Resources.icon48_find;
            this.searchButton.Name = "searchButton";
            this.searchButton.ButtonClick += new System.EventHandler(this.searchButton_ButtonClick);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Image = global::TranferManager.Properties.Resources.icon48_del2;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.ButtonClick += new System.EventHandler(this.deleteButton_ButtonClick);
            // 
            // playButton
            // 
            resources.ApplyResources(this.playButton, "playButton");
            this.playButton.Image = global::TranferManager.Properties.Resources.icon48_play;
            this.playButton.Name = "playButton";
            this.playButton.ButtonClick += new System.EventHandler(this.playButton_ButtonClick);
            // 
            // stopButton
            // 
            resources.ApplyResources(this.stopButton, "stopButton");
            this.stopButton.Image = global::TranferManager.Properties.Resources.icon48_pause;
            this.stopButton.Name = "stopButton";
            this.stopButton.ButtonClick += new System.EventHandler(this.stopButton_ButtonClick);
            // 
            // settingsBtn
            // 
            resources.ApplyResources(this.settingsBtn, "settingsBtn");
            this.settingsBtn.Image = global::TranferManager.Properties.Resources.icon48_set;
            this.settingsBtn.Name = "settingsBtn";
            this.settingsBtn.ButtonClick += new System.EventHandler(this.settingsBtn_ButtonClick);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::TranferManager.Properties.Resources.logo;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // creditLabel
            // 
            resources.ApplyResources(this.creditLabel, "creditLabel");
            this.creditLabel.Name = "creditLabel";
            this.creditLabel.Click += new System.EventHandler(this.creditLabel_Click);
            // 
            // creditTimer
            // 
            this.creditTimer.Enabled = true;
            this.creditTimer.Interval = 3000;
            this.creditTimer.Tick += new System.EventHandler(this.creditTimer_Tick);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.creditLabel);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.actionAfterCombo);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // actionAfterCombo
            // 
            this.actionAfterCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.actionAfterCombo.FormattingEnabled = true;
            this.actionAfterCombo.Items.AddRange(new object[] {
            resources.GetString("actionAfterCombo.Items"),
            resources.GetString("actionAfterCombo.Items1"),
            resources.GetString("actionAfterCombo.Items2")});
            resources.ApplyResources(this.actionAfterCombo, "actionAfterCombo");
            this.actionAfterCombo.Name = "actionAfterCombo";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.notifyContextMenu;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // plannerTimer
            // 
            this.plannerTimer.Enabled = true;
            this.plannerTimer.Interval = 200;
            this.plannerTimer.Tick += new System.EventHandler(this.plannerTimer_Tick);
            // 
            // totalStats
            // 
            resources.ApplyResources(this.totalStats, "totalStats");
            this.totalStats.Name = "totalStats";
            // 
            // fileStats
            // 
            resources.ApplyResources(this.fileStats, "fileStats");
            this.fileStats.Name = "fileStats";
            // 
            // transfersGrid
            // 
            resources.ApplyResources(this.transfersGrid, "transfersGrid");
            this.transfersGrid.Name = "transfersGrid";
            this.transfersGrid.SelectionChanged += new System.EventHandler(this.transfersGrid_SelectionChanged);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.transfersGrid);
            this.Controls.Add(this.totalStats);
            this.Controls.Add(this.fileStats);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.pictureBox1);
            this.DoubleBuffered = true;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.notifyContextMenu.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer refreshTimer;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private MainButton downloadButton;
        private MainButton deleteButton;
        private MainButton stopButton;
        private MainButton playButton;
        private MainButton uploadButton;
        private MainButton settingsBtn;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label creditLabel;
        private System.Windows.Forms.Timer creditTimer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox actionAfterCombo;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip notifyContextMenu;
        private System.Windows.Forms.ToolStripMenuItem showMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private MainButton searchButton;
        private System.Windows.Forms.Timer plannerTimer;
        private TranferManager.UI.ProgressFileControl fileStats;
        private TranferManager.UI.ProgressTotalControl totalStats;
        private TranferManager.UI.TransfersGrid transfersGrid;
    }
}
