/*
 * Wraps an OpenGL sampler object whose filter and wrap settings are fixed at construction and
 * deleted on dispose. Binding attaches it to the texture unit that is active in the device state
 * at that moment, and release clears that same unit.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	internal sealed class OGLTextureSampler : TextureSampler
	{
		private UInt32 _ID;


		public OGLTextureSampler( GraphicsDevice InGraphics, ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT )
			: base( InGraphics, InMinFilter, InMagFilter, InWrapS, InWrapT )
		{
			_ID = OGL.GenSampler();

			// A sampler ID of 0 leaves the parameters unset and makes dispose do nothing.
			if( _ID != 0u )
			{
				OGL.SamplerParameter( _ID, EOGLSamplerParameterName.MinFilter, (Int32)EnumMapper.Get<EOGLTextureMinFilter>( InMinFilter ) );
				OGL.SamplerParameter( _ID, EOGLSamplerParameterName.MagFilter, (Int32)EnumMapper.Get<EOGLTextureMagFilter>( InMagFilter ) );
				OGL.SamplerParameter( _ID, EOGLSamplerParameterName.WrapS, (Int32)EnumMapper.Get<EOGLTextureWrapMode>( InWrapS ) );
				OGL.SamplerParameter( _ID, EOGLSamplerParameterName.WrapT, (Int32)EnumMapper.Get<EOGLTextureWrapMode>( InWrapT ) );
			}
		}

		protected override void Dispose( Boolean InDisposing )
		{
			if( _ID != 0u )
				OGL.DeleteSamplers( new UInt32[] { _ID } );
		}


		/// <summary>
		/// The sampler goes to whichever unit is active at call time, so the unit has to be
		/// selected before Bind.
		/// </summary>
		protected override void Bind_Platform()
		{
			OGL.BindSampler( Graphics.State.ActiveTextureUnit, _ID );
		}

		protected override void Release_Platform()
		{
			OGL.BindSampler( Graphics.State.ActiveTextureUnit, 0u );
		}
	}
}
