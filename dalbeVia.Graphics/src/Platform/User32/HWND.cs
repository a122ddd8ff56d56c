/*
 * Wraps an IntPtr in its own type; the constructor forwards it to CoreHandle.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.User32
{
	public class HWND : CoreHandle
	{
		public HWND(IntPtr InHandle)
			: base(InHandle)
		{
		}
	}
}
