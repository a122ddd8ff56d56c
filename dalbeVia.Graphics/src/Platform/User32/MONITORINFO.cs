/*
 * Holds monitor and work rectangles plus flags, with Size set by the caller.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.User32
{
	public struct MONITORINFO
	{
		public const int SIZE = 40;
		public int Size;
		public Rectangle MonitorRect;
		public Rectangle WorkRect;
		public int Flags;

		/// <summary>
		/// Stores the caller's size unchanged, then empties both rectangles and clears flags.
		/// </summary>
		public MONITORINFO(int InSize)
		{
			Size = InSize;
			MonitorRect = Rectangle.Empty;
			WorkRect = Rectangle.Empty;
			Flags = 0;
		}
	}
}
