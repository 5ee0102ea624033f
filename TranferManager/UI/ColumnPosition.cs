namespace TranferManager.UI
{
	/// <summary>
	/// Saved layout of one grid column; a negative Width is a hidden column of that width.
	/// </summary>
	public class ColumnPosition
	{
		public string Name { get; set; }

		public int Width { get; set; }
	}
}
