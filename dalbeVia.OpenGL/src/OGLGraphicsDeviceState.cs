/*
 * Caches the device's OpenGL render state so that each property setter issues OpenGL calls only
 * when its value actually changes. Blend, depth-stencil and rasterizer objects go through
 * ChangeState, while the rectangles, texture unit and blending flag compare against their own
 * fields. Enable and disable switches from several setters share one set of enabled capabilities
 * through ChangeEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
    /// <summary>Stores a set of states for use in the graphics device.</summary>
    internal sealed class OGLGraphicsDeviceState : GraphicsDeviceState
    {
        /// <summary>
        /// Capabilities this object has turned on; a capability missing from the set is treated as
        /// disabled.
        /// </summary>
        private HashSet<EOGLEnableCap> _EnabledCaps;

        public override BlendState Blend
        {
            get { return _Blend; }
            set
            {
                // If ChangeState reports no change, no OpenGL call is made.
                if (!ChangeState(ref _Blend, value))
                {
                    return;
                }

                EOGLBlend colorSrc = EnumMapper.Get<EOGLBlend>(_Blend.ColorSourceBlend);
                EOGLBlend colorDst = EnumMapper.Get<EOGLBlend>(_Blend.ColorDestinationBlend);
                EOGLBlend alphaSrc = EnumMapper.Get<EOGLBlend>(_Blend.AlphaSourceBlend);
                EOGLBlend alphaDst = EnumMapper.Get<EOGLBlend>(_Blend.AlphaDestinationBlend);

                OGL.BlendFuncSeparate(colorSrc, colorDst, alphaSrc, alphaDst);
            }
        }

        public override DepthStencilState DepthStencil
        {
            get { return _DepthStencil; }
            set
            {
                // Read before ChangeState, which gets the field by ref, so the old functions can
                // still be compared.
                DepthStencilState oldValue = _DepthStencil;
                if (!ChangeState(ref _DepthStencil, value))
                {
                    return;
                }

                ChangeEnabled(EOGLEnableCap.DepthTest, value.DepthEnabled);
                ChangeEnabled(EOGLEnableCap.StencilTest, value.StencilEnabled);
                // On the first assignment oldValue is null, so the lifted comparison is unequal
                // and DepthFunc is always sent.
                if (oldValue?.DepthFunction != value.DepthFunction)
                {
                    OGL.DepthFunc(EnumMapper.Get<EOGLCompareFunction>(value.DepthFunction));
                }
                if (oldValue?.StencilFunction != value.StencilFunction)
                {
                    OGL.StencilFunc(EnumMapper.Get<EOGLCompareFunction>(value.StencilFunction));
                }
            }
        }

        public override RasterizerState Rasterizer
        {
            get { return _Rasterizer; }
            set
            {
                RasterizerState oldValue = _Rasterizer;
                if (!ChangeState(ref _Rasterizer, value))
                {
                    return;
                }

                // Culling is switched by the mode itself; there is no separate enable flag.
                ChangeEnabled(EOGLEnableCap.CullFace, value.CullMode != ECullMode.None);
                ChangeEnabled(EOGLEnableCap.ScissorTest, value.ScissorEnabled);
                // CullFace is skipped for None, so going from Back to None only disables culling,
                // and going from None to Back enables it and sends CullFace.
                if (oldValue?.CullMode != value.CullMode && value.CullMode != ECullMode.None)
                {
                    OGL.CullFace(EnumMapper.Get<EOGLCullMode>(value.CullMode));
                }
            }
        }

        public override Rectangle ViewportRectangle
        {
            get { return _ViewportRectangle; }
            set
            {
                // Flips Y from top-down to OpenGL's bottom-up origin: with height 600, Y 100 and
                // height 200, the new Y is 600 - 200 - 100 = 300. The flipped value is what gets
                // stored and returned.
                value = new Rectangle(value.X, (RenderTarget == null ? Graphics.Height : RenderTarget.Height) - value.Height - value.Y, value.Width, value.Height);
                if (_ViewportRectangle == value) { return; }
                _ViewportRectangle = value;
                OGL.Viewport(value);
            }
        }

        public override Rectangle ScissorRectangle
        {
            get { return _ScissorRectangle; }
            set
            {
                // Same Y flip as the viewport, measured against the bound render target or the
                // device.
                value = new Rectangle(value.X, (RenderTarget == null ? Graphics.Height : RenderTarget.Height) - value.Height - value.Y, value.Width, value.Height);
                if (_ScissorRectangle == value) { return; }
                _ScissorRectangle = value;
                OGL.Scissor(value);
            }
        }

        public override UInt32 ActiveTextureUnit
        {
            get { return _ActiveTextureUnit; }
            set
            {
                if (_ActiveTextureUnit == value) { return; }
                _ActiveTextureUnit = value;
                // The unit number is passed together with Texture0, so 0 selects Texture0.
                OGL.ActiveTexture(EOGLTextureUnit.Texture0, value);
            }
        }

        public override Boolean IsBlendingEnabled
        {
            get { return _IsBlendingEnabled; }
            set
            {
                if (_IsBlendingEnabled == value) { return; }
                _IsBlendingEnabled = value;
                // Tracked apart from the Blend property, which sets factors but never toggles
                // blending.
                ChangeEnabled(EOGLEnableCap.Blend, value);
            }
        }

        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InGraphics">GraphicsDevice for this state.</param>
        public OGLGraphicsDeviceState(GraphicsDevice InGraphics) : base(InGraphics) { }

        protected override void Setup(GraphicsDevice InGraphics)
        {
            // Built before base.Setup because every setter that calls ChangeEnabled needs this
            // set.
            _EnabledCaps = new HashSet<EOGLEnableCap>();
            base.Setup(InGraphics);
        }

        private void ChangeEnabled(EOGLEnableCap InCap, Boolean InEnabled)
        {
            // A request matching the cached state returns at once, so repeated calls send nothing.
            if (InEnabled == _EnabledCaps.Contains(InCap)) { return; }
            if (InEnabled)
            {
                OGL.Enable(InCap);
                _EnabledCaps.Add(InCap);
            }
            else
            {
                OGL.Disable(InCap);
                _EnabledCaps.Remove(InCap);
            }
        }
    }
}
