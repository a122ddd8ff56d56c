/*
 * Creates a WGL context in two phases. The window is created first, and a pixel format built from
 * the requested color, depth and stencil bits is set on its device context. A temporary legacy
 * context is then made current only so the WGL extension methods can be loaded. After that it is
 * deleted, and a 3.3 context is created through CreateContextAttribsARB and made current.
 */
using System;
using System.Reflection;

using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Graphics.Platform.GDI32;
using dalbeVia.Graphics.Platform.User32;
using dalbeVia.OpenGL.Platform.WGL;

namespace dalbeVia.OpenGL
{
	internal sealed class WindowsContext : OGLContext
	{
		private IntPtr _WindowDeviceContext;
		private IntPtr _GLContext;


		public override IntPtr LoadMethod( LibraryManager InManager, FieldInfo InFieldInfo, String InModuleName )
		{
			// WGL.GetProcAddress is tried first; when it returns nothing, the name is looked up
			// directly in OpenGL32.dll.
			IntPtr method = WGL.GetProcAddress( InFieldInfo.Name );
			if( method == IntPtr.Zero )
			{
				IntPtr module = InManager.LoadModule( "OpenGL32.dll" );
				if( module != IntPtr.Zero ) { method = InManager.LoadMethod( module, InFieldInfo.Name ); }
			}
			return method;
		}


		public override void MakeCurrent()
		{
			WGL.MakeCurrent( _WindowDeviceContext, _GLContext );
		}

		public override void SwapBuffers()
		{
			GDI32.SwapBuffers( _WindowDeviceContext );
		}

		public override void SetVSync( EVSyncType InType )
		{
			if( WGL.Extensions.wglSwapIntervalEXT != null ) { WGL.SwapIntervalEXT( (Int32)InType ); }
		}


		protected override Boolean CreateContext( Window InWindow, GraphicsDeviceOptions InOptions )
		{
			if( !LibraryManager.Default.Load<User32.Methods>() || !LibraryManager.Default.Load<GDI32.Methods>() || !LibraryManager.Default.Load<WGL.Methods>() )
			{
				Log.Default.WriteLine( MethodsFailed, ELogType.Error );
				return false;
			}

			if( !InWindow.PlatformCreate( InOptions, IntPtr.Zero ) )
			{
				Log.Default.WriteLine( CreateWinFailed, ELogType.Error );
				return false;
			}

			_WindowDeviceContext = InWindow.DeviceContext;
			
			PixelFormatDescriptor pfd = default( PixelFormatDescriptor );
			pfd.Size = 40;
			pfd.Flags = 37u;
			pfd.PixelType = 0;
			pfd.LayerType = 0;
			pfd.ColorBits = InOptions.ColorBits;
			pfd.DepthBits = InOptions.DepthBits;
			pfd.StencilBits = InOptions.StencilBits;
			pfd.Version = 1;
			Int32 pixelFormat = GDI32.ChoosePixelFormat( _WindowDeviceContext, ref pfd );
			if( pixelFormat == 0 )
			{
				Log.Default.WriteLine( ChoosePixelFormatFailed, ELogType.Error );
				return false;
			}

			// The format returned by ChoosePixelFormat is applied with the same descriptor.
			if( !GDI32.SetPixelFormat( _WindowDeviceContext, pixelFormat, ref pfd ) )
			{
				Log.Default.WriteLine( SetPixelFormatFailed, ELogType.Error );
				return false;
			}

			if( ( _GLContext = WGL.CreateContext( _WindowDeviceContext ) ) == IntPtr.Zero )
			{
				Log.Default.WriteLine( CreateDummyContextFailed, ELogType.Error );
				return false;
			}
			
			// The temporary context must be current while the extensions load through LoadMethod.
			WGL.MakeCurrent( _WindowDeviceContext, _GLContext );

			if( !LibraryManager.Default.Load<WGL.Extensions>( IntPtr.Zero, LoadMethod ) )
			{
				Log.Default.WriteLine( ExtMethodsFailed, ELogType.Error );
				return false;
			}
			
			WGL.MakeCurrent( _WindowDeviceContext, IntPtr.Zero );
			WGL.DeleteContext( _GLContext );
			_GLContext = IntPtr.Zero;

			// Only the version is requested here, with no profile mask, unlike the Unix context.
			Int32[] attributes =
			 {
				(Int32)WGLAttribute.ContextMajorVersion, OGLContextFactory.VersionMajor,
				(Int32)WGLAttribute.ContextMinorVersion, OGLContextFactory.VersionMinor,
				0
			};
			if( ( _GLContext = WGL.CreateContextAttribsARB( _WindowDeviceContext, IntPtr.Zero, attributes ) ) == IntPtr.Zero )
			{
				Log.Default.WriteLine( CreateContextFailed, ELogType.Error );
				return false;
			}

			MakeCurrent();

			return true;
		}

		protected override void DestroyContext()
		{
			WGL.MakeCurrent( _WindowDeviceContext, IntPtr.Zero );
			WGL.DeleteContext( _GLContext );

			_WindowDeviceContext = _GLContext = IntPtr.Zero;
		}
	}
}
