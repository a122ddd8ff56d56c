using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Desktop settings the GUI needs. These are the usual desktop defaults: two clicks within
	/// 500 ms and 4 pixels of each other make a double click.
	/// </summary>
	public sealed class SystemInformation
	{
		public static SystemInformation Instance { get; } = new SystemInformation();

		/// <summary>
		/// Milliseconds.
		/// </summary>
		public int DoubleClickTime { get; } = 500;

		public Size DoubleClickSize { get; } = new Size(4, 4);

		private SystemInformation()
		{
		}
	}
}
