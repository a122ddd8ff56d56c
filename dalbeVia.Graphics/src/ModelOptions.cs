/*
 * Holds a model load scale and a binary-source flag, both settable only in the constructor; Binary
 * is one shared instance with scale 1 and the flag set.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public sealed class ModelOptions : ContentOptions
{
    public static readonly ModelOptions Binary = new ModelOptions(1.0f, true);

    public float Scale { get; private set; }
    public bool  IsBinarySource { get; private set; }

    public ModelOptions(float InScale, bool InIsBinarySource)
    {
        Scale          = InScale;
        IsBinarySource = InIsBinarySource;
    }
}
