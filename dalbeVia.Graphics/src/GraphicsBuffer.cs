using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the base class for any buffer used to store data for the device to use.
	/// </summary>
	public abstract class GraphicsBuffer : GraphicsResource
	{
		/* ----- Properties ----- */
		public EBufferUsage Usage { get; protected set; }

		/// <summary>
		/// Bytes per element, set by each subclass constructor from GetElementSize.
		/// </summary>
		public int ElementSize { get; protected set; }

		/// <summary>
		/// Capacity in elements, always above zero; SetData checks offsets against it, and Resize
		/// does not update it here.
		/// </summary>
		public int Count { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Set the index data.
        /// </summary>
        /// <typeparam name="T">Must be a structure.</typeparam>
        /// <param name="InData">The index data.</param>
        public void SetData<T>( T[] InData ) where T : struct
		{
			// Checked here as well because InData.Length is read before the full overload runs.
			if ( InData == null )
			{
				throw new ArgumentNullException( "InData" );
			}

			// Writes the whole array from the start of the buffer; an empty array fails the count
			// check.
			SetData( InData, 0, InData.Length, 0 );
		}

		/// <summary>
		/// Set the index data.
		/// </summary>
		/// <typeparam name="T">Must be a structure.</typeparam>
		/// <param name="InData">The index data.</param>
		/// <param name="InStart">The start index.</param>
		/// <param name="InCount">The number of indices.</param>
		public void SetData<T>( T[] InData, int InStart, int InCount ) where T : struct
		{
			SetData( InData, InStart, InCount, 0 );
		}

		/// <summary>
		/// Set the index data.
		/// </summary>
		/// <typeparam name="T">Must be a structure.</typeparam>
		/// <param name="InData">The index data.</param>
		/// <param name="InStart">The start index.</param>
		/// <param name="InCount">The number of indices.</param>
		/// <param name="InOffset">The number of elements from the start of the buffer being updated.</param>
		public void SetData<T>( T[] InData, int InStart, int InCount, int InOffset ) where T : struct
		{
			if ( InData == null )
			{
				throw new ArgumentNullException( "InData" );
			}

			// InStart must index an existing element, so an empty array always throws here.
			if ( InStart < 0 || InStart >= InData.Length )
			{
				throw new ArgumentOutOfRangeException( "InStart" );
			}

			// Offset is counted in elements, not bytes.
			if ( InOffset < 0 || InOffset >= Count )
			{
				throw new ArgumentOutOfRangeException( "InOffset" );
			}

			// Both ranges must fit: with Count 10, offset 8 and 3 elements, 8 + 3 > 10 throws.
			if ( InCount <= 0 || InStart + InCount > InData.Length || InOffset + InCount > Count )
			{
				throw new ArgumentOutOfRangeException( "InCount" );
			}

			// Calls the platform bind directly, skipping the bound-buffer check, so the upload
			// goes to this buffer whatever is current in State.
			Bind_Platform();
			SetData_Platform( InData, InStart, InCount, InOffset );
		}

		/// <summary>
		/// Resize the buffer.
		/// </summary>
		/// <param name="InCount">The element count.</param>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public void Resize( int InCount )
		{
			// Immutable buffers keep the size they were created with.
			if ( Usage == EBufferUsage.Immutable )
			{
				throw new InvalidOperationException( "Usage" );
			}

			if ( InCount <= 0 )
			{
				throw new ArgumentOutOfRangeException( "InCount" );
			}

			// The platform bind is called directly, as in SetData, so the resize goes to this
			// buffer.
			Bind_Platform();
			Resize_Platform( InCount );
		}

		// Protected //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <param name="InUsage">The buffer usage.</param>
		/// <param name="InCount">The element count.</param>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		protected GraphicsBuffer( GraphicsDevice InGraphics, EBufferUsage InUsage, int InCount ) : base( InGraphics )
		{
			// A zero or negative count is rejected before any subclass state is set.
			if ( InCount <= 0 )
			{
				throw new ArgumentOutOfRangeException( "InCount" );
			}

			// Usage is stored before subclasses run, so Resize can check for Immutable later.
			Usage = InUsage;
			Count = InCount;
		}

		/// <summary>
		/// Get this buffer's element size.
		/// </summary>
		/// <returns>The element size.</returns>
		protected abstract int GetElementSize();

		/// <summary>
		/// Update the data of the buffer.
		/// </summary>
		/// <typeparam name="T">Must be a structure.</typeparam>
		/// <param name="InData">The data.</param>
		/// <param name="InStart">The index start.</param>
		/// <param name="InCount">The index count.</param>
		/// <param name="InOffset">The offset of this buffer.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		protected abstract void SetData_Platform<T>( T[] InData, int InStart, int InCount, int InOffset ) where T : struct;

		/// <summary>
		/// Resize the buffer.
		/// </summary>
		/// <param name="InCount">The number of elements.</param>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		protected abstract void Resize_Platform( int InCount );
        /* ----- END Methods ----- */
    }
}
