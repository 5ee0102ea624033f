/*
 * Shows one ITransfer as caption and value label pairs plus a ProgressIndicator, laid out in a
 * four-column table. Show stores the transfer, passes it to the indicator and calls Refresh.
 * Refresh reads every value again from the stored transfer, so the display changes only when it is
 * called again. Captions are looked up in the resource file by label name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TranferManager.Properties;
using TransferLibrary;
using TransferLibrary.Interfaces;

namespace TranferManager.UI
{
	/// <summary>
	/// Details of the selected transfer: name, state, sizes, speed, remaining time and its parts
	/// drawn by a ProgressIndicator. Shows nothing while no single transfer is selected.
	/// </summary>
	public class ProgressFileControl : LocalizedControl
	{
		/// <summary>
		/// Shared by all instances; AddValue reads each caption as the label name plus ".Text".
		/// </summary>
		static readonly ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressFileControl));
		ITransfer transfer;
		readonly Label nameValue;
		readonly Label stateValue;
		readonly Label bytesValue;
		readonly Label speedValue;
		readonly Label remainValue;
		readonly ProgressIndicator indicator;

		public ProgressFileControl()
		{
			// Columns 0 and 2 hold captions sized to their text, and columns 1 and 3 split the
			// remaining width equally. Rows 2 and 3 each hold two pairs, and the indicator takes
			// the second pair slot of row 3.
			var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 4, RowCount = 4 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			nameValue = AddValue(table, 0, 0, "fileLabel");
			// Spans columns 1 to 3, so the file name uses the full row.
			table.SetColumnSpan(nameValue, 3);
			stateValue = AddValue(table, 0, 1, "stateLabel");
			table.SetColumnSpan(stateValue, 3);
			bytesValue = AddValue(table, 0, 2, "transferredLabel");
			speedValue = AddValue(table, 2, 2, "speedLabel");
			remainValue = AddValue(table, 0, 3, "remainingLabel");
			indicator = new ProgressIndicator { Dock = DockStyle.Top, Height = 16 };
			table.Controls.Add(indicator, 2, 3);
			table.SetColumnSpan(indicator, 2);
			Controls.Add(table);
			Size = new Size(400, 90);
		}

		/// <summary>
		/// Puts the caption at (column, row) and an empty value label at column + 1. It returns the
		/// value label so Refresh can fill it.
		/// </summary>
		static Label AddValue(TableLayoutPanel table, int column, int row, string name)
		{
			table.Controls.Add(new Label { Name = name, Text = resources.GetString(name + ".Text"), AutoSize = true, Anchor = AnchorStyles.Left }, column, row);
			var value = new Label { AutoSize = false, Dock = DockStyle.Top, Height = 18, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
			table.Controls.Add(value, column + 1, row);
			return value;
		}

		/// <summary>
		/// Shows the transfer's details, or clears them for null.
		/// </summary>
		public void Show(ITransfer transfer)
		{
			this.transfer = transfer;
			indicator.Transfer = transfer;
			Refresh();
		}

		/// <summary>
		/// Reads the shown transfer again and repaints.
		/// </summary>
		public override void Refresh()
		{
			var tr = transfer;
			if (tr == null)
			{
				nameValue.Text = stateValue.Text = bytesValue.Text = speedValue.Text = remainValue.Text = "";
			}
			else
			{
				var loc = Localizer.Instance;
				nameValue.Text = Path.GetFileName(tr.LocalPath);

				// A recorded error is shown after the state, in red.
				var err = tr.GetLastError();
				stateValue.Text = err == null ? tr.GetProgress().State : tr.GetProgress().State + " - " + err.Message;
				stateValue.ForeColor = err == null ? SystemColors.ControlText : Color.Red;

				var total = tr.BytesTotal;
				// Percent uses integer division, so 999 of 1000 bytes shows 99%. An unknown or
				// zero total shows only the completed bytes, which also avoids dividing by zero.
				bytesValue.Text = total.HasValue && total.Value > 0
					? string.Format("{0} / {1} ({2}%)", loc.FormatBytes(tr.BytesCompleted), loc.FormatBytes(total.Value), 100 * tr.BytesCompleted / total.Value)
					: loc.FormatBytes(tr.BytesCompleted);

				var avg = tr.GetAverageSpeed();
				// The average is added through the SpeedAverage format, cut to a whole number of
				// bytes, and left out when the transfer has none.
				speedValue.Text = loc.FormatBytes(tr.TotalSpeed) + "/s" + (avg.HasValue ? string.Format(Resources.SpeedAverage, loc.FormatBytes((long)avg.Value)) : "");

				// Remaining time only while the transfer should run, as in the grid.
				var remain = tr.DesiredState == FileTransferDesiredState.Run ? tr.EstimateRemainingTime() : null;
				remainValue.Text = remain.HasValue ? loc.FormatTime(remain.Value) : "";
			}
			// The indicator is told to redraw its parts from the transfer's current state.
			indicator.Invalidate();
			base.Refresh();
		}
	}
}
