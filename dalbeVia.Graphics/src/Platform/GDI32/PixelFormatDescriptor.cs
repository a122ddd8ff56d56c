namespace dalbeVia.Graphics.Platform.GDI32
{
	/// <summary>
	/// The native PIXELFORMATDESCRIPTOR, 40 bytes; Size must be set to that before the struct is
	/// passed to ChoosePixelFormat or SetPixelFormat.
	/// </summary>
	public struct PixelFormatDescriptor
	{
		public ushort Size;
		public ushort Version;
		public uint Flags;
		public byte PixelType;
		public byte ColorBits;
		public byte RedBits;
		public byte RedShift;
		public byte GreenBits;
		public byte GreenShift;
		public byte BlueBits;
		public byte BlueShift;
		public byte AlphaBits;
		public byte AlphaShift;
		public byte AccumBits;
		public byte AccumRedBits;
		public byte AccumGreenBits;
		public byte AccumBlueBits;
		public byte AccumAlphaBits;
		public byte DepthBits;
		public byte StencilBits;
		public byte AuxBuffers;
		public byte LayerType;
		public byte Reserved;
		public uint LayerMask;
		public uint VisibleMask;
		public uint DamageMask;
	}
}
