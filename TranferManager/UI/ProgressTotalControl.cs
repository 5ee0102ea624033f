/*
 * Builds a two-column table of caption and value labels with a progress bar across its last row,
 * then fills it from the manager's transfers. Init stores the manager and refreshes once, and each
 * later RefreshData call recomputes every figure from scratch. RefreshData does nothing until Init
 * has run.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TranferManager.Properties;
using TransferLibrary;
using TransferLibrary.Interfaces;

namespace TranferManager.UI
{
	/// <summary>
	/// Totals of all transfers under the grid: how many run, bytes done of the known totals, and
	/// the summed speed.
	/// </summary>
	public class ProgressTotalControl : LocalizedControl
	{
		/// <summary>
		/// Static so the static AddRow can use it; each caption text is looked up as the label name
		/// plus ".Text".
		/// </summary>
		static readonly ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressTotalControl));
		IManager manager;
		readonly Label countValue;
		readonly Label bytesValue;
		readonly Label speedValue;
		readonly ProgressBar totalBar;

		public ProgressTotalControl()
		{
			// Rows 0 to 2 hold caption and value pairs and row 3 holds the bar; the first column
			// sizes to the widest caption and the second column takes the rest.
			var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, RowCount = 4 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			countValue = AddRow(table, 0, "transfersLabel");
			bytesValue = AddRow(table, 1, "transferredLabel");
			speedValue = AddRow(table, 2, "speedLabel");
			totalBar = new ProgressBar { Dock = DockStyle.Top, Height = 14, Maximum = 100 };
			table.Controls.Add(totalBar, 0, 3);
			table.SetColumnSpan(totalBar, 2);
			Controls.Add(table);
			Size = new Size(250, 90);
		}

		static Label AddRow(TableLayoutPanel table, int row, string name)
		{
			table.Controls.Add(new Label { Name = name, Text = resources.GetString(name + ".Text"), AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			var value = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Font = new Font(DefaultFont, FontStyle.Bold) };
			table.Controls.Add(value, 1, row);
			return value;
		}

		public void Init(IManager manager)
		{
			this.manager = manager;
			RefreshData();
		}

		/// <summary>
		/// Reads the manager's transfers again; transfers of unknown size count only in the done
		/// bytes, not in the total.
		/// </summary>
		public void RefreshData()
		{
			// Before Init there are no transfers to read, so the labels keep their current text.
			if (manager == null)
				return;

			// The transfers are read into an array once, so all five figures below come from the
			// same set.
			var transfers = manager.GetTransfers().ToArray();
			int running = transfers.Count(t => t.DesiredState == FileTransferDesiredState.Run);
			int completed = transfers.Count(t => t.DesiredState == FileTransferDesiredState.Completed);
			long done = transfers.Sum(t => t.BytesCompleted);
			// A transfer whose size is unknown adds 0 here but still adds its BytesCompleted to
			// done.
			long total = transfers.Sum(t => t.BytesTotal ?? 0);
			long speed = transfers.Sum(t => t.TotalSpeed);

			var loc = Localizer.Instance;
			countValue.Text = string.Format(Resources.TotalCount, transfers.Length, running, completed);
			bytesValue.Text = loc.FormatBytes(done) + " / " + loc.FormatBytes(total);
			speedValue.Text = loc.FormatBytes(speed) + "/s";
			// Done is capped at total so the bar never passes 100: done 300 of total 1200 gives
			// 100*300/1200 = 25. A total of 0 gives 0.
			totalBar.Value = total > 0 ? (int)(100 * System.Math.Min(done, total) / total) : 0;
		}
	}
}
