/*
 * Builds a GLX context on an X11 window. X11 and GLX methods are loaded first, and the GLX version
 * must be at least 1.3. A framebuffer config is then chosen from the requested color, depth and
 * stencil sizes, and its visual is used to create the window. Extension methods are loaded next,
 * and a 3.3 core-profile context is created and made current. The display, window and context
 * handles are shared by MakeCurrent, SwapBuffers and DestroyContext, so these are only usable
 * after CreateContext succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Graphics.Platform.X11;
using dalbeVia.OpenGL.Platform.GLX;

namespace dalbeVia.OpenGL
{
	internal sealed class UnixContext : OGLContext
	{
		private XDisplay _XDisplay;
		private XWindow _XWindow;

		private IntPtr _GLContext;


		public override IntPtr LoadMethod( LibraryManager InManager, FieldInfo InFieldInfo, String InModuleName )
		{
			return GLX.GetProcAddress( InFieldInfo.Name );
		}

		public override void MakeCurrent()
		{
			GLX.MakeCurrent( _XDisplay, _XWindow, _GLContext );
		}
		public override void SwapBuffers()
		{
			GLX.SwapBuffers( _XDisplay, _XWindow );
		}
		public override void SetVSync( EVSyncType InType )
		{
			// The MESA swap interval is tried first and SGI second; if neither extension loaded,
			// the call does nothing.
			if( GLX.Extensions.glXSwapIntervalMESA != null ) { GLX.SwapIntervalMESA( (Int32)InType ); }
			else if( GLX.Extensions.glXSwapIntervalSGI != null ) { GLX.SwapIntervalSGI( (Int32)InType ); }
		}
		

		protected override Boolean CreateContext( Window InWindow, GraphicsDeviceOptions InOptions )
		{
			if( !LibraryManager.Default.Load<X11.Methods>() || !LibraryManager.Default.Load<GLX.Methods>() )
			{
				Log.Default.WriteLine( MethodsFailed, ELogType.Error );
				return false;
			}

			_XDisplay = new XDisplay( InWindow.DeviceContext );
			if( _XDisplay == IntPtr.Zero )
			{
				Log.Default.WriteLine( DeviceContextFailed, ELogType.Error );
				return false;
			}

			int major, minor;
			if( !GLX.QueryVersion( _XDisplay, out major, out minor ) || major < 1 || ( major == 1 && minor < 3 ) )
			{
				Log.Default.WriteLine( InvalidGLX, ELogType.Error );
				return false;
			}

			Int32 screen = X11.DefaultScreen( _XDisplay );
			// The total color bits are split evenly over four channels, so 32 gives 8 bits each
			// for red, green, blue and alpha.
			Int32 attrColorBits = InOptions.ColorBits >> 2;
			Int32[] attributes =
			 {
				(Int32)GLXAttribute.XRenderable, 1,
				(Int32)GLXAttribute.DrawableType, (Int32)GLXDrawableTypeFlag.WindowBit,
				(Int32)GLXAttribute.RenderType, (Int32)GLXRenderTypeFlag.RgbaBit,
				(Int32)GLXAttribute.XVisualType, (Int32)GLXVisualType.TrueColor,
				(Int32)GLXAttribute.RedSize, attrColorBits,
				(Int32)GLXAttribute.GreenSize, attrColorBits,
				(Int32)GLXAttribute.BlueSize, attrColorBits,
				(Int32)GLXAttribute.AlphaSize, attrColorBits,
				(Int32)GLXAttribute.DepthSize, InOptions.DepthBits,
				(Int32)GLXAttribute.StencilSize, InOptions.StencilBits,
				(Int32)GLXAttribute.DoubleBuffer, 1,
				0
			 };
			Int32 framebufferSize;
			IntPtr framebuffers;
			if( ( framebuffers = GLX.ChooseFBConfig( _XDisplay, screen, attributes, out framebufferSize ) ) == IntPtr.Zero )
			{
				Log.Default.WriteLine( ChoosePixelFormatFailed, ELogType.Error );
				return false;
			}
			IntPtr[] framebufferPtrs = new IntPtr[ framebufferSize ];
			// A config is only a candidate if it has a visual. The first candidate is taken, and a
			// later one replaces it only when it has no sample buffers and fewer samples. For
			// example, samples 4, 0, 2 on configs with no sample buffers select the second config.
			Int32 selectedIndex = -1;
			Int32 selectedSamples = -1;
			Marshal.Copy( framebuffers, framebufferPtrs, 0, framebufferSize );
			for( Int32 i = 0; i < framebufferSize; ++i )
			{
				IntPtr visual = GLX.GetVisualFromFBConfig( _XDisplay, framebufferPtrs[ i ] );
				if( visual != IntPtr.Zero )
				{
					Int32 attrSampleBuffers;
					GLX.GetFBConfigAttrib( _XDisplay, framebufferPtrs[ i ], (Int32)GLXAttribute.SampleBuffers, out attrSampleBuffers );
					Int32 attrSamples;
					GLX.GetFBConfigAttrib( _XDisplay, framebufferPtrs[ i ], (Int32)GLXAttribute.Samples, out attrSamples );
					if( selectedIndex < 0 || ( attrSampleBuffers == 0 && attrSamples < selectedSamples ) )
					{
						selectedIndex = i;
						selectedSamples = attrSamples;
					}
				}

				// The visual is freed for every config, including those that returned none.
				X11.Free( visual );
			}

			IntPtr framebuffer = framebufferPtrs[ selectedIndex ];
			// The config array is freed after the chosen pointer has been copied out of it.
			X11.Free( framebuffers );
			
			// The chosen config's visual is fetched again because every visual from the loop was
			// already freed; it is passed to window creation and freed afterwards.
			IntPtr visualInfo = GLX.GetVisualFromFBConfig( _XDisplay, framebuffer );
			if( !InWindow.PlatformCreate( InOptions, visualInfo ) )
			{
				Log.Default.WriteLine( CreateWinFailed, ELogType.Error );
				return false;
			}
			X11.Free( visualInfo );

			_XWindow = new XWindow( InWindow.Handle );
						
			// Extension methods are loaded before any context exists, which works here because
			// LoadMethod uses GLX.GetProcAddress.
			if( !LibraryManager.Default.Load<GLX.Extensions>( IntPtr.Zero, LoadMethod ) )
			{
				Log.Default.WriteLine( ExtMethodsFailed, ELogType.Error );
				return false;
			}

			Int32[] versionAttributes =
			 {
				(Int32)GLXAttribute.ContextMajorVersion, OGLContextFactory.VersionMajor,
				(Int32)GLXAttribute.ContextMinorVersion, OGLContextFactory.VersionMinor,
				(Int32)GLXAttribute.ContextProfileMask, (Int32)GLXContextProfileFlag.CoreBit,
				0
			 };
			// The context is created with no shared context and with the direct-rendering flag
			// set.
			if( ( _GLContext = GLX.CreateContextAttribsARB( _XDisplay, framebuffer, IntPtr.Zero, 1, versionAttributes ) ) == IntPtr.Zero )
			{
				Log.Default.WriteLine( CreateContextFailed, ELogType.Error );
				return false;
			}
			
			MakeCurrent();

			return true;
		}

		protected override void DestroyContext()
		{
			// The context is released from the display before it is destroyed, and all handles are
			// cleared so a second call does nothing.
			if( _XDisplay != null )
			{
				GLX.MakeCurrent( _XDisplay, new XWindow( IntPtr.Zero ), IntPtr.Zero );

				if( _GLContext != IntPtr.Zero )
					GLX.DestroyContext( _XDisplay, _GLContext );
			}

			_XDisplay = null;
			_XWindow = null;
			_GLContext = IntPtr.Zero;
		}
	}
}
