namespace dalbeVia.Graphics
{
	/// <summary>
	/// Names the driver behind a graphics device.
	/// </summary>
	public interface IGraphicsDeviceVendor
	{
		string Vendor { get; }

		string Version { get; }

		string ShadingVersion { get; }
	}
}
