using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the class responsible for buffering indices.
	/// </summary>
	public abstract class IndexBuffer : GraphicsBuffer
	{
		/* ----- Properties ----- */
		// Public //
		public EIndexElementType Type { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Protected //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InGraphics">The graphics device.</param>
        /// <param name="InType">The index buffer type.</param>
        /// <param name="InUsage">The buffer usage.</param>
        /// <param name="InCount">The index count.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        protected IndexBuffer( GraphicsDevice InGraphics, EIndexElementType InType, EBufferUsage InUsage, int InCount ) : base( InGraphics, InUsage, InCount )
		{
			// Type must be set before GetElementSize, which reads it.
			Type = InType;
			// Short gives 2 bytes per index; every other type gives 4.
			ElementSize = GetElementSize();
		}

		/// <summary>
		/// Get the element size.
		/// </summary>
		/// <returns>The element size.</returns>
		protected override int GetElementSize()
		{
			// Any type other than Short is treated as 4-byte indices.
			return ( Type == EIndexElementType.Short ? sizeof( short ) : sizeof( int ) );
		}

		/// <summary>
		/// Bind this index buffer and clear the last bound if the index buffer has changed.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		protected override void Bind()
		{
			// Skips the platform call when this buffer is already current; the device updates
			// State.IndexBuffer afterwards.
			if ( Graphics.State.IndexBuffer == this )
			{
				return;
			}

			// Finish Binding
			base.Bind();
		}

		/// <summary>
		/// Release this index buffer and clear the last bound if this index buffer is bound.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		protected override void Release()
		{
			// Releasing a buffer that is not current does nothing, so it cannot unbind another
			// buffer.
			if ( Graphics.State.IndexBuffer != this )
			{
				return;
			}

			// Finish releasing
			base.Release();
        }
        /* ----- END Methods ----- */
    }
}
