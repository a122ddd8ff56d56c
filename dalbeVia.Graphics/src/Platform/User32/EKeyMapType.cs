namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Translation types for MapVirtualKey (MAPVK_*); no caller passes one yet.
	/// </summary>
	public enum EKeyMapType : uint
	{
	}
}
