using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the class responsible for buffering vertices.
	/// </summary>
	public abstract class VertexBuffer : GraphicsBuffer
	{
		/* ----- Properties ----- */
		public VertexDeclaration VertexDeclaration { get; protected set; }

		/// <summary>
		/// Required: the constructor rejects null, and Bind/Release call it without a null check.
		/// </summary>
		public VertexPointerStore VertexPointerStore { get; protected set; }

		/// <summary>
		/// Non-negative; passed to the platform store through Setup.
		/// </summary>
		public int PointerOffset { get; protected set; }

		/// <summary>
		/// Zero or more; 0 is the factory's default.
		/// </summary>
		public int InstanceFrequency { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Overwrite the vertex pointer store.
        /// </summary>
        /// <param name="InVertexPointerStore">The vertex pointer store.</param>
        /// <remarks><see cref="VertexPointerStore.Setup"/> is called when this method is called.</remarks>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public void SetVertexPointerStore( VertexPointerStore InVertexPointerStore )
		{
			// Replacing the store rebinds this buffer with the new store and runs its Setup.
			if ( InVertexPointerStore == null )
			{
				throw new ArgumentNullException( "InVertexPointerStore" );
			}
			
			// If this buffer is current, the old store's pointers are released and the new one's bound.
			bool IsCurrent = Graphics.State.VertexBuffer == this;
			if ( IsCurrent )
			{
				VertexPointerStore.Release_Internal();
			}
			VertexPointerStore = InVertexPointerStore;
			// Setup records its pointers from this buffer, so the platform bind comes first.
			Bind_Platform();
			VertexPointerStore.Setup( this );
			if ( IsCurrent )
			{
				VertexPointerStore.Bind_Internal();
			}
		}

		// Protected //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics"></param>
		/// <param name="InVertexDeclaration">The vertex declaration.</param>
		/// <param name="InUsage">The buffer usage.</param>
		/// <param name="InCount">The number of vertices.</param>
		/// <param name="InVertexPointerStore">The vertex pointer store.</param>
		/// <param name="InPointerOffset">The initial pointer offset.</param>
		/// <param name="InInstanceFrequency">The draw instances frequency.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		protected VertexBuffer( GraphicsDevice InGraphics, VertexDeclaration InVertexDeclaration, EBufferUsage InUsage, int InCount, VertexPointerStore InVertexPointerStore, int InPointerOffset, int InInstanceFrequency ) : base( InGraphics, InUsage, InCount )
		{
			// Checks run after the base constructor, which has already rejected InCount <= 0, so
			// the InCount check below never fires.
			if ( InVertexDeclaration == null )
			{
				throw new ArgumentNullException( "InVertexDeclaration" );
			}

			// A store is mandatory here even though CreateVertexBuffer defaults it to null, so the
			// device must supply one.
			if ( InVertexPointerStore == null )
			{
				throw new ArgumentNullException( "InVertexPointerStore" );
			}

			// Never reached, because the base constructor already throws for InCount <= 0.
			if ( InCount < 0 )
			{
				throw new ArgumentOutOfRangeException( "InCount" );
			}
			
			// Offsets and frequency may be zero but not negative.
			if ( InPointerOffset < 0 )
			{
				throw new ArgumentOutOfRangeException( "InPointerOffset" );
			}
			
			if ( InInstanceFrequency < 0 )
			{
				throw new ArgumentOutOfRangeException( "InInstanceFrequency" );
			}

			// Properties are set before GetElementSize, SetupBuffer and the store Setup, which
			// read them.
			VertexDeclaration = InVertexDeclaration;
			VertexPointerStore = InVertexPointerStore;
			PointerOffset = InPointerOffset;
			InstanceFrequency = InInstanceFrequency;

			// The element size comes from the declaration's VertexStride, which is 0 if the
			// one-argument VertexDeclaration constructor was used.
			ElementSize = GetElementSize();
			// The platform buffer has to exist before the store records pointers to it.
			SetupBuffer( InUsage, InCount );
			
			// Setup runs last, once the buffer and its properties are ready.
			VertexPointerStore.Setup( this );
		}

		/// <summary>
		/// Setup the vertex buffer.
		/// </summary>
		/// <param name="InUsage">The buffer usage.</param>
		/// <param name="InCount">The element count.</param>
		protected abstract void SetupBuffer( EBufferUsage InUsage, int InCount );

		/// <summary>
		/// Get this buffer's element size.
		/// </summary>
		/// <returns>The element size.</returns>
		protected override int GetElementSize()
		{
			// Stride in bytes per vertex, as stored in the declaration.
			return VertexDeclaration.VertexStride;
		}

		/// <summary>
		/// Bind this vertex buffer and clear the last bound if the vertex buffer has changed.
		/// </summary>
		protected override void Bind()
		{
			// Returns early when current, so the pointers are not bound twice.
			if ( Graphics.State.VertexBuffer == this )
			{
				return;
			}

			// Bind pointers
			VertexPointerStore.Bind_Internal();

			// Finish binding
			base.Bind();
		}
		/// <summary>
		/// Release this vertex buffer and clear the last bound if this vertex buffer is bound.
		/// </summary>
		protected override void Release()
		{
			// Only the current buffer releases its pointers and the platform binding.
			if ( Graphics.State.VertexBuffer != this )
			{
				return;
			}

			// Release pointers
			VertexPointerStore.Release_Internal();

			// Finish releasing
			base.Release();
        }
        /* ----- END Methods ----- */
    }
}
