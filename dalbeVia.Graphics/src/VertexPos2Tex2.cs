using System.Numerics;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// 2D position and texture coordinates, 16 bytes. The offsets must match the field order below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPos2Tex2 : IVertexStructure
    {
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[] { new VertexElement(VertexElementFormat.Vector2, 0), new VertexElement(VertexElementFormat.Vector2, 8) }, 16);

        public Vector2 Position;
        public Vector2 TexCoords;

        VertexDeclaration IVertexStructure.VertexDeclaration { get { return VertexDeclaration; } }
    }
}
