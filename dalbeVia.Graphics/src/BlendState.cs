namespace dalbeVia.Graphics
{
	/// <summary>
	/// Source and destination blend factors for colour and alpha. The device compares states by
	/// reference, so the predefined instances are shared.
	/// </summary>
	public class BlendState : GraphicsState
	{
		/// <summary>
		/// The source replaces the destination.
		/// </summary>
		public static readonly BlendState Opaque = new BlendState()
		{
			ColorSourceBlend = EBlend.One, AlphaSourceBlend = EBlend.One,
			ColorDestinationBlend = EBlend.Zero, AlphaDestinationBlend = EBlend.Zero
		};

		/// <summary>
		/// Colours that are not premultiplied, blended by their alpha.
		/// </summary>
		public static readonly BlendState NonPremultiplied = new BlendState()
		{
			ColorSourceBlend = EBlend.SourceAlpha, AlphaSourceBlend = EBlend.SourceAlpha,
			ColorDestinationBlend = EBlend.InverseSourceAlpha, AlphaDestinationBlend = EBlend.InverseSourceAlpha
		};

		/// <summary>
		/// Colours that are premultiplied by their alpha.
		/// </summary>
		public static readonly BlendState AlphaBlend = new BlendState()
		{
			ColorSourceBlend = EBlend.One, AlphaSourceBlend = EBlend.One,
			ColorDestinationBlend = EBlend.InverseSourceAlpha, AlphaDestinationBlend = EBlend.InverseSourceAlpha
		};

		public EBlend ColorSourceBlend;
		public EBlend ColorDestinationBlend;
		public EBlend AlphaSourceBlend;
		public EBlend AlphaDestinationBlend;
	}
}
