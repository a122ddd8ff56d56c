namespace dalbeVia.Graphics
{
	/// <summary>
	/// Face culling and scissor test.
	/// </summary>
	public class RasterizerState : GraphicsState
	{
		/// <summary>
		/// Culls counter-clockwise triangles. The device treats clockwise winding as front-facing,
		/// so these are the back faces.
		/// </summary>
		public static readonly RasterizerState CullCounterClockwise = new RasterizerState()
		{
			CullMode = ECullMode.Back
		};

		public ECullMode CullMode;
		public bool ScissorEnabled;
	}
}
