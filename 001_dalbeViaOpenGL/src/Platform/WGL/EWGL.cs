namespace dalbeVia.OpenGL.Platform.WGL
{
	/// <summary>
	/// These are the keys for the CreateContextAttribsARB attribute list and share the values of
	/// the GLX ARB keys.
	/// </summary>
	internal enum EWGL
	{
		CONTEXT_MAJOR_VERSION_ARB = 0x2091,
		CONTEXT_MINOR_VERSION_ARB = 0x2092
	}
}
