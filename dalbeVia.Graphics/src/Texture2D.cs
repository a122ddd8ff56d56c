using System;
using System.Numerics;
using System.Runtime.InteropServices;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a 2D texture.
	/// </summary>
	public abstract class Texture2D : Texture
	{
		/* ----- Properties ----- */
		public int Width { get; protected set; }

		public int Height { get; protected set; }

		/// <summary>
		/// Size as float components for vector maths, unlike RenderTarget.Size, which uses
		/// integers.
		/// </summary>
		public Vector2 Size { get { return new Vector2( Width, Height ); } }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="InGraphics">The graphics device.</param>
        /// <param name="InFormat">The surface format.</param>
        /// <param name="InWidth">The width.</param>
        /// <param name="InHeight">The height.</param>
        /// <param name="InMipMap">True to mip map or smooth.</param>
        protected Texture2D( GraphicsDevice InGraphics, ESurfaceFormat InFormat, int InWidth, int InHeight, bool InMipMap ) : base( InGraphics, InFormat )
		{
			// Sizes are stored as given; CreateTexture2D is where out-of-range sizes are meant to
			// be rejected.
			Width = InWidth;
			Height = InHeight;
			// With mip maps, levels follow GetNumLevels; a 1x1 texture has one level either way.
			NumLevels = ( InMipMap ? GetNumLevels( InWidth, InHeight ) : 1 );
		}

		/// <summary>
		/// Create a white texture.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <returns>A white 2D texture.</returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		public static Texture2D CreateWhiteTex( GraphicsDevice InGraphics )
		{
			// A 1x1 colour texture without mip maps, so level 0 is its only level.
			Texture2D texture = InGraphics.CreateTexture2D( ESurfaceFormat.Color, 1, 1, false );
			
			// Four bytes hold one pixel with all channels at full value.
			IntPtr data = Marshal.AllocHGlobal( 4 );
			Marshal.Copy( new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0, data, 4 );

			// Level 0 is filled from unmanaged memory, which is freed right after the upload.
			texture.SetData( data, 0 );

			Marshal.FreeHGlobal( data );

			return texture;
		}

		/// <summary>
		/// Four bytes a pixel, as the Color format holds them; each level halves down to 1.
		/// </summary>
		protected override long GetLevelByteSize( int InLevel )
		{
			return (long)Math.Max( 1, Width >> InLevel ) * Math.Max( 1, Height >> InLevel ) * 4;
		}

		/// <summary>
		/// Read the texture content into local memory.
		/// </summary>
		/// <param name="InDataPtr">The content.</param>
		public override void SetLocalData( IntPtr InDataPtr )
		{
			// Assumes the source holds Width*Height 4-byte pixels; a shorter buffer means reading
			// past its end.
			StoredPixels = new Color[ Width * Height ];

			// Sizeof int is 4
			byte[] tempData = new byte[ StoredPixels.Length * 4 ];
			
			// Read
			Marshal.Copy( InDataPtr, tempData, 0, tempData.Length );

			// From RGBA to ARGB
			for ( int i = 0; i < tempData.Length; i += 4 )
			{
				// Color.FromArgb takes (a, r, g, b): with source bytes [b0, b1, b2, b3] this gives
				// a=b3, r=b2, g=b1, b=b0.
				StoredPixels[ i / 4 ] = Color.FromArgb( tempData[ i + 3 ], tempData[ i + 2 ], tempData[ i + 1 ], tempData[ i ] );
			}
		}

		/// <summary>
		/// Resize the texture.
		/// </summary>
		/// <param name="InWidth">The width.</param>
		/// <param name="InHeight">The height.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		public void Resize( int InWidth, int InHeight )
		{
			// Same size does nothing; Width and Height are not updated here, so Resize_Platform
			// must set them.
			if ( Width != InWidth || Height != InHeight )
			{
				Resize_Platform( InWidth, InHeight );
			}
		}

		/// <summary>
		/// Resize the texture.
		/// </summary>
		/// <param name="InWidth">The width.</param>
		/// <param name="InHeight">The height.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected abstract void Resize_Platform( int InWidth, int InHeight );
        /* ----- END Methods ----- */
    }
}
