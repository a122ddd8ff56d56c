namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Standard clipboard formats (CF_*).
	/// </summary>
	public enum EWindowsClipboardDataFormat : uint
	{
		UnicodeText = 13
	}
}
