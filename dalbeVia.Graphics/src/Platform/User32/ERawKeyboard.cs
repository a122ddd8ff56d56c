using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// RAWKEYBOARD flags (RI_KEY_*).
	/// </summary>
	[Flags]
	public enum ERawKeyboard : ushort
	{
		RI_KEY_E0 = 0x0002,
		RI_KEY_E1 = 0x0004
	}
}
