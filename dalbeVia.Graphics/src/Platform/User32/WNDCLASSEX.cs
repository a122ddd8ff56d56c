/*
 * Describes a window class, including a callback delegate that receives window messages with their
 * two pointer-sized parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.User32
{
	public struct WNDCLASSEX
	{
		public delegate IntPtr WndProcDelegate(IntPtr InWindow, EWindowMessage InMessage, IntPtr InWParam,
			IntPtr InLParam);
		
		public uint Size;
		public uint Style;
		public WndProcDelegate WndProc;
		public int ClsExtra;
		public int WndExtra;
		public IntPtr Instance;
		public IntPtr Icon;
		public IntPtr Cursor;
		public IntPtr Background;

		/// <summary>
		/// Both string fields marshal as platform-dependent character pointers.
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]
		public string MenuName;

		[MarshalAs(UnmanagedType.LPTStr)]
		public string ClassName;

		public IntPtr IconSmall;
		public static readonly uint SIZE = (uint)Marshal.SizeOf(typeof(WNDCLASSEX));

		/// <summary>
		/// Fills Size from SIZE, the struct's marshaled byte size, leaving every other field at its
		/// default value.
		/// </summary>
		public static WNDCLASSEX Create()
		{
			return new WNDCLASSEX()
			{
				Size = SIZE
			};
		}
	}
}
