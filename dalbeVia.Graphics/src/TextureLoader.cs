/*
 * Decodes a PNG stream and builds a Color texture of the same size. The pixels are uploaded, and
 * filtering and wrapping are set from the option flags. Mipmaps are generated when the MipMap flag
 * asks for them, and the pixels are also kept locally when StorePixels is set.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

internal class TextureLoader : ContentLoader<TextureOptions>
{
    public TextureLoader(ContentManager InManager)
        : base(InManager)
    {
        LoadType = typeof(Texture2D);
    }

    public override IDisposable Load(Stream InData, TextureOptions InOptions)
    {
        var graphics = Manager.GetDevice<GraphicsDevice>();

        // With no options, the texture is filtered and mipmapped.
        var actual_options = InOptions ?? new TextureOptions(ETextureFlags.Filtered | ETextureFlags.MipMap);

        using var image          = PngImporterFactory.Create().Load(InData);
        var texture              = graphics.CreateTexture2D(ESurfaceFormat.Color, image.Width, image.Height, actual_options.Flags.HasFlag(ETextureFlags.MipMap));
        // A failed texture creation returns null before the image's pixels are locked.
        if (texture == null)
        {
            return null;
        }

        // The minification filter depends on both flags: mipmap with filtered gives
        // LinearMipmapLinear, mipmap alone gives NearestMipmapNearest, otherwise Linear or
        // Nearest.
        var min_filter = actual_options.Flags.HasFlag(ETextureFlags.MipMap) ? actual_options.Flags.HasFlag(ETextureFlags.Filtered) ? ETextureMinFilter.LinearMipmapLinear : ETextureMinFilter.NearestMipmapNearest : actual_options.Flags.HasFlag(ETextureFlags.Filtered) ? ETextureMinFilter.Linear : ETextureMinFilter.Nearest;
        var mag_filter = actual_options.Flags.HasFlag(ETextureFlags.Filtered) ? ETextureMagFilter.Linear : ETextureMagFilter.Nearest;
        // Clamp or Repeat is applied to both axes.
        var wrap_mode  = actual_options.Flags.HasFlag(ETextureFlags.Clamp) ? ETextureWrapMode.Clamp : ETextureWrapMode.Repeat;

        // The pixel data is valid only between LockBits and UnlockBits, so every step that uses
        // data comes in between.
        var data = image.LockBits();
        texture.SetData(data, 0);
        texture.SetDefaultParameters(min_filter, mag_filter, wrap_mode, wrap_mode);
        if (actual_options.Flags.HasFlag(ETextureFlags.MipMap))
        {
            // Generated after SetData, so the mip levels come from the uploaded pixels.
            texture.GenerateMipMap();
        }
        if (actual_options.Flags.HasFlag(ETextureFlags.StorePixels))
        {
            texture.SetLocalData(data);
        }

        image.UnlockBits(data);

        return texture;
    }
}
