/*
 * Binds the model renderer to VertexPos3Nor3Tan3Tex2 vertices and PhongEffect.
 */
namespace dalbeVia.Graphics;

public class PhongModelRenderer : ModelRenderer<VertexPos3Nor3Tan3Tex2, PhongEffect>
{
    public PhongModelRenderer(GraphicsDevice InGraphics)
        : base(InGraphics) { }
}
