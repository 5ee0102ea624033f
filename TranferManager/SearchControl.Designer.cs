namespace TranferManager
{
	partial class SearchControl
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			this.searchBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.fileTypeBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.minSizeBox = new System.Windows.Forms.NumericUpDown();
			this.newestFirstCheckBox = new System.Windows.Forms.CheckBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.grid = new System.Windows.Forms.DataGridView();
			this.fileNameCol = new System.Windows.Forms.DataGridViewLinkColumn();
			this.descriptionCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.sizeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.isSelectedCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.minSizeBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// searchBox
			// 
			this.searchBox.AcceptsReturn = true;
			resources.ApplyResources(this.searchBox, "searchBox");
			this.searchBox.Name = "searchBox";
			this.searchBox.Enter += new System.EventHandler(this.FocusedCtrlChanged);
			this.searchBox.Leave += new System.EventHandler(this.FocusedCtrlChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// fileTypeBox
			// 
			this.fileTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fileTypeBox.FormattingEnabled = true;
			this.fileTypeBox.Items.AddRange(new object[] {
            resources.GetString("fileTypeBox.Items"),
            resources.GetString("fileTypeBox.Items1"),
            resources.GetString("fileTypeBox.Items2"),
            resources.GetString("fileTypeBox.Items3"),
            resources.GetString("fileTypeBox.Items4"),
            resources.GetString("fileTypeBox.Items5"),
            resources.GetString("fileTypeBox.Items6"),
            resources.GetString("fileTypeBox.Items7"),
            resources.GetString("fileTypeBox.Items8"),
            resources.GetString("fileTypeBox.Items9"),
            resources.GetString("fileTypeBox.Items10"),
            resources.GetString("fileTypeBox.Items11"),
            resources.GetString("fileTypeBox.Items12"),
            resources.GetString("fileTypeBox.Items13")});
			resources.ApplyResources(this.fileTypeBox, "fileTypeBox");
			this.fileTypeBox.Name = "fileTypeBox";
			this.fileTypeBox.Enter += new System.EventHandler(this.FocusedCtrlChanged);
			this.fileTypeBox.Leave += new System.EventHandler(this.FocusedCtrlChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// minSizeBox
			// 
			resources.ApplyResources(this.minSizeBox, "minSizeBox");
			this.minSizeBox.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
			this.minSizeBox.Name = "minSizeBox";
			this.minSizeBox.Enter += new System.EventHandler(this.FocusedCtrlChanged);
			this.minSizeBox.Leave += new System.EventHandler(this.FocusedCtrlChanged);
			// 
			// newestFirstCheckBox
			// 
			resources.ApplyResources(this.newestFirstCheckBox, "newestFirstCheckBox");
			this.newestFirstCheckBox.Name = "newestFirstCheckBox";
			this.newestFirstCheckBox.UseVisualStyleBackColor = true;
			this.newestFirstCheckBox.Enter += new System.EventHandler(this.FocusedCtrlChanged);
			this.newestFirstCheckBox.Leave += new System.EventHandler(this.FocusedCtrlChanged);
			// 
			// searchButton
			// 
			resources.ApplyResources(this.searchButton, "searchButton");
			this.searchButton.Name = "searchButton";
			this.searchButton.UseVisualStyleBackColor = true;
			this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
			this.searchButton.Enter += new System.EventHandler(this.FocusedCtrlChanged);
			this.searchButton.Leave += new System.EventHandler(this.FocusedCtrlChanged);
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.AllowUserToOrderColumns = true;
			this.grid.AllowUserToResizeRows = false;
			resources.ApplyResources(this.grid, "grid");
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.grid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fileNameCol,
            this.descriptionCol,
            this.sizeCol,
            this.isSelectedCol});
			this.grid.MultiSelect = false;
			this.grid.Name = "grid";
			this.grid.RowHeadersVisible = false;
			this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.grid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellContentClick);
			this.grid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.grid_CellPainting);
			this.grid.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.grid_CellValidating);
			this.grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
			this.grid.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
			this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
			// 
			// fileNameCol
			// 
			this.fileNameCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.fileNameCol.DataPropertyName = "FileName";
			resources.ApplyResources(this.fileNameCol, "fileNameCol");
			this.fileNameCol.Name = "fileNameCol";
			this.fileNameCol.ReadOnly = true;
			// 
			// descriptionCol
			// 
			this.descriptionCol.DataPropertyName = "Description";
			resources.ApplyResources(this.descriptionCol, "descriptionCol");
			this.descriptionCol.Name = "descriptionCol";
			this.descriptionCol.ReadOnly = true;
			// 
			// sizeCol
			// 
			this.sizeCol.DataPropertyName = "SizeString";
			resources.ApplyResources(this.sizeCol, "sizeCol");
			this.sizeCol.Name = "sizeCol";
			this.sizeCol.ReadOnly = true;
			// 
			// isSelectedCol
			// 
			this.isSelectedCol.DataPropertyName = "IsSelected";
			resources.ApplyResources(this.isSelectedCol, "isSelectedCol");
			this.isSelectedCol.Name = "isSelectedCol";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// SearchControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grid);
			this.Controls.Add(this.searchButton);
			this.Controls.Add(this.newestFirstCheckBox);
			this.Controls.Add(this.minSizeBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.fileTypeBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.searchBox);
			this.MinimumSize = new System.Drawing.Size(544, 172);
			this.Name = "SearchControl";
			((System.ComponentModel.ISupportInitialize)(this.minSizeBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox searchBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox fileTypeBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown minSizeBox;
		private System.Windows.Forms.CheckBox newestFirstCheckBox;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.DataGridView grid;
		private System.Windows.Forms.DataGridViewLinkColumn fileNameCol;
		private System.Windows.Forms.DataGridViewTextBoxColumn descriptionCol;
		private System.Windows.Forms.DataGridViewTextBoxColumn sizeCol;
		private System.Windows.Forms.DataGridViewCheckBoxColumn isSelectedCol;
		private System.Windows.Forms.Timer timer1;
	}
}
