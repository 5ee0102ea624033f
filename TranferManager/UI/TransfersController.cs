using System;
using System.IO;
using System.Linq;
using TransferLibrary;
using TransferLibrary.Interfaces;
using TranferManager.Properties;

namespace TranferManager.UI
{
	/// <summary>
	/// Run, stop and delete for the selected transfers, shared by the toolbar and the grid's
	/// context menu. The selection is read through a delegate at each call.
	/// </summary>
	public class TransfersController
	{
		readonly IManager manager;
		readonly Func<ITransfer[]> getSelected;

		public TransfersController(IManager manager, Func<ITransfer[]> getSelected)
		{
			this.manager = manager;
			this.getSelected = getSelected;
		}

		/// <summary>
		/// True when a selected transfer is stopped.
		/// </summary>
		public bool CanRun()
		{
			return getSelected().Any(t => t.DesiredState == FileTransferDesiredState.Stop);
		}

		/// <summary>
		/// True when a selected transfer is running.
		/// </summary>
		public bool CanStop()
		{
			return getSelected().Any(t => t.DesiredState == FileTransferDesiredState.Run);
		}

		public bool CanDelete()
		{
			return getSelected().Length > 0;
		}

		/// <summary>
		/// Starts the stopped transfers of the selection; completed ones stay completed.
		/// </summary>
		public void Run()
		{
			getSelected().Where(t => t.DesiredState == FileTransferDesiredState.Stop).ForEach(t => t.DesiredState = FileTransferDesiredState.Run);
		}

		public void Stop()
		{
			getSelected().Where(t => t.DesiredState == FileTransferDesiredState.Run).ForEach(t => t.DesiredState = FileTransferDesiredState.Stop);
		}

		/// <summary>
		/// Removes the selected transfers after the user confirms; ConfirmDeleteText gets the file
		/// name as {0}, ConfirmDeleteMultipleText the count.
		/// </summary>
		public void Delete()
		{
			var selected = getSelected();
			if (selected.Length == 0)
				return;

			bool confirmed = selected.Length == 1
				? Program.Confirm(Resources.ConfirmDeleteLabel, Resources.ConfirmDeleteText, Path.GetFileName(selected[0].LocalPath))
				: Program.Confirm(Resources.ConfirmDeleteLabel, Resources.ConfirmDeleteMultipleText, selected.Length);
			if (!confirmed)
				return;

			foreach (var transfer in selected)
			{
				manager.RemoveTransfer(transfer);
			}
		}
	}
}
