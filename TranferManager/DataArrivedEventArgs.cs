/*
 * Carries one page of search results to the control: its 1-based page number, the rows, the total
 * count when known, and any error text.
 */
using System;

namespace TranferManager
{
	partial class SearchControl
	{
		class DataArrivedEventArgs : EventArgs
		{
			public DataArrivedEventArgs(int pageFrom, SearchResult[] data, int? totalData,
				string error)
			{
				PageFrom = pageFrom;
				Data = data;
				TotalData = totalData;
				ErrorText = error;
			}

			public int PageFrom { get; private set; }

			public SearchResult[] Data { get; private set; }

			public int? TotalData { get; private set; }

			public string ErrorText { get; set; }
		}
	}
}
