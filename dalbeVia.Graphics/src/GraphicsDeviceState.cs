using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Used to match the render state since they're minimal.
    /// </summary>
    public abstract class GraphicsDeviceState
	{
		/* ----- Members ----- */
		// Protected //
		protected uint _ActiveTextureUnit;

		/// <summary>
		/// Backing fields for the abstract properties below; subclasses use ChangeState on them to
		/// skip redundant platform calls.
		/// </summary>
		protected BlendState _Blend;
		protected DepthStencilState _DepthStencil;
		protected RasterizerState _Rasterizer;

		/// <summary>
		/// Stored as rectangles in pixels; the default scissor is Rectangle.Empty.
		/// </summary>
		protected Rectangle _ViewportRectangle;
		protected Rectangle _ScissorRectangle;

		/// <summary>
		/// Tracked apart from Blend, so blending can be switched off while the blend state stays
		/// assigned.
		/// </summary>
		protected bool _IsBlendingEnabled;
		/* ----- END Members ----- */

		/* ----- Properties ----- */
		public abstract BlendState Blend { get; set; }

		public abstract DepthStencilState DepthStencil { get; set; }

		public abstract RasterizerState Rasterizer { get; set; }

		public abstract Rectangle ViewportRectangle { get; set; }

		public abstract Rectangle ScissorRectangle { get; set; }

		public abstract uint ActiveTextureUnit { get; set; }

		public abstract bool IsBlendingEnabled { get; set; }

		// Public //
		public GraphicsDevice Graphics { get; protected set; }
		/// <summary>
		/// Internal setters: only resource Bind/Release and the device update these, so they mirror
		/// what is actually bound.
		/// </summary>
		public RenderTarget RenderTarget { get; internal set; }
		public VertexBuffer VertexBuffer { get; internal set; }
		public IndexBuffer IndexBuffer { get; internal set; }
		public ShaderProgram Program { get; internal set; }

		/// <summary>
		/// Holds the last mode passed to GraphicsDevice.SetVSync.
		/// </summary>
		public EVSyncType VSyncType { get; internal set; }

		/// <summary>
		/// Public counters with no reset here; whoever reads them per frame must also reset them.
		/// </summary>
		public int NumApiCalls { get; set; }
		public int NumApiDrawCalls { get; set; }
		/* ----- END Properties ----- */

		/* ----- Methods ----- */
		// Public //
		/* 
		 * Construction
		 */
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <exception cref="ArgumentNullException"></exception>
		protected GraphicsDeviceState( GraphicsDevice InGraphics )
		{
			// Checked before Setup, which reads InGraphics.Options.
			if ( InGraphics == null )
			{
				throw new ArgumentNullException( "InGraphics" );
			}

			Graphics = InGraphics;
			// Virtual call from the constructor: a derived override runs before the derived
			// constructor body, so it must not rely on fields set there.
			Setup( InGraphics );
		}

		/// <summary>
		/// Set default states.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		protected virtual void Setup( GraphicsDevice InGraphics )
		{
			Blend = BlendState.Opaque;
			DepthStencil = DepthStencilState.Default;
			Rasterizer = RasterizerState.CullCounterClockwise;

			// Uses the requested client size from Options, not the live window size used by
			// GraphicsDevice.Setup.
			ViewportRectangle = new Rectangle( 0, 0, InGraphics.Options.ClientWidth, InGraphics.Options.ClientHeight );
			ScissorRectangle = Rectangle.Empty;

			IsBlendingEnabled = false;
		}

		// Protected //
		/// <summary>
		/// Change the state.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="InVar">The variable state.</param>
		/// <param name="InValue">The new state.</param>
		/// <exception cref="ArgumentNullException"></exception>
		protected bool ChangeState<T>( ref T InVar, T InValue ) where T : GraphicsState
		{
			// Null is rejected so a state slot can never be cleared through this path.
			if ( InValue == null )
			{
				throw new ArgumentNullException( "InValue" );
			}

			// Avoid assigning the same state
			if ( InVar == InValue )
			{
				return false;
			}

            // Reference comparison only: an equal but separate state object still counts as a
            // change and returns true.
            InVar = InValue;
			return true;
		}
		/* ----- END Methods ----- */
	};
}
