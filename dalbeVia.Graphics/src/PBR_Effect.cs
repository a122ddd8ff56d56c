/*
 * Builds a physically based shading effect with three techniques. Technique 0 pairs an instanced
 * PBR vertex shader and a fragment shader, with non-premultiplied blending, the default
 * depth-stencil state and counter-clockwise culling. Techniques 1 and 2 use debug line programs
 * with geometry shaders and set no pipeline states, so they inherit the states already on the
 * device. The properties are filled by reflection in the base constructor after CreateTechniques
 * returns, and each binds to the uniform named "u" plus the property name.
 */
using System.Collections.Generic;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public class PBR_Effect : Effect
    {
        /// <summary>
        /// The attribute takes its defaults, so Override is false and the pass stores a null
        /// sampler; the texture still gets its own unit.
        /// </summary>
        [TextureSampler]
        public EffectParameter_Texture BaseColorTex { get; private set; }

        [TextureSampler]
        public EffectParameter_Texture NormalMapTex { get; private set; }

        [TextureSampler]
        public EffectParameter_Texture ORMTex { get; private set; }

        /// <summary>
        /// A property the device can't create remains null, and one that no program declares is
        /// logged as unused.
        /// </summary>
        public EffectParameter_Int32 HasBaseColor { get; private set; }
        public EffectParameter_Int32 HasNormalMap { get; private set; }
        public EffectParameter_Int32 HasORM { get; private set; }
        public EffectParameter_Int32 AlphaTestEnabled { get; private set; }
        public EffectParameter_Int32 Unlit { get; private set; }
        public EffectParameter_Mat4 ViewMatrix { get; private set; }
        public EffectParameter_Mat4 ProjectionMatrix { get; private set; }
        public EffectParameter_Vec3 CameraPosition { get; private set; }
        public EffectParameter_Vec3 LightDirection { get; private set; }
        public EffectParameter_Vec3 LightColor { get; private set; }
        public EffectParameter_Vec3 FogColor { get; private set; }
        public EffectParameter_Single FogStart { get; private set; }
        public EffectParameter_Single FogEnd { get; private set; }
        public EffectParameter_Single LineLength { get; private set; }

        /// <summary>
        /// The base constructor calls CreateTechniques and then fills these properties, so they are
        /// set by the time this constructor body runs.
        /// </summary>
        public PBR_Effect(GraphicsDevice GraphicsDevice) : base(GraphicsDevice)
        {
        }

        /// <summary>
        /// Runs inside the base constructor, before this class's constructor body, and uses only
        /// the GraphicsDevice set by the base.
        /// </summary>
        protected override IList<EffectTechnique> CreateTechniques()
        {
            Shader tVert = GraphicsDevice.CreateShader(EShaderType.Vertex,
                Resources.Get("PBR_VertexInstanced.glsl"));
            Shader tFrag = GraphicsDevice.CreateShader(EShaderType.Fragment,
                Resources.Get("PBR_Fragment.glsl"));

            // The debug vertex and fragment sources are loaded again for the third program, so
            // each program gets its own Shader instances.
            Shader tLineVert = GraphicsDevice.CreateShader(EShaderType.Vertex,
                Resources.Get("DebugVertexInstanced.glsl"));
            Shader tLineGeom = GraphicsDevice.CreateShader(EShaderType.Geometry,
                Resources.Get("DebugGeometryTriangles.glsl"));
            Shader tLineFrag = GraphicsDevice.CreateShader(EShaderType.Fragment,
                Resources.Get("DebugFragment.glsl"));

            Shader tLine2Vert = GraphicsDevice.CreateShader(EShaderType.Vertex,
                Resources.Get("DebugVertexInstanced.glsl"));
            Shader tLine2Geom = GraphicsDevice.CreateShader(EShaderType.Geometry,
                Resources.Get("DebugGeometryTBN.glsl"));
            Shader tLine2Frag = GraphicsDevice.CreateShader(EShaderType.Fragment,
                Resources.Get("DebugFragment.glsl"));

            ShaderProgram tProg01 = GraphicsDevice.CreateShaderProgram(new List<Shader>()
            {
                tVert,
                tFrag
            });

            ShaderProgram tProg02 = GraphicsDevice.CreateShaderProgram(new List<Shader>()
            {
                tLineVert,
                tLineGeom,
                tLineFrag
            });

            ShaderProgram tProg03 = GraphicsDevice.CreateShaderProgram(new List<Shader>()
            {
                tLine2Vert,
                tLine2Geom,
                tLine2Frag
            });

            // The first entry becomes CurrentTechnique by default, so drawing uses the lit PBR
            // pass unless a debug technique is chosen.
            return new List<EffectTechnique>()
            {
                new EffectTechnique(new[]
                {
                    new EffectPass(this, tProg01, BlendState.NonPremultiplied, DepthStencilState.Default,
                        RasterizerState.CullCounterClockwise)
                }),
                new EffectTechnique(new[]
                {
                    new EffectPass(this, tProg02)
                }),
                new EffectTechnique(new[]
                {
                    new EffectPass(this, tProg03)
                })
            };
        }
    }
}
