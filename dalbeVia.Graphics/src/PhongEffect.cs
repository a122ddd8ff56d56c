/*
 * Builds a Phong shading effect with the same three-technique layout as the PBR effect. Technique
 * 0 is the lit instanced program with non-premultiplied blending, the default depth-stencil state
 * and counter-clockwise culling. Techniques 1 and 2 are debug line programs with geometry shaders
 * that set no states. Instead of Unlit and LightColor, it exposes ambient, diffuse and specular
 * intensity uniforms. The base constructor fills these properties by reflection, each bound to "u"
 * plus its name, such as "uAmbientIntensity".
 */
using System.Collections.Generic;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public class PhongEffect : Effect
    {
        /// <summary>
        /// Override is left false, so the pass binds only the texture, with no sampler of its own,
        /// on the unit this entry gets.
        /// </summary>
        [TextureSampler]
        public EffectParameter_Texture BaseColorTex { get; private set; }

        [TextureSampler]
        public EffectParameter_Texture NormalMapTex { get; private set; }

        [TextureSampler]
        public EffectParameter_Texture ORMTex { get; private set; }

        /// <summary>
        /// Each parameter is uploaded per pass only to programs that declare its uniform; the debug
        /// programs may use just a subset.
        /// </summary>
        public EffectParameter_Int32 HasBaseColor { get; private set; }
        public EffectParameter_Int32 HasNormalMap { get; private set; }
        public EffectParameter_Int32 HasORM { get; private set; }
        public EffectParameter_Int32 AlphaTestEnabled { get; private set; }
        public EffectParameter_Mat4 ViewMatrix { get; private set; }
        public EffectParameter_Mat4 ProjectionMatrix { get; private set; }
        public EffectParameter_Vec3 FogColor { get; private set; }
        public EffectParameter_Vec3 LightDirection { get; private set; }
        public EffectParameter_Vec3 CameraPosition { get; private set; }
        /// <summary>
        /// These single-value parameters upload only after their value changes, so setting the same
        /// intensity every frame costs no GPU call.
        /// </summary>
        public EffectParameter_Single AmbientIntensity { get; private set; }
        public EffectParameter_Single DiffuseIntensity { get; private set; }
        public EffectParameter_Single SpecularIntensity { get; private set; }
        public EffectParameter_Single FogStart { get; private set; }
        public EffectParameter_Single FogEnd { get; private set; }
        public EffectParameter_Single LineLength { get; private set; }

        /// <summary>
        /// By the time this body runs, the base constructor has already created the techniques and
        /// every parameter property.
        /// </summary>
        public PhongEffect(GraphicsDevice GraphicsDevice) : base(GraphicsDevice)
        {
        }

        /// <summary>
        /// Runs inside the base constructor, so it can rely only on GraphicsDevice and not on
        /// anything this class's constructor sets.
        /// </summary>
        protected override IList<EffectTechnique> CreateTechniques()
        {
            Shader tVert = GraphicsDevice.CreateShader(EShaderType.Vertex,
                Resources.Get("PhongVertexInstanced.glsl"));
            Shader tFrag = GraphicsDevice.CreateShader(EShaderType.Fragment,
                Resources.Get("PhongFragment.glsl"));

            Shader tLineVert = GraphicsDevice.CreateShader(EShaderType.Vertex,
                Resources.Get("DebugVertexInstanced.glsl"));
            Shader tLineGeom = GraphicsDevice.CreateShader(EShaderType.Geometry,
                Resources.Get("DebugGeometryTriangles.glsl"));
            Shader tLineFrag = GraphicsDevice.CreateShader(EShaderType.Fragment,
                Resources.Get("DebugFragment.glsl"));

            // The same debug sources are compiled again here, so the second and third programs do
            // not share Shader instances.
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

            // Passes in techniques 1 and 2 carry no states, so their output depends on the states
            // left by whatever was drawn before.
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
