namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// The wParam of WM_SIZE (SIZE_*).
	/// </summary>
	public enum ESizeType : int
	{
		Restored = 0,
		Minimized = 1,
		Maximized = 2
	}
}
