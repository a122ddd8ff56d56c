using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// SetWindowPos flags (SWP_*).
	/// </summary>
	[Flags]
	public enum ESetWindowPosFlags : uint
	{
		NoZOrder = 0x0004,
		NoActivate = 0x0010,
		FrameChanged = 0x0020
	}
}
