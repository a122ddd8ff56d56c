/*
 * Pairs an integer command ID, for which five constants are defined, with an untyped payload
 * object.
 */
namespace dalbeVia.Graphics;

public class SpriteCommand
{
    public const int DRAW_ID = 0;
    public const int TEXTURE_ID = 1;
    public const int BLEND_ID = 2;
    public const int CLIP_ID = 3;
    public const int CLEAR_ID = 4;

    public int ID;
    public object Object;
}
