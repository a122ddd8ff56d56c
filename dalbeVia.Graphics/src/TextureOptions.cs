/*
 * Carries the texture flags that the texture loader reads.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public sealed class TextureOptions : ContentOptions
{
    public ETextureFlags Flags { get; private set; }

    public TextureOptions(ETextureFlags InFlags)
    {
        Flags = InFlags;
    }
}
