/*
 * Combinable bit flags, one bit per side, None being zero.
 */
using System;

namespace dalbeVia.Forms
{
	[Flags]
	public enum EAnchorStyles
	{
		None = 0,
		Top = 1 << 0,
		Bottom = 1 << 1,
		Left = 1 << 2,
		Right = 1 << 3,
	}
}
