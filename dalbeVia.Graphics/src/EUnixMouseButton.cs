namespace dalbeVia.Graphics
{
	/// <summary>
	/// X11 pointer button numbers. The members are named like EInput, which EnumMapper maps them
	/// onto by name; buttons 4 and 5 are the wheel steps.
	/// </summary>
	public enum EUnixMouseButton
	{
		MouseLButton = 1,
		MouseMButton = 2,
		MouseRButton = 3,
		MouseWheelUp = 4,
		MouseWheelDown = 5,
		MouseXButton1 = 8,
		MouseXButton2 = 9,
	}
}
