using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Button flags of RAWMOUSE (RI_MOUSE_*). The down flags carry the EInput names they map to;
	/// each button's up flag is its down flag shifted left by one, and MaskUp covers all of them.
	/// </summary>
	[Flags]
	public enum EWindowsMouseButton : int
	{
		None = 0x0000,
		MouseLButton = 0x0001,
		MouseRButton = 0x0004,
		MouseMButton = 0x0010,
		MouseXButton1 = 0x0040,
		MouseXButton2 = 0x0100,
		Mask = MouseLButton | MouseRButton | MouseMButton | MouseXButton1 | MouseXButton2,
		MaskUp = Mask << 1,
		Wheel = 0x0400
	}
}
