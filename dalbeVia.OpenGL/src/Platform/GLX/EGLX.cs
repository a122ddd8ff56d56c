namespace dalbeVia.OpenGL.Platform.GLX
{
	/// <summary>
	/// GLX attribute keys for ChooseFBConfig, GetFBConfigAttrib and CreateContextAttribsARB lists.
	/// The values of each key have their own enums below; WindowBit and RgbaBit both equal 1 but
	/// belong to different keys.
	/// </summary>
	public enum GLXAttribute
	{
		XRenderable					= 0x8012,
		XVisualType					= 0x22,
		DrawableType				= 0x8010,
		RenderType					= 0x8011,
		DoubleBuffer				= 5,
		RedSize						= 8,
		GreenSize					= 9,
		BlueSize					= 10,
		AlphaSize					= 11,
		DepthSize					= 12,
		StencilSize					= 13,
		/// <summary>
		/// SampleBuffers 1 together with Samples n, for example 4, asks for 4x multisampling.
		/// </summary>
		SampleBuffers				= 100000,
		Samples						= 100001,

		ContextMajorVersion			= 0x2091,
		ContextMinorVersion			= 0x2092,
		ContextProfileMask			= 0x9126
	}

	/// <summary>
	/// Values of GLXAttribute.XVisualType.
	/// </summary>
	public enum GLXVisualType
	{
		TrueColor					= 0x8002
	}

	/// <summary>
	/// Values of GLXAttribute.DrawableType.
	/// </summary>
	public enum GLXDrawableTypeFlag
	{
		WindowBit					= 0x00000001
	}

	/// <summary>
	/// Values of GLXAttribute.RenderType.
	/// </summary>
	public enum GLXRenderTypeFlag
	{
		RgbaBit						= 0x00000001
	}

	/// <summary>
	/// Values of GLXAttribute.ContextProfileMask.
	/// </summary>
	public enum GLXContextProfileFlag
	{
		CoreBit						= 0x0001
	}
}
