/*
 * Binds the WGL functions of OpenGL32.dll that create, activate and delete OpenGL contexts on
 * Windows, and wraps each one in a static method. Methods fields carry the Library attribute,
 * while Extensions fields do not and stay null until assigned, so their wrappers throw
 * NullReferenceException before then.
 */
using System;
using System.Runtime.InteropServices;

using dalbeVia.Core;

namespace dalbeVia.OpenGL.Platform.WGL
{
	public static class WGL
	{
		public const string LIB_OPENGL = "OpenGL32.dll";

		public abstract class Methods : LibraryMethodCollection
		{
			[Library(LIB_OPENGL)]
			internal static wglCreateContextDelegate	wglCreateContext	= null!;
			[Library(LIB_OPENGL)]
			internal static wglGetProcAddressDelegate	wglGetProcAddress	= null!;
			[Library(LIB_OPENGL)]
			internal static wglDeleteContextDelegate	wglDeleteContext	= null!;
			[Library(LIB_OPENGL)]
			internal static wglMakeCurrentDelegate		wglMakeCurrent		= null!;

			internal delegate nint	wglCreateContextDelegate	(nint InDeviceContext);
			internal delegate nint	wglGetProcAddressDelegate	(string InName);
			internal delegate bool	wglDeleteContextDelegate	(nint InGraphicsContext);
			internal delegate bool	wglMakeCurrentDelegate		(nint InDeviceContext, nint InGraphicsContext);
		}

		public abstract class Extensions : LibraryMethodCollection
		{
			internal static wglCreateContextAttribsARBDelegate	wglCreateContextAttribsARB	= null!;
			internal static wglSwapIntervalEXTDelegate			wglSwapIntervalEXT			= null!;

			internal delegate nint	wglCreateContextAttribsARBDelegate	(nint InDeviceContext, nint InGraphicsContext, [MarshalAs(UnmanagedType.LPArray)] int[] InAttribs);
			internal delegate void	wglSwapIntervalEXTDelegate			(int InInterval);
		}

		/// <summary>
		/// Creates a basic context for the device context; that context must be current before
		/// GetProcAddress can return extension functions.
		/// </summary>
		public static nint CreateContext (nint InDeviceContext)
		
			=> Methods.wglCreateContext( InDeviceContext );

		public static nint GetProcAddress (string InName)
		
			=> Methods.wglGetProcAddress( InName );

		public static bool DeleteContext (nint InGraphicsContext)
		
			=> Methods.wglDeleteContext( InGraphicsContext );

		/// <summary>
		/// Passing zero for InGraphicsContext releases the thread's current context.
		/// </summary>
		public static bool MakeCurrent (nint InDeviceContext, nint InGraphicsContext)
		
			=> Methods.wglMakeCurrent( InDeviceContext, InGraphicsContext );

		/// <summary>
		/// InGraphicsContext is a context to share objects with, or zero for none. InAttribs pairs
		/// WGLAttribute keys with values and ends with 0, e.g. { ContextMajorVersion, 3,
		/// ContextMinorVersion, 3, 0 }.
		/// </summary>
		public static nint CreateContextAttribsARB (nint InDeviceContext, nint InGraphicsContext, int[] InAttribs)
		
			=> Extensions.wglCreateContextAttribsARB( InDeviceContext, InGraphicsContext, InAttribs );

		public static void SwapIntervalEXT (int InInterval)

			=> Extensions.wglSwapIntervalEXT( InInterval );
	}
}
