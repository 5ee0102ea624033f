/*
 * Shows a manager's transfers in a WinForms grid. Each transfer is wrapped in a TrShadow that
 * caches formatted strings, and the grid binds to these through an AdvancedList. The constructor
 * builds that list and turns the state and file text columns into icon-plus-text columns. It then
 * restores the saved column layout. Init must run before the context menu's run, stop and remove
 * items or RefreshControls are used, because the controller and the add/remove subscriptions are
 * created only there. selectedTransfers is rebuilt from the grid on every selection change and is
 * read by the menus, the keyboard shortcuts and the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using TransferLibrary;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace TranferManager.UI
{
	public partial class TransfersGrid : LocalizedControl
	{
		/// <summary>
		/// Returns the current array itself; a caller holding it keeps that selection even after
		/// the grid's selection changes.
		/// </summary>
		public TransferLibrary.Interfaces.ITransfer[] SelectedTransfers
		{
			get { return selectedTransfers; }
		}
		/// <summary>
		/// Raised after selectedTransfers has been rebuilt, so handlers see the new selection.
		/// </summary>
		public event EventHandler SelectionChanged;
		ITransfer[] selectedTransfers;
		public TransfersController Controller
		{
			get { return controller; }
		}
		TransfersController controller;
		/// <summary>
		/// Bound list of shadows; the second constructor argument builds a TrShadow with no
		/// transfer.
		/// </summary>
		readonly AdvancedList<TrShadow> list;


		public TransfersGrid()
		{
			InitializeComponent();

			// Starts empty, so handlers and the controller can read it before anything is
			// selected.
			selectedTransfers = new ITransfer[] { };
			list = new AdvancedList<TrShadow>(new TrShadow[0], () => new TrShadow(null));

			// Each priority item sets a value from 2 down to -2 on every selected transfer,
			// reading selectedTransfers at click time.
			gridCtxMenuItemH2.Click += (s, e) => selectedTransfers.ForEach(t => t.Priority = 2);
			gridCtxMenuItemH1.Click += (s, e) => selectedTransfers.ForEach(t => t.Priority = 1);
			gridCtxMenuItem0.Click += (s, e) => selectedTransfers.ForEach(t => t.Priority = 0);
			gridCtxMenuItemL1.Click += (s, e) => selectedTransfers.ForEach(t => t.Priority = -1);
			gridCtxMenuItemL2.Click += (s, e) => selectedTransfers.ForEach(t => t.Priority = -2);

			// Icon columns are built before the grid is bound, and each one registers a computed
			// image field on list.
			AddColumnIcon(stateCol, tr =>
			{
				switch (tr.DesiredState)
				{
					case FileTransferDesiredState.Run: return Properties.Resources.tr_run;
					case FileTransferDesiredState.Stop: return Properties.Resources.tr_stop;
					case FileTransferDesiredState.Completed: return Properties.Resources.tr_done;
					default: return null;
				}
			});
			AddColumnIcon(FileColumn, tr =>
			{
				switch (tr.Type)
				{
					case FileTransferType.Download: return Properties.Resources.tr_download;
					case FileTransferType.Upload: return Properties.Resources.tr_upload;
					default: return null;
				}
			});

			// Only the designer columns and the icon columns appear, not every public property of
			// the shadow.
			grid.AutoGenerateColumns = false;
			grid.DataSource = list;

			// With no saved layout, the designer's order and widths stay.
			var configLayout = ConfigStore.Get().MainGridColumnsPosition;
			if (configLayout != null)
			{
				SetGridColumnWidths(configLayout);
			}

			// Built after the layout is restored, so the menu's order and check marks match the
			// restored columns.
			RefreshColumnSelector();

			// The column menu is rebuilt from the columns' current header text whenever the
			// localizer changes.
			Localizer.InstanceChanged += (s, e) =>
			{
				grid.Refresh();
				RefreshColumnSelector();
			};
		}

		public void Init(IManager manager)
		{
			// The controller gets a lambda rather than the array, so it always reads the latest
			// selection.
			controller = new TransfersController(manager, () => selectedTransfers);

			manager.TransferAdded += (s, e) => AddTransferRow(e.Transfer);

			// Manager events may arrive off the UI thread, so removal is marshalled with Invoke
			// before touching the bound list. The selection is read again once the row is gone.
			manager.TransferRemoved += (s, e) => Invoke(new Action(() =>
			{
				list.Remove(list.FirstOrDefault(r => r.Component.Transfer == e.Transfer));
				grid_SelectionChanged(grid, EventArgs.Empty);
			}));
		}

		public void RefreshColumnSelector()
		{
			columnSelectCtxMenu.Items.Clear();
			// Items follow the on-screen DisplayIndex order, not the collection order.
			foreach (DataGridViewColumn col in grid.Columns.OfType<DataGridViewColumn>().OrderBy(c => c.DisplayIndex))
			{
				var item = new ToolStripMenuItem(col.HeaderText)
				{
					Enabled = col.Name != FileColumn.Name,
					Checked = col.Visible,
				};

				columnSelectCtxMenu.Items.Add(item);
				
				var col1 = col;
				// Each item flips its own check mark and its column's visibility together, keeping
				// them in step.
				item.Click += (s, e) =>
				{
					item.Checked = !item.Checked;
					col1.Visible = item.Checked;
				};
			}
		}

		void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// A grid error in a row stops that row's transfer with the exception, and the grid is
			// kept from throwing it.
			var transfer = GetRowData(grid.Rows[e.RowIndex]);
			transfer.StopOnError(e.Exception);
			e.ThrowException = false;
		}

		void gridContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The priority item only opens its submenu, so the menu stays open.
			if (e.ClickedItem == gridCtxMenuItemPriority) return;

			gridContextMenu.Close();

			if (e.ClickedItem == gridCtxMenuItemRun)
			{
				controller.Run();
			}
			else if (e.ClickedItem == gridCtxMenuItemStop)
			{
				controller.Stop();
			}
			else if (e.ClickedItem == gridCtxMenuItemRemove)
			{
				controller.Delete();
			}
			else if (e.ClickedItem == gridCtxMenuItemShowURL)
			{
				// The Show URL and Open items are made visible in grid_MouseClick only when
				// exactly one transfer is selected. Show URL also requires an upload, so index 0
				// and the cast hold when either item is clicked.
				ShowURL((ITransferUpload)selectedTransfers[0]);
			}
			else if (e.ClickedItem == gridCtxMenuItemOpen)
			{
				OpenFile(selectedTransfers[0]);
			}

		}

		void grid_MouseClick(object sender, MouseEventArgs e)
		{
			// A right-click on a column header opens the column chooser; clicks on cells are
			// handled below.
			var info = grid.HitTest(e.X, e.Y);
			if (info.Type == DataGridViewHitTestType.ColumnHeader && e.Button == MouseButtons.Right)
			{
				columnSelectCtxMenu.Show(grid, new Point(e.X, e.Y));
			}
			else if (info.Type == DataGridViewHitTestType.Cell && info.ColumnIndex >= 0 && info.RowIndex >= 0)
			{
				var row = grid.Rows[info.RowIndex];
				var transfer = GetRowData(row);

				if (e.Button == MouseButtons.Right)
				{
					// Right-clicking an unselected row replaces the selection with that row, while
					// right-clicking a selected row keeps a multi-row selection. Setting Selected
					// raises SelectionChanged, which rebuilds selectedTransfers before it is read
					// below.
					if (!row.Selected)
					{
						grid.ClearSelection();
						row.Selected = true;
					}
					// With two rows selected, uniTransfer is null and both Show URL and Open stay
					// hidden.
					var uniTransfer = (selectedTransfers.Length == 1) ? selectedTransfers[0] : null;
					gridCtxMenuItemShowURL.Visible = uniTransfer != null && uniTransfer.Type == FileTransferType.Upload && uniTransfer.DesiredState == FileTransferDesiredState.Completed;
					gridCtxMenuItemOpen.Visible = uniTransfer != null && ((uniTransfer.Type == FileTransferType.Download && uniTransfer.DesiredState == FileTransferDesiredState.Completed) || uniTransfer.Type == FileTransferType.Upload);
					// Several marks can be checked at once: a selection with priorities 1 and -2
					// checks both H1 and L2.
					gridCtxMenuItemH2.Checked = selectedTransfers.Any(t => t.Priority == 2);
					gridCtxMenuItemH1.Checked = selectedTransfers.Any(t => t.Priority == 1);
					gridCtxMenuItem0.Checked = selectedTransfers.Any(t => t.Priority == 0);
					gridCtxMenuItemL1.Checked = selectedTransfers.Any(t => t.Priority == -1);
					gridCtxMenuItemL2.Checked = selectedTransfers.Any(t => t.Priority == -2);

					gridContextMenu.Show(grid, new Point(e.X, e.Y));
				}
				else if (grid.Columns[info.ColumnIndex].Name == stateCol.Name)
				{
					var act = GetViewActionFor(transfer);
					if (act != null)
					{
						act();
					}
				}
			}
		}
		public void SaveGridSetup(ConfigStore config)
		{
			// Only assigns the layout to config; storing it is left to the caller.
			config.MainGridColumnsPosition = GetGridColumnWidths();
		}
		public void RefreshControls()
		{
			gridCtxMenuItemRun.Enabled = controller.CanRun();
			gridCtxMenuItemStop.Enabled = controller.CanStop();
			gridCtxMenuItemRemove.Enabled = controller.CanDelete();
		}
		public void RefreshData()
		{
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				DataGridViewRow row = grid.Rows[i];
				DataGridViewCell stateCell = row.Cells[stateCol.Name];

				// GetViewActionFor runs for every row on each refresh.
				bool isUnderAction = GetViewActionFor(GetRowData(row)) != null;
				// The state cell is underlined when clicking it would do something, matching the
				// hand cursor set in grid_CellMouseEnter. A new font is made only when that changes.
				var fontStyle = isUnderAction ? FontStyle.Underline : FontStyle.Regular;
				if (stateCell.Style.Font == null || stateCell.Style.Font.Style != fontStyle)
					stateCell.Style.Font = new Font(grid.DefaultCellStyle.Font, fontStyle);
			}
			// A refresh can end a transfer's retry countdown and so take its row away.
			list.ToArray().ForEach(r => r.Component.Refresh());
		}
		private ColumnPosition[] GetGridColumnWidths()
		{
			// A hidden column's width is saved negated, so a hidden 80-pixel column is stored as
			// -80. SetGridColumnWidths reads the sign back as visibility.
			return grid.Columns.OfType<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => new ColumnPosition() { Name = c.Name, Width = c.Visible ? c.Width : -c.Width }).ToArray();
		}
		void grid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			// Only the state column shows the hand cursor; leaving any cell resets it.
			if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && grid.Columns[e.ColumnIndex].Name == stateCol.Name)
			{
				var transfer = GetRowData(grid.Rows[e.RowIndex]);
				if (GetViewActionFor(transfer) != null)
				{
					grid.Cursor = Cursors.Hand;
				}
			}
		}
		void grid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			grid.Cursor = Cursors.Default;
		}
		void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
			{
				var transfer = GetRowData(grid.Rows[e.RowIndex]);
				var act = GetViewActionFor(transfer);
				if (act != null)
				{
					act();
				}
			}
		}
		void grid_SelectionChanged(object sender, EventArgs e)
		{
			// Rebuilt from the grid on every change; the array is replaced, not mutated, so
			// earlier references keep the old selection.
			// Skips a row whose item is already gone: Mono changes the selection while a removal
			// is still being passed to the grid, and a throw here would stop the grid dropping the row.
			selectedTransfers = grid.SelectedRows.OfType<DataGridViewRow>().Where(r => r.DataBoundItem != null).Select(r => GetRowData(r)).ToArray();

			// Copied to a local first, so a handler removed between the check and the call cannot
			// leave a null delegate to invoke.
			var sch = SelectionChanged;
			if (sch != null) sch(this, EventArgs.Empty);
		}
		/// <summary>
		/// Chooses what clicking a row does. A recorded error comes first: a TransferException with
		/// DetailNeeded false gives no action, any other exception shows Program.Error, and an
		/// error with no exception shows its message and detail. Without an error, a completed
		/// download opens its file and a completed upload shows its link. Every other case returns
		/// null, which the cursor, underline and click handlers treat as no action.
		/// </summary>
		private Action GetViewActionFor(ITransfer transfer)
		{
			var err = transfer.GetLastError();
			if (err != null)
			{
				if (err.Exception != null)
				{
					var te = err.Exception as TransferLibrary.Managers.TransferException;
					if (te != null && !te.DetailNeeded) return null;
					else return () => Program.Error(err.Exception);
				}
				else return () => Program.ErrorWithDetail(err.Message, err.Detail);
			}
			else
			{
				switch (transfer.Type)
				{
					case FileTransferType.Download:
						// Example: a running download with no error returns null, so its state
						// cell is neither underlined nor clickable.
						if (transfer.DesiredState != FileTransferDesiredState.Completed) return null;
						return () => OpenFile(transfer);
					case FileTransferType.Upload:
						if (transfer.DesiredState != FileTransferDesiredState.Completed) return null;
						return () => ShowURL((ITransferUpload)transfer);
				}
			}
			return null;
		}
		private void ShowURL(ITransferUpload transfer)
		{
			UploadLink linkForm = new UploadLink();
			if (linkForm.PrepareURL(transfer))
			{
				linkForm.ShowDialog();
			}
		}
		private void OpenFile(ITransfer transfer)
		{
			// Nothing happens when the local file no longer exists.
			if (File.Exists(transfer.LocalPath))
			{
				Program.OpenURL(transfer.LocalPath);
			}
		}
		static ITransfer GetRowData(DataGridViewRow row)
		{
			// A row with no bound item would throw here, which is why grid_SelectionChanged
			// filters those rows first.
			return ((TrRow)row.DataBoundItem).Component.Transfer;
		}

		private void SetGridColumnWidths(ColumnPosition[] widths)
		{
			// The display index counts only the columns that are found. Saved names [A, X, B] with
			// no column X give A index 0 and B index 1, with no gap.
			int i = 0;
			foreach (var cw in widths)
			{
				var gc = grid.Columns[cw.Name];
				if (gc == null) continue;
				gc.DisplayIndex = i++;
				var width = cw.Width;
				gc.Visible = width > 0;
				gc.Width = width > 0 ? width : -width;
			}
		}
		#region Colum icons
		/// <summary>
		/// Replaces a text column with an image column that draws the icon and then the original
		/// text beside it.
		/// </summary>
		private void AddColumnIcon(DataGridViewTextBoxColumn col, Func<ITransfer, Image> getIcon)
		{
			var imgCol = new DataGridViewImageColumn(true);
			imgCol.HeaderText = col.HeaderText;
			imgCol.Width = col.Width;
			imgCol.DisplayIndex = col.DisplayIndex;
			imgCol.ImageLayout = DataGridViewImageCellLayout.Normal;
			imgCol.ValuesAreIcons = false;
			imgCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			// For example, StateText becomes StateText_Image, computed from the shadow's transfer
			// by getIcon.
			var propName = col.DataPropertyName + "_Image";
			imgCol.DataPropertyName = propName;
			list.AddComputedField(propName, sh => getIcon(sh.Transfer));

			// The replacement takes the removed column's name, so checks against stateCol.Name and
			// FileColumn.Name elsewhere still find it.
			grid.Columns.Remove(col);
			imgCol.Name = col.Name;
			grid.Columns.Add(imgCol);

			// The icon is already the formatted value; without this Mono's image cell passes the
			// Bitmap to Convert.ChangeType and throws while painting.
			grid.CellFormatting += (s, e) => { if (e.ColumnIndex == imgCol.Index && e.Value is Image) e.FormattingApplied = true; };

			// Descriptor for the original text property, used to fetch the text drawn after the
			// icon.
			var textDescriptor = list.GetDescriptor(col.DataPropertyName);

			grid.CellPainting += (s, e) =>
			{
				if (e.RowIndex >= 0 && e.ColumnIndex == imgCol.Index)
				{
					// Paints the cell's default parts, including the icon, before the text is
					// drawn over it.
					e.Paint(e.ClipBounds, e.PaintParts);

					var rowObj = grid.Rows[e.RowIndex].DataBoundItem;
					var textObj = textDescriptor.GetValue(rowObj);
					var text = textObj.TryGet(v => v.ToString(), null);
					if (text == null) text = "n/a";

					if (text != null)
					{
						var img = (Image)e.Value;
						var imgWidth = img == null ? 0 : img.Width;
						var style = e.CellStyle;
						var selected = (e.State & DataGridViewElementStates.Selected) != 0;

						// The text box starts after the icon. A 16-pixel icon in a cell at X=100
						// that is 120 wide gives text from X=116, 104 pixels wide.
						TextRenderer.DrawText(e.Graphics, text, style.Font,
							new Rectangle(imgWidth + e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - imgWidth, e.CellBounds.Height),
							selected ? style.SelectionForeColor : style.ForeColor,
							TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
					}

					// Stops the grid from painting the cell again over the custom text.
					e.Handled = true;
				}
			};
		}
		#endregion

		public void AddTransferRow(ITransfer transfer)
		{
			var row = new TrRow(list, transfer, true);
			list.Add(row);
			// The shadow's texts start null, so this first Refresh fills them and raises the
			// change for the new row.
			row.Component.Refresh();
		}

		private void grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.I && e.Modifiers == Keys.Control)
			{
				InfoForm.Show(string.Join("\r\n\r\n", selectedTransfers.Select(t => t.ToString())));
			}
			if (e.KeyCode == Keys.Space)
			{
				// Runs the selection only if every selected transfer is stopped, otherwise stops
				// them all. One running and one stopped transfer both end up stopped, and an empty
				// selection changes nothing.
				var run = selectedTransfers.All(t => t.DesiredState == FileTransferDesiredState.Stop);
				selectedTransfers.ForEach(t => t.DesiredState = run ? FileTransferDesiredState.Run : FileTransferDesiredState.Stop);
			}
		}
		#region Helpers
		/// <summary>
		/// Caches display strings for one transfer so the grid binds to plain properties that
		/// change only on Refresh.
		/// </summary>
		public class TrShadow
		{
			public event PropertyChangedEventHandler PropertyChanged;

			public ITransfer Transfer { get; private set; }
			public string FileName { get; private set; }
			public string TotalBytesText { get; private set; }
			public string PercentTransferred { get; private set; }
			public string LengthText { get; private set; }
			public string TotalSpeedText { get; private set; }
			public string TypeText { get; private set; }
			public string EstRemainTime { get; private set; }
			public string StateText { get; private set; }

			public TrShadow(ITransfer transfer)
			{
				this.Transfer = transfer;
			}

			public void Refresh()
			{
				var tr = Transfer;
				bool changed = false;

				SetValue(ref changed, v => FileName == v, v => FileName = v, Path.GetFileName(tr.LocalPath));
				SetValue(ref changed, v => TotalBytesText == v, v => TotalBytesText = v, Localizer.Instance.FormatBytes(tr.BytesCompleted));
				// Empty when the total is unknown or zero, which avoids dividing by zero. 250 of
				// 1000 bytes gives 100*250/1000 = 25 and then %.
				SetValue(ref changed, v => PercentTransferred == v, v => PercentTransferred = v, (tr.BytesTotal.HasValue && tr.BytesTotal.Value > 0) ? (100 * tr.BytesCompleted / tr.BytesTotal.Value + "%") : "");
				SetValue(ref changed, v => LengthText == v, v => LengthText = v, tr.BytesTotal.TryGet(l => Localizer.Instance.FormatBytes(l), ""));
				var tsp = tr.TotalSpeed;
				SetValue(ref changed, v => TotalSpeedText == v, v => TotalSpeedText = v, tsp > 0 ? Localizer.Instance.FormatBytes(tsp) + "/s" : "");
				SetValue(ref changed, v => TypeText == v, v => TypeText = v, tr.Type == FileTransferType.Download ? "Download" : tr.Type == FileTransferType.Upload ? "Upload" : "?");
				// Filled only while the desired state is Run; a missing estimate is shown as zero
				// time.
				SetValue(ref changed, v => EstRemainTime == v, v => EstRemainTime = v, tr.DesiredState == FileTransferDesiredState.Run ? Localizer.Instance.FormatTime(tr.EstimateRemainingTime() ?? TimeSpan.Zero) : "");
				SetValue(ref changed, v => StateText == v, v => StateText = v, tr.GetProgress().State);

				// One notification named FileName is raised whatever changed, and TrRow forwards
				// it to the list.
				if (changed && PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("FileName"));
				}
			}

			/// <summary>
			/// Writes the value and sets changed only when equals reports a difference; it never
			/// resets changed to false.
			/// </summary>
			public void SetValue<T>(ref bool changed, Func<T, bool> equals, Action<T> setter, T value)
			{
				if (!equals(value))
				{
					setter(value);
					changed = true;
				}
			}
		}
		private partial class TrRow : AdvancedRow<TrShadow>
		{
			/// <summary>
			/// Forwards the shadow's change to the row's own listeners, then tells the list that
			/// this row changed.
			/// </summary>
			protected override void SetupRow(AdvancedList<TrShadow> list)
			{
				Component.PropertyChanged += (s, e) =>
				{
					InvokePropertyChanged(e);
					list.NotifyPropertyChanged(this);
				};
			}
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out eight read-only text columns bound to TrShadow properties through
		/// DataPropertyName, builds both context menus and wires the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransfersGrid));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.grid = new System.Windows.Forms.DataGridView();
			this.FileColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.trTypeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.TransferredPercent = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.estTimeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.stateCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnSelectCtxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.gridContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.gridCtxMenuItemShowURL = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemRun = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemStop = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemPriority = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemH2 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemH1 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItem0 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemL1 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemL2 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridCtxMenuItemRemove = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.gridContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// grid
			// 
			resources.ApplyResources(this.grid, "grid");
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.AllowUserToOrderColumns = true;
			this.grid.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.grid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.FileColumn,
			this.trTypeCol,
			this.Column2,
			this.TransferredPercent,
			this.Column3,
			this.Column1,
			this.estTimeCol,
			this.stateCol});
			this.grid.Name = "grid";
			this.grid.ReadOnly = true;
			this.grid.RowHeadersVisible = false;
			this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.grid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellDoubleClick);
			this.grid.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellMouseEnter);
			this.grid.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellMouseLeave);
			this.grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grid_DataError);
			this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
			this.grid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid_KeyDown);
			this.grid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.grid_MouseClick);
			// 
			// FileColumn
			// 
			this.FileColumn.DataPropertyName = "FileName";
			resources.ApplyResources(this.FileColumn, "FileColumn");
			this.FileColumn.Name = "FileColumn";
			this.FileColumn.ReadOnly = true;
			// 
			// trTypeCol
			// 
			this.trTypeCol.DataPropertyName = "TypeText";
			resources.ApplyResources(this.trTypeCol, "trTypeCol");
			this.trTypeCol.Name = "trTypeCol";
			this.trTypeCol.ReadOnly = true;
			// 
			// Column2
			// 
			this.Column2.DataPropertyName = "TotalBytesText";
			resources.ApplyResources(this.Column2, "Column2");
			this.Column2.Name = "Column2";
			this.Column2.ReadOnly = true;
			// 
			// TransferredPercent
			// 
			this.TransferredPercent.DataPropertyName = "PercentTransferred";
			resources.ApplyResources(this.TransferredPercent, "TransferredPercent");
			this.TransferredPercent.Name = "TransferredPercent";
			this.TransferredPercent.ReadOnly = true;
			// 
			// Column3
			// 
			this.Column3.DataPropertyName = "LengthText";
			resources.ApplyResources(this.Column3, "Column3");
			this.Column3.Name = "Column3";
			this.Column3.ReadOnly = true;
			// 
			// Column1
			// 
			this.Column1.DataPropertyName = "TotalSpeedText";
			resources.ApplyResources(this.Column1, "Column1");
			this.Column1.Name = "Column1";
			this.Column1.ReadOnly = true;
			// 
			// estTimeCol
			// 
			this.estTimeCol.DataPropertyName = "EstRemainTime";
			resources.ApplyResources(this.estTimeCol, "estTimeCol");
			this.estTimeCol.Name = "estTimeCol";
			this.estTimeCol.ReadOnly = true;
			// 
			// stateCol
			// 
			this.stateCol.DataPropertyName = "StateText";
			resources.ApplyResources(this.stateCol, "stateCol");
			this.stateCol.Name = "stateCol";
			this.stateCol.ReadOnly = true;
			// 
			// columnSelectCtxMenu
			// 
			resources.ApplyResources(this.columnSelectCtxMenu, "columnSelectCtxMenu");
			this.columnSelectCtxMenu.Name = "notifyContextMenu";
			// 
			// gridContextMenu
			// 
			resources.ApplyResources(this.gridContextMenu, "gridContextMenu");
			this.gridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.gridCtxMenuItemShowURL,
			this.gridCtxMenuItemOpen,
			this.gridCtxMenuItemRun,
			this.gridCtxMenuItemStop,
			this.gridCtxMenuItemPriority,
			this.gridCtxMenuItemRemove});
			this.gridContextMenu.Name = "notifyContextMenu";
			this.gridContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.gridContextMenu_ItemClicked);
			// 
			// gridCtxMenuItemShowURL
			// 
			resources.ApplyResources(this.gridCtxMenuItemShowURL, "gridCtxMenuItemShowURL");
			this.gridCtxMenuItemShowURL.Name = "gridCtxMenuItemShowURL";
			// 
			// gridCtxMenuItemOpen
			// 
			resources.ApplyResources(this.gridCtxMenuItemOpen, "gridCtxMenuItemOpen");
			this.gridCtxMenuItemOpen.Name = "gridCtxMenuItemOpen";
			// 
			// gridCtxMenuItemRun
			// 
			resources.ApplyResources(this.gridCtxMenuItemRun, "gridCtxMenuItemRun");
			this.gridCtxMenuItemRun.Name = "gridCtxMenuItemRun";
			// 
			// gridCtxMenuItemStop
			// 
			resources.ApplyResources(this.gridCtxMenuItemStop, "gridCtxMenuItemStop");
			this.gridCtxMenuItemStop.Name = "gridCtxMenuItemStop";
			// 
			// gridCtxMenuItemPriority
			// 
			resources.ApplyResources(this.gridCtxMenuItemPriority, "gridCtxMenuItemPriority");
			this.gridCtxMenuItemPriority.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.gridCtxMenuItemH2,
			this.gridCtxMenuItemH1,
			this.gridCtxMenuItem0,
			this.gridCtxMenuItemL1,
			this.gridCtxMenuItemL2});
			this.gridCtxMenuItemPriority.Name = "gridCtxMenuItemPriority";
			// 
			// gridCtxMenuItemH2
			// 
			resources.ApplyResources(this.gridCtxMenuItemH2, "gridCtxMenuItemH2");
			this.gridCtxMenuItemH2.Name = "gridCtxMenuItemH2";
			// 
			// gridCtxMenuItemH1
			// 
			resources.ApplyResources(this.gridCtxMenuItemH1, "gridCtxMenuItemH1");
			this.gridCtxMenuItemH1.Name = "gridCtxMenuItemH1";
			// 
			// gridCtxMenuItem0
			// 
			resources.ApplyResources(this.gridCtxMenuItem0, "gridCtxMenuItem0");
			this.gridCtxMenuItem0.Name = "gridCtxMenuItem0";
			// 
			// gridCtxMenuItemL1
			// 
			resources.ApplyResources(this.gridCtxMenuItemL1, "gridCtxMenuItemL1");
			this.gridCtxMenuItemL1.Name = "gridCtxMenuItemL1";
			// 
			// gridCtxMenuItemL2
			// 
			resources.ApplyResources(this.gridCtxMenuItemL2, "gridCtxMenuItemL2");
			this.gridCtxMenuItemL2.Name = "gridCtxMenuItemL2";
			// 
			// gridCtxMenuItemRemove
			// 
			resources.ApplyResources(this.gridCtxMenuItemRemove, "gridCtxMenuItemRemove");
			this.gridCtxMenuItemRemove.Name = "gridCtxMenuItemRemove";
			// 
			// TransfersGrid
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grid);
			this.Name = "TransfersGrid";
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.gridContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// stateCol and FileColumn keep referring to the text columns that AddColumnIcon takes out
		/// of the grid; later code uses only their Name.
		/// </summary>
		private System.Windows.Forms.DataGridView grid;
		private System.Windows.Forms.ContextMenuStrip columnSelectCtxMenu;
		private System.Windows.Forms.ContextMenuStrip gridContextMenu;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemShowURL;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemOpen;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemRun;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemStop;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemPriority;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemH2;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemH1;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItem0;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemL1;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemL2;
		private System.Windows.Forms.ToolStripMenuItem gridCtxMenuItemRemove;
		private System.Windows.Forms.DataGridViewTextBoxColumn FileColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn trTypeCol;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
		private System.Windows.Forms.DataGridViewTextBoxColumn TransferredPercent;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
		private System.Windows.Forms.DataGridViewTextBoxColumn estTimeCol;
		private System.Windows.Forms.DataGridViewTextBoxColumn stateCol;

		#endregion
	}
}
