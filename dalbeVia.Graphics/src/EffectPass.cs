/*
 * Represents one render pass: a shader program and optional blend, depth-stencil and rasterizer
 * states. Effect.CreateParameters hands each pass the effect's parameters. SetupParameters keeps
 * those whose uniform the program declares and records a sampler slot for each one marked with
 * TextureSamplerAttribute. Apply then makes the program current, binds textures to consecutive
 * units, uploads changed parameter values and sets the states. The pass owns its program and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public sealed class EffectPass : CoreDisposable
    {
        private static readonly Type TextureParameterType = typeof(EffectParameter_Texture);

        private readonly Effect _Effect;
        private readonly ShaderProgram _Program;
        private readonly BlendState? _BlendState;
        private readonly DepthStencilState? _DepthStencilState;
        private readonly RasterizerState? _RasterizerState;

        //Parameter has to match the attribute value one-to-one since the same attribute could be applied to multiple samplers.
        private Dictionary<EffectParameter, TextureSampler?>? _Samplers;

        /// <summary>
        /// Stays null until SetupParameters runs, and Apply skips uploads while it is null.
        /// </summary>
        private IList<EffectParameter>? _Parameters;

        public EffectPass(Effect InEffect, ShaderProgram InProgram)
        {
            if (InEffect == null) throw new ArgumentNullException(nameof(InEffect));
            if (InProgram == null) throw new ArgumentNullException(nameof(InProgram));

            _Effect = InEffect;
            _Program = InProgram;
        }

        public EffectPass(Effect InEffect, ShaderProgram InProgram, BlendState? InBlendState,
            DepthStencilState? InDepthStencilState, RasterizerState? InRasterizerState) : this(InEffect, InProgram)
        {
            _BlendState = InBlendState;
            _DepthStencilState = InDepthStencilState;
            _RasterizerState = InRasterizerState;
        }

        public void Apply()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(EffectPass));

            GraphicsDevice tDevice = _Effect.GraphicsDevice;
            // Use is skipped when the device already reports this program as current, which avoids
            // rebinding on every Apply.
            if (_Program != tDevice.State.Program)
                _Program.Use();
            if (_Samplers != null)
                BindTextures();
            if (_Parameters != null)
                UploadParameters();

            // A null state leaves the device's current state in place, so a pass built without
            // states keeps whatever the previous pass set.
            if (_BlendState != null)
                tDevice.State.Blend = _BlendState;
            if (_DepthStencilState != null)
                tDevice.State.DepthStencil = _DepthStencilState;
            if (_RasterizerState != null)
                tDevice.State.Rasterizer = _RasterizerState;
        }

        internal void SetupParameters(Dictionary<EffectParameter, PropertyInfo> InParameters)
        {
            // Both collections are rebuilt on each call, but SetLocation_Internal would throw on a
            // second call for the same pass.
            _Parameters = new List<EffectParameter>();
            _Samplers = new Dictionary<EffectParameter, TextureSampler?>();
            foreach (KeyValuePair<EffectParameter, PropertyInfo> tKV in InParameters)
            {
                int tLocation = _Program.GetParameterLocation(tKV.Key.Name);
                // The value -1 means this program does not declare the uniform, so this pass
                // neither tracks nor uploads the parameter.
                if (tLocation != -1)
                {
                    tKV.Key.SetLocation_Internal(this, tLocation);
                    _Parameters.Add(tKV.Key);
                    TextureSamplerAttribute? tAttrib = tKV.Value.GetCustomAttribute<TextureSamplerAttribute>();
                    if (tAttrib != null)
                    {
                        // With Override false, the sampler is null and only the texture is bound;
                        // the attribute's filter and wrap fields are then ignored.
                        TextureSampler? tSampler = tAttrib.Override
                            ? _Effect.GraphicsDevice.CreateTextureSampler(
                                tAttrib.Min,
                                tAttrib.Mag,
                                tAttrib.WrapS,
                                tAttrib.WrapT
                            )
                            : null;
                        _Samplers.Add(tKV.Key, tSampler);
                    }
                }
            }
        }

        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
            {
                _Program?.Dispose();
            }
        }

        private void BindTextures()
        {
            // A unit is used up by every sampler entry in enumeration order, including entries
            // with no texture, so each parameter keeps a fixed unit. With three entries where the
            // second has no texture, units 0 and 2 are bound and unit 1 is left alone.
            byte tCurrentUnit = 0;
            foreach (KeyValuePair<EffectParameter, TextureSampler?> tPair in _Samplers!)
                if (tPair.Key is EffectParameter_Texture { Value: not null } tValue)
                {
                    GraphicsDeviceState tState = _Effect.GraphicsDevice.State;
                    // The active unit has to be set before binding, so the optional sampler and
                    // the texture both attach to this unit.
                    tState.ActiveTextureUnit = tCurrentUnit++;
                    tPair.Value?.Bind_Internal();
                    tValue.Value.Bind_Internal();
                }
                else
                    tCurrentUnit++;
        }

        private void UploadParameters()
        {
            foreach (EffectParameter tParam in _Parameters!) tParam.Upload_Internal(this);
        }
    }
}
