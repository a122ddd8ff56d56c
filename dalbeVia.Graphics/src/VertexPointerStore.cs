using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a vertex pointer, which is more customized for a platform-dependent vertex buffer.
	/// </summary>
	public abstract class VertexPointerStore : GraphicsResource
	{
		/* ----- Methods ----- */
		// Public //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		protected VertexPointerStore( GraphicsDevice InGraphics ) : base( InGraphics )
		{
		}

		// Internal //
		/// <summary>
		/// Set up the buffer and its pointers.
		/// </summary>
		/// <param name="InVertexBuffer">The vertex buffer.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		protected internal abstract void Setup( VertexBuffer InVertexBuffer );
        /* ----- END Methods ----- */
    }
}
