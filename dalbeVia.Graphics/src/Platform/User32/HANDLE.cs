/*
 * Typed IntPtr wrapper whose constructor hands the pointer to CoreHandle.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.User32
{
	public class HANDLE : CoreHandle
	{
		public HANDLE(IntPtr InHandle)
			: base(InHandle)
		{
		}
	}
}
