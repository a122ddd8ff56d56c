/*
 * Describes one raw input device registration; SIZE is its marshaled byte size.
 */
using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.User32
{
	public struct RAWINPUTDEVICE
	{
		public ushort UsagePage;
		public ushort Usage;
		public int Flags;
		public IntPtr WindowTarget;
		public static readonly uint SIZE = (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE));
	}
}
