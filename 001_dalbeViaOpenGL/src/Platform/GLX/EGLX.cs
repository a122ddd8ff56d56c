namespace dalbeVia.OpenGL.Platform.GLX
{
	/// <summary>
	/// GLX attribute keys and values for ChooseFBConfig, GetFBConfigAttrib and
	/// CreateContextAttribsARB lists. WINDOW_BIT and RGBA_BIT both equal 1 but belong to different
	/// keys.
	/// </summary>
	public enum EGLX
	{
		X_RENDERABLE				= 0x8012,
		X_VISUAL_TYPE				= 0x22,
		DRAWABLE_TYPE				= 0x8010,
		RENDER_TYPE					= 0x8011,
		TRUE_COLOR					= 0x8002,
		DOUBLEBUFFER				= 5,
		RED_SIZE					= 8,
		GREEN_SIZE					= 9,
		BLUE_SIZE					= 10,
		ALPHA_SIZE					= 11,
		DEPTH_SIZE					= 12,
		STENCIL_SIZE				= 13,
		WINDOW_BIT					= 0x00000001,
		RGBA_BIT					= 0x00000001,
		/// <summary>
		/// SAMPLE_BUFFERS 1 together with SAMPLES n, for example 4, asks for 4x multisampling.
		/// </summary>
		SAMPLE_BUFFERS				= 100000,
		SAMPLES						= 100001,

		CONTEXT_MAJOR_VERSION_ARB	= 0x2091,
		CONTEXT_MINOR_VERSION_ARB	= 0x2092,
		CONTEXT_PROFILE_MASK_ARB	= 0x9126,

		/// <summary>
		/// This is the value for the CONTEXT_PROFILE_MASK_ARB key, not a key of its own.
		/// </summary>
		CONTEXT_CORE_PROFILE_BIT_ARB= 0x0001
	}
}
