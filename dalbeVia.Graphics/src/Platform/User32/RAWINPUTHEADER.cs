/*
 * Raw input header; SIZE holds its marshaled byte size, computed once per type.
 */
using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.User32
{
	public struct RAWINPUTHEADER
	{
		public int Type;
		public int Size;
		public IntPtr Device;
		public IntPtr WParam;
		public static readonly uint SIZE = (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER));
	}
}
