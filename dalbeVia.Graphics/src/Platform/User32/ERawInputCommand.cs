namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// GetRawInputData commands (RID_*).
	/// </summary>
	public enum ERawInputCommand : uint
	{
		Input = 0x10000003
	}
}
