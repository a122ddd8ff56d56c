/*
 * Binds the GLX entry points of libGL.so.1 that pick framebuffer configs and create, activate,
 * present and destroy OpenGL contexts on X11, and wraps each one in a static method. Core
 * functions sit in Methods and are marked with the Library attribute. The extension functions sit
 * in Extensions without that mark and stay null until something assigns them, so calling their
 * wrappers before then throws NullReferenceException. GLX expects this order: choose a config, get
 * its visual, create a context from it, make it current on a window, swap buffers each frame, and
 * destroy the context at the end.
 */
using System;
using System.Runtime.InteropServices;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.OpenGL.Platform.GLX
{
	public static class GLX
	{
		public const string LIB_OPENGL = "libGL.so.1";

		public abstract class Methods : LibraryMethodCollection
		{
			[Library(LIB_OPENGL)]
			internal static glXGetProcAddressDelegate		glXGetProcAddress		= null!;
			[Library(LIB_OPENGL)]
			internal static glXChooseFBConfigDelegate		glXChooseFBConfig		= null!;
			[Library(LIB_OPENGL)]
			internal static glXGetVisualFromFBConfigDelegate glXGetVisualFromFBConfig= null!;
			[Library(LIB_OPENGL)]
			internal static glXGetFBConfigAttribDelegate	glXGetFBConfigAttrib	= null!;
			[Library(LIB_OPENGL)]
			internal static glXQueryVersionDelegate			glXQueryVersion			= null!;
			[Library(LIB_OPENGL)]
			internal static glXMakeCurrentDelegate			glXMakeCurrent			= null!;
			[Library(LIB_OPENGL)]
			internal static glXSwapBuffersDelegate			glXSwapBuffers			= null!;
			[Library(LIB_OPENGL)]
			internal static glXDestroyContextDelegate		glXDestroyContext		= null!;

			/// <summary>
			/// Returns a raw function address, which must be wrapped in a delegate of the matching
			/// signature before it can be called.
			/// </summary>
			internal delegate nint	glXGetProcAddressDelegate		(string InName);
			internal delegate nint	glXChooseFBConfigDelegate		(nint InDeviceContext, int InScreen, [MarshalAs( UnmanagedType.LPArray )] int[] InAttribs, out int OutNumConfigs);
			internal delegate nint	glXGetVisualFromFBConfigDelegate(nint InDeviceContext, nint InFBConfig);
			internal delegate int	glXGetFBConfigAttribDelegate	(nint InDeviceContext, nint InFBConfig, int InAttrib, out int OutValue);
			internal delegate bool	glXQueryVersionDelegate			(nint InDeviceContext, out int OutMajor, out int OutMinor);
			internal delegate bool	glXMakeCurrentDelegate			(nint InDeviceContext, nint Window, nint InGraphicsContext);
			internal delegate void	glXSwapBuffersDelegate			(nint InDeviceContext, nint InWindow);
			internal delegate void	glXDestroyContextDelegate		(nint InDeviceContext, nint InGraphicsContext);
		}

		public abstract class Extensions : LibraryMethodCollection
		{
			internal static glXCreateContextAttribsARBDelegate	glXCreateContextAttribsARB	= null!;
			internal static glXSwapIntervalMESADelegate			glXSwapIntervalMESA			= null!;
			internal static glXSwapIntervalSGIDelegate			glXSwapIntervalSGI			= null!;

			internal delegate nint	glXCreateContextAttribsARBDelegate	(nint InDeviceContext, nint InFBConfig, nint InShareContext, int InDirect, [MarshalAs( UnmanagedType.LPArray )] int[] InAttribList);
			internal delegate int	glXSwapIntervalMESADelegate			(int InInterval);
			internal delegate int	glXSwapIntervalSGIDelegate			(int InInterval);
		}

		public static nint GetProcAddress (string InName)
		
			=> Methods.glXGetProcAddress( InName );

		/// <summary>
		/// InAttribs holds GLXAttribute keys, each followed by its value, and ends with a 0 entry,
		/// e.g. { RedSize, 8, DoubleBuffer, 1, 0 }. The result points to an array of OutNumConfigs
		/// native configs and is zero when nothing matches.
		/// </summary>
		public static nint ChooseFBConfig (XDisplay InDeviceContext, int InScreen, int[] InAttribs, out int OutNumConfigs)
		
			=> Methods.glXChooseFBConfig( InDeviceContext, InScreen, InAttribs, out OutNumConfigs );

		public static nint GetVisualFromFBConfig (XDisplay InDeviceContext, nint InFBConfig)
		
			=> Methods.glXGetVisualFromFBConfig( InDeviceContext, InFBConfig );

		/// <summary>
		/// Reads one attribute of a config, such as Samples; the return is 0 on success, and only
		/// then is OutValue meaningful.
		/// </summary>
		public static int GetFBConfigAttrib (XDisplay InDeviceContext, nint InFBConfig, int InAttrib, out int OutValue)
		
			=> Methods.glXGetFBConfigAttrib( InDeviceContext, InFBConfig, InAttrib, out OutValue );

		public static bool QueryVersion (XDisplay InDeviceContext, out int OutMajor, out int OutMinor)
		
			=> Methods.glXQueryVersion( InDeviceContext, out OutMajor, out OutMinor );

		/// <summary>
		/// Passing zero for both the window and the context releases the calling thread's current
		/// context.
		/// </summary>
		public static bool MakeCurrent (XDisplay InDeviceContext, XWindow InWindow, nint InGraphicsContext)
		
			=> Methods.glXMakeCurrent( InDeviceContext, InWindow, InGraphicsContext );

		/// <summary>
		/// Presents the back buffer, which only has an effect on a double-buffered window.
		/// </summary>
		public static void SwapBuffers (XDisplay InDeviceContext, XWindow InWindow)

			=> Methods.glXSwapBuffers( InDeviceContext, InWindow );

		public static void DestroyContext (XDisplay InDeviceContext, nint InGraphicsContext)
		
			=> Methods.glXDestroyContext( InDeviceContext, InGraphicsContext );

		/// <summary>
		/// Takes the display as a raw nint, unlike the other wrappers. InShareContext of zero
		/// shares no objects, and a nonzero InDirect asks for direct rendering. InAttribList pairs
		/// keys with values and ends with 0, e.g. { ContextMajorVersion, 3, ContextMinorVersion, 3,
		/// ContextProfileMask, CoreBit, 0 }.
		/// </summary>
		public static nint CreateContextAttribsARB (nint InDeviceContext, nint InFBConfig, nint InShareContext, int InDirect, int[] InAttribList)

			=> Extensions.glXCreateContextAttribsARB( InDeviceContext, InFBConfig, InShareContext, InDirect, InAttribList );

		/// <summary>
		/// An interval of 1 waits for one vertical retrace per swap, and 0 turns the wait off.
		/// </summary>
		public static int SwapIntervalMESA (int InInterval)
		
			=> Extensions.glXSwapIntervalMESA( InInterval );

		/// <summary>
		/// Serves the same purpose through a different extension, for drivers that offer this one
		/// instead.
		/// </summary>
		public static int SwapIntervalSGI (int InInterval)

			=> Extensions.glXSwapIntervalSGI( InInterval );
	}
}
