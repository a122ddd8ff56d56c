/*
 * Gives named, typed values to the raw OpenGL constants that the wrappers in this namespace pass
 * to GL calls or read back from them. Each kind of parameter has its own enum, so passing the
 * wrong kind of value fails to compile. Each member's number must equal the GL constant for its
 * name, because the value reaches the driver unchanged. Only the two enums marked Flags are meant
 * to be combined with bitwise OR.
 */
using System;

namespace dalbeVia.OpenGL
{
	/// <summary>
	/// Keys for reading state back from GL; ColorClearValue and Viewport each yield four values:
	/// the clear colour, and the x, y, width and height of the viewport.
	/// </summary>
	internal enum PNames
	{
		ColorClearValue = 0x0C22,
		Viewport        = 0x0BA2
	}

    internal enum EOGLStringName
    {
        Vendor = 0x1F00,
        Renderer = 0x1F01,
        Version = 0x1F02,
        Extensions = 0x1F03,
        ShadingLanguageVersion = 0x8B8C
    }

    /// <summary>
    /// Bits combine, e.g. Color | Depth gives 0x4100 and clears both buffers in one call; the bit
    /// values equal those of EOGLBlitMask.
    /// </summary>
    [Flags]
    internal enum EOGLClearFlags
    {
        Depth = 0x00000100,
        Stencil = 0x00000400,
		Color = 0x00004000
    }

    /// <summary>
    /// Unit n is Texture0 plus n, so unit 2 is 0x84C2, a value this enum does not name and that
    /// must be built by adding to Texture0.
    /// </summary>
    internal enum EOGLTextureUnit
    {
        Texture0 = 0x84C0,
        ActiveTexture = 0x84E0
    }

    internal enum EOGLTextureTarget
    {
        Texture2D = 0x0DE1,
        Texture3D = 0x806F,
        TextureCubeMap = 0x8513,
        Texture2DArray = 0x8C1A
    }

    internal enum EOGLTextureWrapMode
    {
        Repeat = 0x2901,
        Clamp = 0x812F,
        Mirror = 0x8370,
    }

    /// <summary>
    /// Only the four Mipmap members sample mipmap levels; with Nearest or Linear the texture needs
    /// no mipmaps.
    /// </summary>
    internal enum EOGLTextureMinFilter
    {
        Nearest = 0x2600,
        Linear = 0x2601,
        NearestMipmapNearest = 0x2700,
        LinearMipmapNearest = 0x2701,
        NearestMipmapLinear = 0x2702,
        LinearMipmapLinear = 0x2703,
    }

    /// <summary>
    /// Same numbers as the first two EOGLTextureMinFilter members, since magnification has no
    /// mipmap modes.
    /// </summary>
    internal enum EOGLTextureMagFilter
    {
        Nearest = 0x2600,
        Linear = 0x2601,
    }

    /// <summary>
    /// InfoLogLength and the two MaxLength keys return buffer sizes that include the terminating
    /// null character.
    /// </summary>
    internal enum EOGLProgramParameter
    {
        DeleteStatus = 0x8B80,
        LinkStatus = 0x8B82,
        ValidateStatus = 0x8B83,
        InfoLogLength = 0x8B84,
        AttachedShaders = 0x8B85,
        ActiveUniforms = 0x8B86,
        ActiveUniformMaxLength = 0x8B87,
        ActiveAttributes = 0x8B89,
        ActiveAttributeMaxLength = 0x8B8A,
    }

    /// <summary>
    /// Depth16 and Depth24 share their numbers with EOGLPixelFormat.DepthComponent16 and
    /// DepthComponent24.
    /// </summary>
    internal enum EOGLRenderBufferInternalFormat
    {
        Depth16 = 0x81A5,
        Depth24 = 0x81A6,
        Depth24Stencil8 = 0x88F0
    }

    internal enum EOGLRenderBufferTarget
    {
        RenderBuffer = 0x8D41
    }

    /// <summary>
    /// FrameBuffer binds the read and draw targets at once, while the other two bind only one, as a
    /// copy between two framebuffers needs.
    /// </summary>
    internal enum EOGLFrameBufferTarget
    {
        ReadFrameBuffer = 0x8CA8,
        DrawFrameBuffer = 0x8CA9,
        FrameBuffer = 0x8D40
    }

    internal enum EOGLFrameBufferSlot
    {
        ColorAttachment0 = 0x8CE0,
        DepthAttachment = 0x8D00,
        StencilAttachment = 0x8D20
    }

    internal enum EOGLSamplerParameterName
    {
        MinFilter = 0x2801,
        MagFilter = 0x2800,
        WrapS = 0x2802,
        WrapT = 0x2803
    }

    /// <summary>
    /// Usage is a hint to the driver: Stream for data written once and drawn a few times, Static
    /// for data drawn many times, Dynamic for data rewritten often.
    /// </summary>
    internal enum EOGLBufferUsage
    {
        Stream = 0x88E0,
        Static = 0x88E4,
        Dynamic = 0x88E8
    }

    internal enum EOGLBufferTarget
    {
        ArrayBuffer = 0x8892,
        ElementArrayBuffer = 0x8893
    }

    /// <summary>
    /// Mixes client pixel layouts such as Rgb or Bgra with sized formats such as Rgba16f and
    /// DepthComponent24, which are valid only as internal texture formats.
    /// </summary>
    internal enum EOGLPixelFormat
    {
        Alpha = 0x1906,
        Rgb = 0x1907,
        Rgba = 0x1908,
        Luminance = 0x1909,
        LuminanceAlpha = 0x190A,
        Bgr = 0x80E0,
        Bgra = 0x80E1,
        Rgba16f = 0x881A,
        Rgba32f = 0x8814,
        DepthComponent = 0x1902,
        DepthComponent16 = 0x81A5,
        DepthComponent24 = 0x81A6
    }

