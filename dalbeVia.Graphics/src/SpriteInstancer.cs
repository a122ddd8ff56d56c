/*
 * Draws sprites with GPU instancing: one static unit quad is uploaded once, and each queued draw
 * becomes a 64-byte per-instance record holding position, size, color, normalized source
 * rectangle, origin, rotation and effect flags. The base SpriteRenderer decides where batches
 * begin and end, applies the effect passes, and then calls RenderBatch with a range of its command
 * list. This class copies the draw commands in that range into a CPU array, uploads them to a
 * growable dynamic instance buffer and issues one instanced draw of six indices.
 * SpriteInstancerEffect supplies the shader program.
 */
using System;
using System.Numerics;

using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public struct SpriteInstance : IVertexStructure
    {
        /// <summary>
        /// Element offsets follow the field order and sizes (8, 8, 16, 16, 8, 4 and 4 bytes, stride
        /// 64), so reordering or resizing a field means changing this declaration too.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[] { new VertexElement(VertexElementFormat.Vector2, 0), new VertexElement(VertexElementFormat.Vector2, 8), new VertexElement(VertexElementFormat.Vector4, 16), new VertexElement(VertexElementFormat.Vector4, 32), new VertexElement(VertexElementFormat.Vector2, 48), new VertexElement(VertexElementFormat.Single, 56), new VertexElement(VertexElementFormat.Single, 60) }, 64);

        public Vector2 InstancePosition;
        public Vector2 InstanceSize;
        public Vector4 InstanceColor;
        public Vector4 InstanceSourceRect;
        public Vector2 InstanceOrigin;
        public float InstanceRotation;
        public uint InstanceEffectFlags;

        VertexDeclaration IVertexStructure.VertexDeclaration { get { return VertexDeclaration; } }
    }
    public sealed class SpriteInstancer : SpriteRenderer
    {
        private const int INITIAL_INSTANCES = 100;

        private VertexBuffer _InstanceBuffer;
        private VertexPos2Tex2[] _Vertices;
        private SpriteInstance[] _InstanceData;

        protected override VertexBuffer VertexBuffer { get; set; }
        protected override IndexBuffer IndexBuffer { get; set; }
        protected override SpriteRendererEffect DefaultEffect { get; set; }

        public SpriteInstancer(GraphicsDevice InGraphics) : base(InGraphics)
        {
        }

        /// <summary>
        /// The instance buffer is released whatever InDisposing is; the base then disposes the quad
        /// buffers and the default effect.
        /// </summary>
        protected override void Dispose(bool InDisposing)
        {
            _InstanceBuffer?.Dispose();

            base.Dispose(InDisposing);
        }

        protected override void CreateDefaultEffect()
        {
            DefaultEffect = new SpriteInstancerEffect(Graphics);
        }
        /// <summary>
        /// This runs from the base constructor, so only Graphics and static members are ready. Each
        /// corner of the unit quad serves as both the position and the texture coordinate of its
        /// vertex.
        /// </summary>
        protected override void SetupBuffers()
        {
            _InstanceData = new SpriteInstance[MaxBatchSize];
            _Vertices = new VertexPos2Tex2[VerticesPerSprite];
            for (int i = 0; i < _Vertices.Length; i++)
            {
                _Vertices[i].Position = QuadVertices[i];
                _Vertices[i].TexCoords = QuadVertices[i];
            }

            VertexBuffer = Graphics.CreateVertexBuffer(VertexPos2Tex2.VertexDeclaration, EBufferUsage.Static, _Vertices.Length, null, 0, 0);
            VertexBuffer.SetData(_Vertices);

            IndexBuffer = Graphics.CreateIndexBuffer(EIndexElementType.Short, EBufferUsage.Static, QuadIndices.Length);
            IndexBuffer.SetData(QuadIndices);

            // The buffer starts with room for 100 instances and is resized in RenderBatch when a
            // batch needs more.
            _InstanceBuffer = Graphics.CreateVertexBuffer(SpriteInstance.VertexDeclaration, EBufferUsage.Dynamic, INITIAL_INSTANCES, VertexBuffer.VertexPointerStore, 2, 1);
        }

        /// <summary>
        /// The base calls this once per effect pass, so the instance data is rebuilt and
        /// re-uploaded for every pass.
        /// </summary>
        protected override void RenderBatch(int InStart, int InCount)
        {
            // The array grows in MaxBatchSize steps until the range fits: a 5000-command range
            // grows it from 2048 to 4096 to 6144 slots.
            while(InCount > _InstanceData.Length)
            {
                Array.Resize(ref _InstanceData, _InstanceData.Length + MaxBatchSize);
            }

            int Drawn = 0;
            for(int i = 0; i < InCount; i++)
            {
                var Command = SpriteCommands[InStart + i];
                // Only draw commands carry a SpriteDesc; other commands are skipped, and Drawn
                // counts just the copied sprites.
                if (Command.ID != CommandDraw) continue;

                var Descriptor = Command.Object as SpriteDesc;

                _InstanceData[Drawn].InstancePosition = Descriptor.Position;
                _InstanceData[Drawn].InstanceSize = Descriptor.Size;
                _InstanceData[Drawn].InstanceColor = Descriptor.Color;
                _InstanceData[Drawn].InstanceSourceRect = Descriptor.SourceRect;
                _InstanceData[Drawn].InstanceOrigin = Descriptor.Origin;
                _InstanceData[Drawn].InstanceRotation = Descriptor.Rotation;
                _InstanceData[Drawn].InstanceEffectFlags = (uint)Descriptor.EffectFlags;

                Drawn++;
            }

            if (Drawn <= 0)
            {
                return;
            }

            // The buffer grows to exactly Drawn and is never shrunk, so it keeps the largest batch
            // size seen.
            if (Drawn > _InstanceBuffer.Count)
            {
                _InstanceBuffer.Resize(Drawn);
            }

            _InstanceBuffer.SetData(_InstanceData, 0, Drawn);
            // The six indices of the shared quad are drawn Drawn times, once per instance record.
            Graphics.DrawInstancedPrimitives(EPrimitiveType.TriangleList, 0, QuadIndices.Length, Drawn, 0);
        }
    }

    public class SpriteInstancerEffect : SpriteRendererEffect
    {
        public SpriteInstancerEffect(GraphicsDevice InGraphicsDevice) : base(InGraphicsDevice)
        {
        }

        /// <summary>
        /// Builds a single technique with one pass from the two GLSL resources, using
        /// DepthStencilState.None and passing null for the blend and rasterizer states.
        /// </summary>
        protected override System.Collections.Generic.IList<EffectTechnique> CreateTechniques()
        {
            var vertexShader = GraphicsDevice.CreateShader(EShaderType.Vertex, Resources.Get("SpriteInstancerVertex.glsl"));
            var fragmentShader = GraphicsDevice.CreateShader(EShaderType.Fragment, Resources.Get("SpriteInstancerFragment.glsl"));
            var program = GraphicsDevice.CreateShaderProgram(new System.Collections.Generic.List<Shader>() { vertexShader, fragmentShader });

            var techniques = new System.Collections.Generic.List<EffectTechnique>(new EffectTechnique[]
            {
                new EffectTechnique(
                    new EffectPass[] { new EffectPass(this, program, (BlendState)null, DepthStencilState.None, (RasterizerState)null) })
            });

            return techniques;
        }
    }
}
