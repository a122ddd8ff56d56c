/*
 * Device creation settings that GraphicsDeviceFactory.Create passes into CreateContext; Default
 * picks vsync off and a 640 by 480 client.
 */
namespace dalbeVia.Graphics
{
    public struct GraphicsDeviceOptions
	{
		/* ----- Members ----- */
		// Public //
		public EVSyncType VSync;

		/// <summary>
		/// Seed the state's first viewport until Setup applies the window size.
		/// </summary>
		public int ClientWidth;
		public int ClientHeight;

		public byte ColorBits;
		public byte DepthBits;
		public byte StencilBits;
		/* ----- END Members ----- */

		/* ----- Predefined ----- */
		// Public //
		public static readonly GraphicsDeviceOptions Default = new GraphicsDeviceOptions()
		{
			VSync = EVSyncType.Off, ClientWidth = 640, ClientHeight = 480, ColorBits = 32, DepthBits = 24, StencilBits = 8
		};
		/* ----- END Predefined ----- */
	};
}
