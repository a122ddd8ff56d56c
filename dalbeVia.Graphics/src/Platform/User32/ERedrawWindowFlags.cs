using System;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// RedrawWindow flags (RDW_*).
	/// </summary>
	[Flags]
	public enum ERedrawWindowFlags : uint
	{
		Invalidate = 0x0001
	}
}
