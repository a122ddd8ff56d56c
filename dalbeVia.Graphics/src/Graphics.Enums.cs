using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Names follow the usual source and destination blend factors. The order matters wherever a
	/// backend maps these by integer value.
	/// </summary>
	public enum EBlend
	{
		Zero,
		One,
		SourceColor,
		InverseSourceColor,
		SourceAlpha,
		InverseSourceAlpha,
		DestinationAlpha,
		InverseDestinationAlpha,
		DestinationColor,
		InverseDestinationColor,
		SourceAlphaSaturation,
	}

	public enum EBlendFunction
	{
		Add,
		Max,
		Min,
		ReverseSubtract,
		Subtract
	}

	public enum EBufferUsage
	{
		Static,
		Dynamic,
		Stream,
		/// <summary>
		/// A buffer that keeps its size; GraphicsBuffer.Resize refuses it.
		/// </summary>
		Immutable,
	}

	/// <summary>
	/// Flags can be combined, for example Color | Depth equals 0x3 and clears both buffers in one
	/// call.
	/// </summary>
	[Flags]
	public enum EClearFlags
	{
		Color = 0x1,
		Depth = 0x2,
		Stencil = 0x4
	}

	/// <summary>
	/// Always is the zero value, so a default-initialised comparison always passes.
	/// </summary>
	public enum ECompareFunction
	{
		Always,
		Equal,
		Greater,
		GreaterEqual,
		Less,
		LessEqual,
		Never,
		NotEqual,
	}

	/// <summary>
	/// None is the zero value, so defaults draw both faces.
	/// </summary>
	public enum ECullMode
	{
		None,
		Front,
		Back
	}

	public enum EDepthFormat
	{
		None,
		Depth16,
		Depth24,
		/// <summary>
		/// Only this format provides stencil bits, so stencil state has no effect with the other
		/// formats.
		/// </summary>
		Depth24Stencil8
	}

	/// <summary>
	/// These values are explicit because they match block identifiers read from font files. They
	/// must not be renumbered.
	/// </summary>
	public enum EFontBlockType
	{
		CharacterInfos = 4,
		KerningPairs = 5,
	}

	public enum EIndexElementType
	{
		Short,
		Int
	}

	public enum EPrimitiveType
	{
		TriangleList,
		TriangleStrip,
		LineList,
		LineStrip
	}

	public enum EShaderType
	{
		Vertex,
		Geometry,
		Fragment
	}

	/// <summary>
	/// Both flags together, value 3, flip the sprite on both axes.
	/// </summary>
	[Flags]
	public enum ESpriteEffectFlags
	{
		None = 0,
		FlipHorizontally = 1,
		FlipVertically = 2,
	}

	[Flags]
	public enum ESpriteFontFlags
	{
		None = 0,
		ApplyKerning = 1,
	}

	public enum EStencilOperation
	{
		Decrement,
		DecrementSaturation,
		Increment,
		IncrementSaturation,
		Invert,
		Keep,
		Replace,
		Zero
	}

	public enum ESurfaceFormat
	{
		Color,
	}

	/// <summary>
	/// MipMap is expected to pair with the mipmap minifying filters. StorePixels suggests that
	/// pixel data is kept after upload.
	/// </summary>
	[Flags]
	public enum ETextureFlags
	{
		None = 0,
		Filtered = 1,
		Clamp = 2,
		MipMap = 4,
		StorePixels = 8,
	}

	public enum ETextureMagFilter
	{
		Nearest,
		Linear,
	}

	/// <summary>
	/// Only the two non-mipmap values apply to textures without mip levels.
	/// </summary>
	public enum ETextureMinFilter
	{
		Nearest,
		Linear,
		NearestMipmapNearest,
		LinearMipmapNearest,
		NearestMipmapLinear,
		LinearMipmapLinear,
	}

	public enum ETextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
	}

	public enum ETransparencyType
	{
		None,
		Semi,
		AlphaTest,
	}

	/// <summary>
	/// Same bits as the Win32 DrawText flags. Default, Left and Top are zero, so they only read as
	/// the absence of the other alignments.
	/// </summary>
	[Flags]
	public enum ETextFormatFlags
	{
		Default = 0,
		Left = 0,
		Top = 0,
		HorizontalCenter = 0x1,
		Right = 0x2,
		VerticalCenter = 0x4,
		Bottom = 0x8,
		WordBreak = 0x10,
		SingleLine = 0x20,
		PathEllipsis = 0x4000,
	}

	/// <summary>
	/// The value is passed straight to the context as the swap interval.
	/// </summary>
	public enum EVSyncType
	{
		Off = 0,
		On = 1,
	}

	/// <summary>
	/// Component types of vertex elements; the names match the OpenGL element types they map to.
	/// </summary>
	public enum EVertexElementType
	{
		UnsignedByte,
		Short,
		Float,
	}

	public enum EWindowBorderStyle
	{
		None,
		FixedSingle,
		Fixed3D,
		Sizable,
	}

	public enum EWindowStartPosition
	{
		Manual,
		CenterScreen,
	}

	public enum EWindowState
	{
		Normal,
		Minimized,
		Maximized,
		Fullscreen,
		BorderlessFullscreen,
	}
}
