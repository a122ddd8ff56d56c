/*
 * Binds the model renderer to VertexPos3Nor3Tan3Tex2 vertices and PBR_Effect.
 */
namespace dalbeVia.Graphics;

public class PBR_ModelRenderer : ModelRenderer<VertexPos3Nor3Tan3Tex2, PBR_Effect>
{
    public PBR_ModelRenderer(GraphicsDevice InGraphics)
        : base(InGraphics) { }
}
