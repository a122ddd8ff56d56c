using System.Numerics;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Position, normal, tangent and texture coordinates, 44 bytes. The offsets must match the
    /// field order below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPos3Nor3Tan3Tex2 : IVertexStructure
    {
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[] { new VertexElement(VertexElementFormat.Vector3, 0), new VertexElement(VertexElementFormat.Vector3, 12), new VertexElement(VertexElementFormat.Vector3, 24), new VertexElement(VertexElementFormat.Vector2, 36) }, 44);

        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Tangent;
        public Vector2 TexCoords;

        VertexDeclaration IVertexStructure.VertexDeclaration { get { return VertexDeclaration; } }
    }
}