    internal enum EOGLPixelType
    {
        UnsignedByte = 0x1401,
        UnsignedShort4444 = 0x8033,
        UnsignedShort5551 = 0x8034,
        UnsignedShort565 = 0x8363,
        Short = 0x1402,
        UnsignedShort = 0x1403,
        Int = 0x1404,
        UnsignedInt = 0x1405,
        Float = 0x1406,
        HalfFloat = 0x140B
    }

    /// <summary>
    /// NoError is 0, so a zero read back from the error query means no error was recorded.
    /// </summary>
    internal enum EOGLErrorCode
    {
        NoError = 0,
        InvalidEnum = 0x0500,
        InvalidValue = 0x0501,
        InvalidOperation = 0x0502,
        OutOfMemory = 0x0505,
        InvalidFrameBufferOperation = 0x0506
    }

    /// <summary>
    /// Reuses the EOGLPixelType numbers: Byte means unsigned 8-bit indices, Short unsigned 16-bit
    /// and Int unsigned 32-bit.
    /// </summary>
    internal enum EOGLDrawElementsType
    {
        Byte = (int)EOGLPixelType.UnsignedByte,
        Short = (int)EOGLPixelType.UnsignedShort,
        Int = (int)EOGLPixelType.UnsignedInt
    }

    internal enum EOGLVertexElementType
    {
        Byte = 0x1400,
        UnsignedByte = 0x1401,
        Short = 0x1402,
        UnsignedShort = 0x1403,
        Float = 0x1406
    }

    internal enum EOGLShaderType
    {
        Fragment = 0x8B30,
        Geometry = 0x8DD9,
        Vertex = 0x8B31
    }

    internal enum EOGLShaderParameter
    {
        ShaderType = 0x8B4F,
        DeleteStatus = 0x8B80,
        CompileStatus = 0x8B81,
        InfoLogLength = 0x8B84,
        ShaderSourceLength = 0x8B88
    }

    /// <summary>
    /// Numbered 0 to 6 because GL primitive modes use those values; TriangleList is GL's triangles
    /// mode and LineList its lines mode.
    /// </summary>
    internal enum EOGLPrimitiveType
    {
        Points			= 0,
        LineList		= 1,
        LineLoop		= 2,
        LineStrip		= 3,
        TriangleList	= 4,
        TriangleStrip	= 5,
        TriangleFan		= 6
    }

    /// <summary>
    /// Bits combine, e.g. ColorBufferBit | DepthBufferBit = 0x4100 copies both buffers in one blit;
    /// the values match EOGLClearFlags.
    /// </summary>
    [Flags]
    internal enum EOGLBlitMask
    {
        DepthBufferBit = 0x00000100,
        StencilBufferBit = 0x00000400,
        ColorBufferBit = 0x00004000
    }

    /// <summary>
    /// Zero and One are 0 and 1, and the remaining factors count up from 768 (0x300);
    /// SourceAlphaSaturation is valid only as a source factor.
    /// </summary>
    internal enum EOGLBlend
    {
        Zero = 0,
        One = 1,
        SourceColor = 768,
        InverseSourceColor = 769,
        SourceAlpha = 770,
        InverseSourceAlpha = 771,
        DestinationAlpha = 772,
        InverseDestinationAlpha = 773,
        DestinationColor = 774,
        InverseDestinationColor = 775,
        SourceAlphaSaturation = 776,
    }

	/// <summary>
	/// Unlike its neighbours this enum is public. CW and CCW choose which winding order counts as
	/// front-facing.
	/// </summary>
	public enum EOGLFaceMode
	{
		CW	= 0x900,
		CCW	= 0x901,
	}

	/// <summary>
	/// Holds only the first colour attachment, with the same number as
	/// EOGLFrameBufferSlot.ColorAttachment0.
	/// </summary>
	internal enum DrawBuffer
	{
		ColorAttachment0 = 0x8CE0
	}

	/// <summary>
	/// Linear is allowed only when a blit copies colour alone; blits that include depth or stencil
	/// need Nearest.
	/// </summary>
	internal enum BlitFilter
	{
		Nearest = 0x2600,
		Linear = 0x2601
	}

	/// <summary>
	/// Compares the incoming value with the stored one, e.g. in the depth test Less passes a
	/// fragment whose depth is below the stored depth.
	/// </summary>
	internal enum EOGLCompareFunction
	{
		Never        = 0x0200,
		Less         = 0x0201,
		Equal        = 0x0202,
		LessEqual    = 0x0203,
		Greater      = 0x0204,
		NotEqual     = 0x0205,
		GreaterEqual = 0x0206,
		Always       = 0x0207
	}

	internal enum EOGLCullMode
	{
		Front = 0x0404,
		Back  = 0x0405
	}

	/// <summary>
	/// Texture2D has the same number as EOGLTextureTarget.Texture2D.
	/// </summary>
	internal enum EOGLEnableCap
	{
		CullFace = 0x0B44,
		DepthTest = 0x0B71,
		StencilTest = 0x0B90,
		Dither = 0x0BD0,
		Blend = 0x0BE2,
		ScissorTest = 0x0C11,
		Texture2D = 0x0DE1,
		PolygonOffsetFill = 0x8037
	}
}
