namespace dalbeVia.Graphics
{
	/// <summary>
	/// Depth and stencil test switches with their compare functions.
	/// </summary>
	public class DepthStencilState : GraphicsState
	{
		/// <summary>
		/// Depth test on, nearer or equal fragments pass; no stencil test.
		/// </summary>
		public static readonly DepthStencilState Default = new DepthStencilState()
		{
			DepthEnabled = true, DepthFunction = ECompareFunction.LessEqual,
			StencilEnabled = false, StencilFunction = ECompareFunction.Always
		};

		/// <summary>
		/// Neither depth nor stencil test.
		/// </summary>
		public static readonly DepthStencilState None = new DepthStencilState()
		{
			DepthEnabled = false, DepthFunction = ECompareFunction.Always,
			StencilEnabled = false, StencilFunction = ECompareFunction.Always
		};

		public bool DepthEnabled;
		public bool StencilEnabled;
		public ECompareFunction DepthFunction;
		public ECompareFunction StencilFunction;
	}
}
