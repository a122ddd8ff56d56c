namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Generic desktop HID usages (HID_USAGE_GENERIC_*) for raw input registration.
	/// </summary>
	public enum EHIDUsageDesktop : ushort
	{
		Mouse = 0x02,
		Keyboard = 0x06
	}
}
