/*
 * Holds one search hit bound to a grid row; SizeString formats Size for display, and IsSelected is
 * the row's editable tick.
 */
using System.ComponentModel;
using TransferLibrary;

namespace TranferManager
{
	public class SearchResult
	{
		/// <summary>
		/// HTTP URL
		/// </summary>
		public string Url { get; set; }

		public string FileName { get; set; }

		public string Description { get; set; }

		public long Size { get; set; }

		public string SizeString
		{
			get
			{
				return Localizer.Instance.FormatBytes(Size);
			}
		}

		public bool IsSelected { get; set; }
	}
}
