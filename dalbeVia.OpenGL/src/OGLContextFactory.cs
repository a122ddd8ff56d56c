/*
 * Picks the context class from the running OS (Windows NT or Unix) and throws on any other
 * platform; both contexts request the 3.3 version held here.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	internal static class OGLContextFactory
	{
		public static readonly Byte VersionMajor = 3;
		public static readonly Byte VersionMinor = 3;


		public static IGraphicsContext Get()
		{
			if( Environment.OSVersion.Platform == PlatformID.Win32NT ) { return new WindowsContext(); }
			if( Environment.OSVersion.Platform == PlatformID.Unix ) { return new UnixContext(); }
			throw new PlatformNotSupportedException();
		}
	}
}
