using System;
using System.Runtime.InteropServices;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the base class for textures.
	/// </summary>
	public abstract class Texture : GraphicsResource
	{
		/* ----- Properties ----- */
		public ESurfaceFormat Format { get; protected set; }

		/// <summary>
		/// Filled only by SetLocalData; null until then.
		/// </summary>
		public Color[] StoredPixels { get; protected set; }

		/// <summary>
		/// 1 for textures without mip maps; SetData checks the level against it.
		/// </summary>
		public int NumLevels { get; protected set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Get the number of texture levels. The number is acquired by the formula described in the OpenGL doc pages.
        /// <see href="https://www.khronos.org/opengl/wiki/Texture"/>
        /// </summary>
        /// <param name="InWidth">The width size.</param>
        /// <param name="InHeight">The height size.</param>
        /// <param name="InDepth">The depth size.</param>
        /// <returns></returns>
        protected static int GetNumLevels( int InWidth, int InHeight = 0, int InDepth = 0 )
		{
			// Counts the base level plus each halving down to 1: 256 gives 9, and 640x480 gives 10
			// (640, 320, 160, 80, 40, 20, 10, 5, 2, 1).
			int levels = 1;
			// The largest dimension sets the count; zero or one gives a single level.
			int size = Math.Max( Math.Max( InWidth, InHeight ), InDepth );

			// Loop until we can no longer divide
			while ( size > 1 )
			{
				// Integer halving rounds down, so non-power-of-two sizes still end at 1.
				size /= 2;
				levels++;
			}

			return levels;
        }

        /// <summary>
        /// Read the texture content into local memory.
        /// </summary>
        /// <param name="InDataPtr">The content.</param>
        public abstract void SetLocalData( IntPtr InDataPtr );


		/// <summary>
		/// Set the texture data for this level.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="InData">The content.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public void SetData<T>( T[] InData ) where T : struct
		{
			// Checked here as well because InData.Length is read before the full overload runs.
			if ( InData == null )
			{
				throw new ArgumentNullException();
			}

			// Uploads the whole array to level 0.
			SetData( InData, 0, InData.Length, 0 );
		}

		/// <summary>
		/// Set the texture data for this level.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="InData">The content.</param>
		/// <param name="InStart">The first element start.</param>
		/// <param name="InCount">The number of elements.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public void SetData<T>( T[] InData, int InStart, int InCount ) where T : struct
		{
			// This overload always writes level 0.
			SetData( InData, InStart, InCount, 0 );
		}

		/// <summary>
		/// Set the texture data for this level.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="InData">The content.</param>
		/// <param name="InStart">The first element start.</param>
		/// <param name="InCount">The number of elements.</param>
		/// <param name="InLevel">The level.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public void SetData<T>( T[] InData, int InStart, int InCount, int InLevel ) where T : struct
		{
			if ( InData == null )
			{
				throw new ArgumentNullException();
			}

			// The platform code reads a whole level from the array, so InCount must cover it.
			if ( InStart < 0 || InCount <= 0 || InStart + InCount > InData.Length || InLevel < 0 || InLevel >= NumLevels
				|| (long)InCount * Marshal.SizeOf( typeof( T ) ) < GetLevelByteSize( InLevel ) )
			{
				throw new ArgumentOutOfRangeException();
			}

			InternalSetData( InData, InStart, InCount, InLevel );
		}


		/// <summary>
		/// Set the texture data for this level.
		/// </summary>
		/// <param name="InDataPtr">The content.</param>
		/// <param name="InLevel">The level.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public void SetData( IntPtr InDataPtr, int InLevel )
		{
			// The pointer and level are passed on without checks; the caller must supply enough
			// bytes for the level.
			InternalSetData( InDataPtr, InLevel );
		}

		/// <summary>
		/// Set the default parameters of a texture.
		/// <remarks>This calls <see cref="GraphicsDevice.State.ActiveTextureUnit"/>.</remarks>
		/// </summary>
		/// <param name="InMinFilter">The minimizing filter.</param>
		/// <param name="InMagFilter">The magnification filter.</param>
		/// <param name="InWrapS">The texture wrap for S values.</param>
		/// <param name="InWrapT">The texture wrap for T values.</param>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		public abstract void SetDefaultParameters( ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT );

		/// <summary>
		/// Generate a mip map level
		/// <remarks>This is called when <see cref="GraphicsDevice.State.ActiveTextureUnit"/> is >= 0.</remarks>
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="OutOfMemoryException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		public abstract void GenerateMipMap();

		// Protected //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <param name="InFormat">The surface format.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		protected Texture( GraphicsDevice InGraphics, ESurfaceFormat InFormat ) : base( InGraphics )
		{
			// Width, height and level count are set by the derived constructors.
			Format = InFormat;
		}

		protected void InternalSetData<T>( T[] InData, int InStart, int InCount, int InLevel ) where T : struct
		{
			// The array is pinned so the GC cannot move it while the platform code reads from the
			// pointer.
			GCHandle handle = GCHandle.Alloc( InData, GCHandleType.Pinned );
			// Byte offset of element InStart: with 4-byte T and InStart 3, the pointer moves 12
			// bytes. InCount is not passed on.
			IntPtr ptr = new IntPtr( handle.AddrOfPinnedObject().ToInt64() + InStart * Marshal.SizeOf( typeof( T ) ) );

			// If this throws, the handle below is never freed and the array stays pinned.
			InternalSetData( ptr, InLevel );

			handle.Free();
        }

        /// <summary>
        /// The number of bytes the platform code reads for one level.
        /// </summary>
        /// <param name="InLevel">The level.</param>
        protected abstract long GetLevelByteSize( int InLevel );

        /// <summary>
        /// Paste texture level data.
        /// </summary>
        /// <param name="InDataPtr">The content.</param>
        /// <param name="InLevel">The level.</param>
        protected abstract void InternalSetData( IntPtr InDataPtr, int InLevel );
        /* ----- END Methods ----- */
    }
}
