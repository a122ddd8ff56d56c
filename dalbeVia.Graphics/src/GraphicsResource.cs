using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the base class for any usable resources in a graphics device.
	/// </summary>
	public abstract class GraphicsResource : CoreDisposable
	{
		/* ----- Properties ----- */
		// Public //
		public GraphicsDevice Graphics { get; private set; }
		/* ----- END Properties ----- */

		/* ----- Methods ----- */
		// Internal //
		/// <summary>
		/// Bind the Resource to the graphics device.
		/// </summary>
		internal void Bind_Internal()
		{
			// Binding a disposed resource throws here; Release_Internal has no such check, so
			// releasing stays possible during teardown.
			CheckDisposed();
			Bind();
		}

		/// <summary>
		/// Release the Resource from the graphics device.
		/// </summary>
		internal void Release_Internal()
		{
			// No disposed check, so a disposed resource can still be unbound from the device
			// state.
			Release();
		}

		// Protected //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		protected GraphicsResource( GraphicsDevice InGraphics )
		{
			// Every resource needs its device, because the bind and release overrides read
			// Graphics.State.
			if ( InGraphics == null )
			{
				throw new ArgumentNullException( "InGraphics" );
			}

			// Fixed at construction; a resource never moves to another device.
			Graphics = InGraphics;
		}

		/// <summary>
		/// Bind the resource.
		/// </summary>
		/// <remarks>Native code here.</remarks>
		protected virtual void Bind()
		{
			// Subclasses override Bind to skip redundant binds and then call this base method for
			// the platform bind.
			Bind_Platform();
		}

		/// <summary>
		/// Release the resource.
		/// </summary>
		/// <remarks>Native code here.</remarks>
		protected virtual void Release()
		{
			// Overrides decide whether a release is needed, then call this base method for the
			// platform release.
			Release_Platform();
		}

		/// <summary>
		/// Bind the resource.
		/// </summary>
		/// <remarks>Native code here.</remarks>
		protected abstract void Bind_Platform();
		/// <summary>
		/// Release the resource.
		/// </summary>
		/// <remarks>Native code here.</remarks>
		protected abstract void Release_Platform();
        /* ----- END Methods ----- */
    }
}
