namespace dalbeVia.Graphics
{
	/// <summary>
	/// A platform rendering context bound to a window.
	/// </summary>
	public interface IGraphicsContext
	{
		/// <summary>
		/// Creates the context, and with it the platform window; false if any step fails.
		/// </summary>
		bool Create(Window InWindow, GraphicsDeviceOptions InOptions);

		void MakeCurrent();

		void SwapBuffers();

		void SetVSync(EVSyncType InType);

		void Destroy();
	}
}
