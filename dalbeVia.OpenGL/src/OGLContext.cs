/*
 * Creates an OpenGL context in two steps: Create calls the platform-specific CreateContext, then
 * loads the OpenGL methods through LibraryManager, with the subclass's LoadMethod resolving each
 * entry point. Both subclasses make their context current at the end of CreateContext, so methods
 * are loaded only after a current context exists. Each failing step logs an error and returns
 * false without undoing earlier steps. The shared message strings are used by the subclasses for
 * their own failure logs.
 */
using System;
using System.Reflection;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	internal abstract class OGLContext : IGraphicsContext
	{
		public static readonly String MethodsFailed = "Loading Methods failed!";
		public static readonly String ExtMethodsFailed = "Loading Extension Methods failed!";
		public static readonly String DeviceContextFailed = "Retrieving Device Context failed!";
		public static readonly String InvalidGLX = "Invalid GLX Version!";
		public static readonly String ChoosePixelFormatFailed = "Choosing PixelFormat failed!";
		public static readonly String SetPixelFormatFailed = "Setting PixelFormat failed!";
		public static readonly String CreateWinFailed = "Creating Window failed!";
		public static readonly String CreateDummyContextFailed = "Creating Dummy Context failed!";
		public static readonly String CreateContextFailed = "Creating Context failed!";


		public abstract IntPtr LoadMethod( LibraryManager InManager, FieldInfo InFieldInfo, String InModuleName );

		public abstract void MakeCurrent();
		public abstract void SwapBuffers();
		public abstract void SetVSync( EVSyncType InType );


		protected abstract Boolean CreateContext( Window InWindow, GraphicsDeviceOptions InOptions );
		protected abstract void DestroyContext();

		
		public Boolean Create( Window InWindow, GraphicsDeviceOptions InOptions )
		{
			Log.Default.WriteLine( "Creating OpenGL Context..." );
			if( !CreateContext( InWindow, InOptions ) )
			{
				Log.Default.WriteLine( "Creating OpenGL Context failed!", ELogType.Error );
				return false;
			}

			Log.Default.WriteLine( "Loading OpenGL Methods..." );
			if( !LibraryManager.Default.Load<OGL.Methods>( IntPtr.Zero, LoadMethod ) )
			{
				Log.Default.WriteLine( "Loading OpenGL Methods failed!", ELogType.Error );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only the subclass's DestroyContext does the teardown; the loaded OpenGL methods stay
		/// registered.
		/// </summary>
		public void Destroy()
		{
			Log.Default.WriteLine( "Destroying OpenGL Context..." );
			DestroyContext();
		}
	}
}
