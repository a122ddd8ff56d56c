namespace dalbeVia.Graphics.Platform.User32
{
	/// <summary>
	/// Keyboard part of RAWINPUT, 16 bytes. Message is the window message the key would have sent
	/// (WM_KEYDOWN, WM_SYSKEYUP, ...).
	/// </summary>
	public struct RAWKEYBOARD
	{
		public ushort MakeCode;
		public ushort Flags;
		public ushort Reserved;
		public ushort VKey;
		public uint Message;
		public uint ExtraInformation;
	}
}
