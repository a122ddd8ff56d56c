namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// ShowWindow commands (SW_*).
	/// </summary>
	public enum EShowWindowMode : int
	{
		Hide = 0,
		ShowMaximized = 3,
		Show = 5
	}
}
