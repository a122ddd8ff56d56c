namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Window message identifiers (WM_*) handled by the window procedure and the raw input path.
	/// </summary>
	public enum EWindowMessage : uint
	{
		Destroy = 0x0002,
		Move = 0x0003,
		Size = 0x0005,
		Activate = 0x0006,
		Close = 0x0010,
		Quit = 0x0012,
		SetCursor = 0x0020,
		Input = 0x00FF,
		KeyDown = 0x0100,
		KeyUp = 0x0101,
		Char = 0x0102,
		SysKeyDown = 0x0104,
		SysKeyUp = 0x0105,
		MouseLeave = 0x02A3
	}
}
