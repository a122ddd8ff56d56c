namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// RAWINPUTHEADER types (RIM_TYPE*).
	/// </summary>
	public enum ERawInputType : int
	{
		Mouse = 0,
		Keyboard = 1
	}
}
