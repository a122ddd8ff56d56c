namespace dalbeVia.Graphics
{
	/// <summary>
	/// The run of characters of a text that fits its bounds at a horizontal scroll offset.
	/// </summary>
	public struct VisibleTextInfo
	{
		public int OffsetX;
		public int Start;
		public int Length;
	}
}
