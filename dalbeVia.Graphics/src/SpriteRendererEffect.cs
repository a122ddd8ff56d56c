/*
 * Base class for sprite effects; it exposes the projection matrix and base-color texture that
 * SpriteRenderer sets while replaying commands.
 */
namespace dalbeVia.Graphics
{
    public abstract class SpriteRendererEffect : Effect
    {
        public EffectParameter_Mat4 ProjectionMatrix { get; protected set; }

        [TextureSampler]
        public EffectParameter_Texture BaseColorTex { get; protected set; }

        protected SpriteRendererEffect(GraphicsDevice InGraphicsDevice) : base(InGraphicsDevice)
        {

        }
    }
}
