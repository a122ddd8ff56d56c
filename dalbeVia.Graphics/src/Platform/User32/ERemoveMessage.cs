using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// PeekMessage removal flags (PM_*).
	/// </summary>
	[Flags]
	public enum ERemoveMessage : uint
	{
		Remove = 0x0001
	}
}
