/*
 * Holds one sprite's position, size, color, source rectangle, origin, effect flags and rotation;
 * DefaultSourceRect is (0, 0, 1, 1).
 */
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public class SpriteDesc
{
    public static readonly Vector4 DefaultSourceRect = new Vector4(0, 0, 1, 1);

    public Vector2 Position;
    public Vector2 Size;
    public Vector4 Color;
    public Vector4 SourceRect;
    public Vector2 Origin;
    public ESpriteEffectFlags EffectFlags;
    public float Rotation;
}
