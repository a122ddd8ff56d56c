namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// What MonitorFromPoint and MonitorFromWindow return when no monitor matches (MONITOR_DEFAULTTO*).
	/// </summary>
	public enum EDefaultMonitor : uint
	{
		Primary = 0x00000001
	}
}
