using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Window styles (WS_*). Group shares its bit with WS_MINIMIZEBOX.
	/// </summary>
	[Flags]
	public enum EWindowStyle : uint
	{
		None = 0x00000000,
		MaximizeBox = 0x00010000,
		Group = 0x00020000,
		SizeBox = 0x00040000,
		SysMenu = 0x00080000,
		DlgFrame = 0x00400000,
		Border = 0x00800000,
		Maximize = 0x01000000,
		ClipChildren = 0x02000000,
		ClipSiblings = 0x04000000,
		Iconic = 0x20000000,
		Popup = 0x80000000
	}
}
