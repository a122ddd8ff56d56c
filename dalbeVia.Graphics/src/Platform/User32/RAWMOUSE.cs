namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Mouse part of RAWINPUT, 24 bytes. Buttons holds the button transition flags in its low 16
	/// bits and the signed wheel delta in its high 16 bits.
	/// </summary>
	public struct RAWMOUSE
	{
		public ushort Flags;
		public int Buttons;
		public uint RawButtons;
		public int LastX;
		public int LastY;
		public uint ExtraInformation;
	}
}
