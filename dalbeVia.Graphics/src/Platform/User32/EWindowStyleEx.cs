using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Extended window styles (WS_EX_*).
	/// </summary>
	[Flags]
	public enum EWindowStyleEx : uint
	{
		None = 0x00000000,
		DlgModalFrame = 0x00000001,
		TopMost = 0x00000008,
		ClientEdge = 0x00000200
	}
}
