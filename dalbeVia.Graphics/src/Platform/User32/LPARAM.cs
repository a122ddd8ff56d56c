/*
 * Typed IntPtr wrapper whose constructor forwards the pointer to the CoreHandle base.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.User32
{
	public class LPARAM : CoreHandle
	{
		public LPARAM(IntPtr InHandle)
			: base(InHandle)
		{
		}
	}
}
