using dalbeVia.Core;

namespace dalbeVia.Graphics;

/// <summary>
/// Carries the flags that control how a sprite font is loaded.
/// </summary>
public sealed class SpriteFontOptions : ContentOptions
{
    public ESpriteFontFlags Flags { get; private set; }

    public SpriteFontOptions(ESpriteFontFlags InFlags)
    {
        Flags = InFlags;
    }
}
