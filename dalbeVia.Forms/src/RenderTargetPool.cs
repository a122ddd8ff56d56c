using System.Collections.Generic;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
	/// <summary>
	/// Represents an allocator and caller of render targets.
	/// </summary>
	public static class RenderTargetPool
	{
		// Properties
		/// <summary>
		/// Retrieves or sets the maximum number of render targets that will be stored within the pool.
		/// </summary>
		public static int MaxRenderTargets
		{
			get { return MyMaxRenderTargets; }
			set
			{
				// Setting the same value returns early, so it never walks the pool.
				if (MyMaxRenderTargets == value)
				{
					return;
				}

				MyMaxRenderTargets = value;

				// Trims from the end, disposing everything past the new limit; a limit of 0
				// empties and disposes the whole pool.
				while (Pool.Count > MyMaxRenderTargets)
				{
					Pool[MyMaxRenderTargets].Dispose();
					Pool.RemoveAt(MyMaxRenderTargets);
				}
			}
		}

		// Vars
		/// <summary>
		/// Retrieves the pool of render targets.
		/// </summary>
		private static List<RenderTarget> Pool = new List<RenderTarget>();
		/// <summary>
		/// Unbounded by default, so released targets are kept until a limit is set.
		/// </summary>
		private static int MyMaxRenderTargets = int.MaxValue;

		// Methods
		/// <summary>
		/// Retrieves the next available render target for the given graphics device. If no render target is available, a new one is automatically created.
		/// </summary>
		/// <param name="InGraphics">Represents the graphics device.</param>
		/// <param name="InWidth">Represents the requested width of the render target.</param>
		/// <param name="InHeight">Represents the requested height of the render target.</param>
		/// <returns>The next available render target.</returns>
		public static RenderTarget Get(GraphicsDevice InGraphics, int InWidth, int InHeight)
		{
			// Check graphics device
			if (InGraphics == null)
			{
				// Width and height must be positive, because a new target is created at exactly
				// that size.
				throw new System.ArgumentNullException("InGraphics");
			}
			else if (InWidth <= 0)
			{
				throw new System.ArgumentException("InWidth");
			}
			else if (InHeight <= 0)
			{
				throw new System.ArgumentException("InHeight");
			}

			// Check the size of the pool
			// This means no more are available!
			if (Pool.Count == 0)
			{
				// Create a new render target
				return InGraphics.CreateRenderTarget(ESurfaceFormat.Color, EDepthFormat.None, InWidth, InHeight, false);
			}

			// Dequeue
			RenderTarget RenderTarget = Pool[0];
			// A pooled target may have any earlier size, so it is resized before being handed out;
			// the caller owns it until it is released.
			RenderTarget.Resize(InWidth, InHeight);
			Pool.RemoveAt(0);

			// Give this render target
			return RenderTarget;
		}
		/// <summary>
		/// Release the given render target allowing it to be re-used at a later time.
		/// </summary>
		/// <param name="InRenderTarget">Represents the render target to release.</param>
		/// <param name="InDispose">Whether or not to dispose the render target if it can't fit in the pool.</param>
		public static void Release(RenderTarget InRenderTarget, bool InDispose)
		{
			// Is this a valid RT object?
			if (InRenderTarget == null)
			{
				// Null is ignored so callers can release a field that may already be cleared.
				return;
			}

			// Check if we're dealing with entry threshold
			if (InDispose == false && Pool.Count < MyMaxRenderTargets)
			{
				// Queue
				Pool.Add(InRenderTarget);
			}
			else
			{
				// Dispose the RT
				InRenderTarget.Dispose();
			}
		}
	}
}
