/*
 * Wraps one OpenGL 2D texture object, created in the constructor and deleted on dispose. Every
 * operation that touches texture state binds the texture first and does not restore the previous
 * binding. A texture ID of 0 makes the parameter, mipmap and dispose calls do nothing. Uploads go
 * through InternalSetData, which sizes each mip level from Width and Height, and resizing
 * reallocates level 0 with no pixel data.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	internal sealed class OGLTexture2D : Texture2D
	{
		private readonly EOGLTextureTarget _Target;

		private readonly UInt32 _TextureID;
		public UInt32 ID { get { return _TextureID; } }

	
		public OGLTexture2D( GraphicsDevice InGraphics, ESurfaceFormat InFormat, Int32 InWidth, Int32 InHeight, Boolean InMipMap )
			: base( InGraphics, InFormat, InWidth, InHeight, InMipMap )
		{
			_Target = EOGLTextureTarget.Texture2D;

			_TextureID = OGL.GenTexture();
		}

		/// <summary>
		/// Texture parameters are stored on the texture object itself, so the texture must be bound
		/// before each TexParameter call.
		/// </summary>
		public override void SetDefaultParameters( ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT )
		{
			if( _TextureID != 0u )
			{
				OGL.BindTexture( _Target, _TextureID );

				OGL.TexParameter( _Target, EOGLSamplerParameterName.MinFilter, (Int32)EnumMapper.Get<EOGLTextureMinFilter>( InMinFilter ) );
				OGL.TexParameter( _Target, EOGLSamplerParameterName.MagFilter, (Int32)EnumMapper.Get<EOGLTextureMagFilter>( InMagFilter ) );
				OGL.TexParameter( _Target, EOGLSamplerParameterName.WrapS, (Int32)EnumMapper.Get<EOGLTextureWrapMode>( InWrapS ) );
				OGL.TexParameter( _Target, EOGLSamplerParameterName.WrapT, (Int32)EnumMapper.Get<EOGLTextureWrapMode>( InWrapT ) );
			}
		}
		public override void GenerateMipMap()
		{
			if( _TextureID != 0u )
			{
				OGL.BindTexture( _Target, _TextureID );
				OGL.GenerateMipMap( _Target );
			}
		}

		/// <summary>
		/// The texture is deleted whether or not InDisposing is set.
		/// </summary>
		protected override void Dispose( Boolean InDisposing )
		{
			if( _TextureID != 0u )
				OGL.DeleteTextures( new UInt32[] { _TextureID } );
		}


		protected override void Bind_Platform()
		{
			OGL.BindTexture( _Target, _TextureID );
		}

		protected override void Release_Platform()
		{
			OGL.BindTexture( _Target, 0u );
		}


		/// <summary>
		/// For a 10x3 texture, level 2 is uploaded as 2x1: 10&gt;&gt;2 is 2, and 3&gt;&gt;2 is 0,
		/// raised to 1.
		/// </summary>
		protected override void InternalSetData( IntPtr InDataPtr, Int32 InLevel )
		{
			EOGLPixelFormat format, internalFormat;
			EOGLPixelType type;
			GetOGLFormat( out format, out internalFormat, out type );

			OGL.BindTexture( _Target, _TextureID );
			// Each level above 0 halves Width and Height, down to a minimum of 1.
			OGL.TexImage2D( _Target, InLevel, internalFormat, Math.Max( 1, Width >> InLevel ), Math.Max( 1, Height >> InLevel ), format, type, InDataPtr );
		}

		protected override void Resize_Platform( Int32 InWidth, Int32 InHeight )
		{
			Width = InWidth;
			Height = InHeight;

			// IntPtr.Zero allocates level 0 at the new size without uploading pixels, so the
			// previous contents are discarded.
			InternalSetData( IntPtr.Zero, 0 );
		}


		private void GetOGLFormat( out EOGLPixelFormat OutFormat, out EOGLPixelFormat OutInternalFormat, out EOGLPixelType OutPixelType )
		{
			// Only the Color format is mapped, to 8-bit RGBA; any other format throws.
			if( Format == ESurfaceFormat.Color )
			{
				OutFormat = EOGLPixelFormat.Rgba;
				OutInternalFormat = EOGLPixelFormat.Rgba;
				OutPixelType = EOGLPixelType.UnsignedByte;
			}
			else { throw new NotSupportedException(); }
		}
	}
}
