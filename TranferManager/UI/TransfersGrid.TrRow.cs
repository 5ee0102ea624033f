using TransferLibrary;
using TransferLibrary.Interfaces;

namespace TranferManager.UI
{
	public partial class TransfersGrid
	{
		/// <summary>
		/// Grid row wrapping the TrShadow of one transfer.
		/// </summary>
		private partial class TrRow
		{
			public TrRow(AdvancedList<TrShadow> list, ITransfer transfer, bool isNew)
				: base(new TrShadow(transfer), isNew)
			{
				SetupRow(list);
			}
		}
	}
}
