/*
 * Holds one raw input record: a header, then mouse or keyboard data.
 */
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.User32
{
	public struct RAWINPUT
	{
		/// <summary>
		/// Mouse and Keyboard overlap at offset zero, sharing the same storage.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct DATA
		{
			[FieldOffset(0)]
			public RAWMOUSE Mouse;

			[FieldOffset(0)]
			public RAWKEYBOARD Keyboard;
		}

		public RAWINPUTHEADER Header;
		public DATA Data;
		public static readonly uint SIZE = (uint)Marshal.SizeOf(typeof(RAWINPUT));
	}
}
