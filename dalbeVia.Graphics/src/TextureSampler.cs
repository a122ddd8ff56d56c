/*
 * Abstract sampler resource holding the min and mag filters and S and T wrap modes it is built
 * with; private setters fix them for its lifetime, and binding runs through the inherited
 * Bind_Platform and Release_Platform hooks.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Represents a texture sampler.
    /// <see href="https://www.khronos.org/opengl/wiki/Sampler_Object"/>
    /// </summary>
    public abstract class TextureSampler : GraphicsResource
    {
		/* ----- Properties ----- */
		public ETextureMinFilter MinFilter { get; private set; }
		public ETextureMagFilter MagFilter { get; private set; }
		public ETextureWrapMode WrapS { get; private set; }
		public ETextureWrapMode WrapT { get; private set; }
        /* ----- END Properties ----- */

        /* ----- Methods ----- */
        // Public //
        public TextureSampler( GraphicsDevice InGraphics, ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT ) : base( InGraphics )
		{
			// Stored as given, without range checks here.
			MinFilter = InMinFilter;
			MagFilter = InMagFilter;
			WrapS = InWrapS;
			WrapT = InWrapT;
        }
        /* ----- END Methods ----- */
    }
}
