/*
 * Attribute keys for WGL context creation through CreateContextAttribsARB.
 */
namespace dalbeVia.OpenGL.Platform.WGL
{
	internal enum WGLAttribute
	{
		ContextMajorVersion = 0x2091,
		ContextMinorVersion = 0x2092
	}
}
