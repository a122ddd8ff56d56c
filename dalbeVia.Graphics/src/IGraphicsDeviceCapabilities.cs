namespace dalbeVia.Graphics
{
	/// <summary>
	/// What a graphics device supports.
	/// </summary>
	public interface IGraphicsDeviceCapabilities
	{
	}
}
