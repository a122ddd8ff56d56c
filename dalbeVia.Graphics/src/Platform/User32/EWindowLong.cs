namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Indexes for SetWindowLongPtr (GWL_*).
	/// </summary>
	public enum EWindowLong : int
	{
		ExStyle = -20,
		Style = -16
	}
}
