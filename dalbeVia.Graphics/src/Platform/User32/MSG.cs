using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Message as GetMessage and PeekMessage fill it; field order and sizes follow the native MSG.
	/// </summary>
	public struct MSG
	{
		public IntPtr Window;
		public uint Message;
		public IntPtr WParam;
		public IntPtr LParam;
		public uint Time;
		public Point Point;
	}
}
