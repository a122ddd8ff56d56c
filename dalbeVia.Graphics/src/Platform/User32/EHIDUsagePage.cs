namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// HID usage pages (HID_USAGE_PAGE_*) for raw input registration.
	/// </summary>
	public enum EHIDUsagePage : ushort
	{
		Generic = 0x01
	}
}
