/*
 * Shows server search results in a grid that loads them page by page. A search button click
 * replaces the query and asks for page 1. Each reply comes back through Query_DataArrived onto the
 * UI thread, sizes the row array to the reported total and copies its rows into place. A timer
 * then asks for the page of the first visible row that is still empty, so pages arrive as the user
 * scrolls. Ticked rows are returned by GetSelection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TransferLibrary;
using TranferManager.Properties;

namespace TranferManager
{
	public partial class SearchControl : UserControl
	{
		/// <summary>
		/// Rows per page: page p fills rows from (p-1)*200 onward, so row 450 is requested as page
		/// 450/200+1 = 3.
		/// </summary>
		const int DataPageSize = 200;

		/// <summary>
		/// Only replies whose sender is this query are shown, so replies from earlier searches are
		/// dropped.
		/// </summary>
		SearchQuery lastQuery;

		/// <summary>
		/// Holds one slot per result the server reports; a null slot is a row not loaded yet, which
		/// the timer requests.
		/// </summary>
		SearchResult[] gridData;

		public event EventHandler SelectionChanged;

		int prevSelect;

		public SearchControl()
		{
			InitializeComponent();
			CleanGrid();
			fileTypeBox.SelectedIndex = 0;
		}

		void CleanGrid()
		{
			grid.AutoGenerateColumns = false;
			// An empty array gives the timer nothing to load and GetSelection nothing to return
			// until a reply sets the total.
			gridData = new SearchResult[0];
			grid.DataSource = gridData;
			SelectionChanged.Try(h => h(null, null));
		}

		private void searchButton_Click(object sender, EventArgs e)
		{
			CleanGrid();
			// Under Mono a number typed into the box may not be in its Value yet; the box takes its
			// text first, as Enter in it does.
			typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(minSizeBox, null);
			// Index 0 of the type list sends "---" instead of its text.
			lastQuery = new SearchQuery(searchBox.Text,
				fileTypeBox.SelectedIndex > 0 ? fileTypeBox.SelectedItem.ToString() : "---",
				(int)minSizeBox.Value, newestFirstCheckBox.Checked);
			lastQuery.DataArrived += Query_DataArrived;
			try
			{
				lastQuery.TryLoadData(1);
			}
			catch (Exception ex)
			{
				Program.Error(ex);
			}
			grid.Focus();
		}

		/// <summary>
		/// Polls the visible rows and requests the page of the first unloaded one, so pages load as
		/// the user scrolls. The first row is found by its Displayed state, since under Mono the
		/// user's scrolling leaves FirstDisplayedScrollingRowIndex at 0.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			int firstRow = Math.Max(0, grid.Rows.GetFirstRow(DataGridViewElementStates.Displayed));
			int rowCount = grid.DisplayedRowCount(true);
			for (int i = 0; i < rowCount; i++)
			{
				int r = firstRow + i;
				if (r >= gridData.Length)
					break;
				// Only one page is requested per tick. TryLoadData refuses while a request is
				// running or its delay has not passed, so the same row is retried on a later tick.
				if (gridData[r] == null)
				{
					try
					{
						lastQuery.TryLoadData(r / DataPageSize + 1);
					}
					catch (Exception ex)
					{
						Program.Error(ex);
						CleanGrid();
					}
					break;
				}
			}
		}

		void Query_DataArrived(object sender, DataArrivedEventArgs e)
		{
			// Invoke needs a window handle, and the reply may arrive off the UI thread. The check
			// is repeated inside because the control may be gone by the time the delegate runs.
			if (!IsHandleCreated)
				return;
			this.Invoke((Action)delegate
			{
				if (!IsHandleCreated || sender != lastQuery)
					return;
				if (e.ErrorText != null)
				{
					MessageBox.Show(e.ErrorText, Resources.ErrorLabel, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// A new total replaces the array, so rows loaded so far become null and the timer
				// fetches them again.
				if (e.TotalData.HasValue && gridData.Length != e.TotalData.Value)
				{
					gridData = new SearchResult[e.TotalData.Value];
					grid.DataSource = gridData;
					SelectionChanged.Try(h => h(null, null));
				}
				int firstRow = (e.PageFrom - 1) * DataPageSize;
				// Rows past the total are dropped: page 3 with 200 rows and a total of 450 starts
				// at row 400 and copies only 50 rows.
				int rowCount = firstRow + e.Data.Length > gridData.Length ?
					gridData.Length - firstRow : e.Data.Length;
				for (int i = 0; i < rowCount; i++)
				{
					gridData[firstRow + i] = e.Data[i];
				}
				grid.Refresh();
			});
		}

		public IEnumerable<SearchResult> GetSelection()
		{
			return gridData.Where(r => r != null && r.IsSelected);
		}

		public int GetTotalCount()
		{
			return gridData.Length;
		}

		private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0)
				return;
			DataGridViewRow row = grid.Rows[e.RowIndex];
			SearchResult data = row.DataBoundItem as SearchResult;
			if (data != null)
			{
				DataGridViewCellStyle ds = row.DefaultCellStyle;
				ds.Font = new Font(grid.DefaultCellStyle.Font,
					data.IsSelected ? FontStyle.Bold : FontStyle.Regular);
				ds.ForeColor = data.IsSelected ? Color.Green : grid.DefaultCellStyle.ForeColor;
				SelectionChanged.Try(h => h(null, null));
			}
		}

		private void grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
		}

		private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			// Commits a checkbox tick at once, so CellValueChanged fires without the user leaving
			// the cell.
			grid.EndEdit();
		}

		private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Mono raises no CurrentCellDirtyStateChanged, so the click commits a tick itself.
			if (e.ColumnIndex == isSelectedCol.Index)
				grid.EndEdit();
			if (e.ColumnIndex == fileNameCol.Index)
			{
				if (e.RowIndex < 0)
					return;
				DataGridViewRow row = grid.Rows[e.RowIndex];
				SearchResult data = row.DataBoundItem as SearchResult;
				if (data != null)
				{
					Program.OpenURL(data.Url);
				}
			}
		}

		private void grid_SelectionChanged(object sender, EventArgs e)
		{
		}

		public Button SearchButton
		{
			get
			{
				return searchButton;
			}
		}

		public bool IsSearchControl(Control ctrl)
		{
			return ctrl == searchBox || ctrl == fileTypeBox || ctrl == minSizeBox ||
				ctrl == newestFirstCheckBox || ctrl == searchButton;
		}

		private void grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (e.ColumnIndex != fileNameCol.Index || e.RowIndex < 0)
				return;
			DataGridViewRow row = grid.Rows[e.RowIndex];
			DataGridViewLinkCell nameCell = (DataGridViewLinkCell)row.Cells[fileNameCol.Index];
			// Link colors follow the row: the selection color when the row is highlighted, green
			// when it is ticked, and otherwise the column's own colors.
			bool sel = grid.SelectedRows.Contains(row);
			if (sel)
			{
				nameCell.ActiveLinkColor = grid.DefaultCellStyle.SelectionForeColor;
				nameCell.VisitedLinkColor = grid.DefaultCellStyle.SelectionForeColor;
				nameCell.LinkColor = grid.DefaultCellStyle.SelectionForeColor;
			}
			else
			{
				SearchResult data = row.DataBoundItem as SearchResult;
				if (data != null && data.IsSelected)
				{
					nameCell.ActiveLinkColor = Color.Green;
					nameCell.VisitedLinkColor = Color.Green;
					nameCell.LinkColor = Color.Green;
				}
				else
				{
					nameCell.ActiveLinkColor = fileNameCol.ActiveLinkColor;
					nameCell.VisitedLinkColor = fileNameCol.VisitedLinkColor;
					nameCell.LinkColor = fileNameCol.LinkColor;
				}
			}
		}

		public event EventHandler IsSearchControlFocusedChanged;

		bool isSearchControlFocused;

		public bool IsSearchControlFocused
		{
			get
			{
				return isSearchControlFocused;
			}
			set
			{
				isSearchControlFocused = value;
				// Raised on every set, even when the value is unchanged.
				IsSearchControlFocusedChanged.Try(h => h(null, null));
			}
		}

		private void FocusedCtrlChanged(object sender, EventArgs e)
		{
			IsSearchControlFocused = IsSearchControl(ActiveControl);
		}
	}
}
