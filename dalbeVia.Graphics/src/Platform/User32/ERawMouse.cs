using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// RAWMOUSE flags (MOUSE_MOVE_*).
	/// </summary>
	[Flags]
	public enum ERawMouse : ushort
	{
		MOUSE_MOVE_RELATIVE = 0x0000
	}
}
