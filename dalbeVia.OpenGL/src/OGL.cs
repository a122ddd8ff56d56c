using System.Runtime.InteropServices;
using System.Text;
using dalbeVia.Core;
using System.Diagnostics;
using System.Numerics;
#pragma warning disable CA1401 // P/Invokes should not be visible, wrapper methods that are would expose

namespace dalbeVia.OpenGL;

#region GL Wrapper Class

/// <summary>
/// OpenGL wrapper class.
/// </summary>
internal static class OGL
{
    #region Methods

    /// <summary>
    /// Specify clear values for the <see cref="EOGLClearFlags.Color"/>
    /// </summary>
    /// <param name="InColor">New clear color.</param>
    public static void ClearColor(Color InColor)
    {
        // Color channels are bytes 0..255, while GL expects floats in 0..1. 255 maps to 1.0, 128
        // to about 0.502, and 0 to 0.0.
        Methods.glClearColor(InColor.R / 255.0f, InColor.G / 255.0f, InColor.B / 255.0f, InColor.A / 255.0f);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify the constant color used for blending
    /// </summary>
    /// <param name="InColor">Color.</param>
    public static void BlendColor(Color InColor)
    {
        // Same byte-to-unit-float scaling as ClearColor: 255 maps to 1.0, 0 to 0.0.
        Methods.glBlendColor(InColor.R / 255.0f, InColor.G / 255.0f, InColor.B / 255.0f, InColor.A / 255.0f);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify clear value for the <see cref="EOGLClearFlags.Depth"/>
    /// </summary>
    /// <param name="InS">New clear value.</param>
    public static void ClearDepth(double InS)
    {
        Methods.glClearDepth(InS);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify clear value for the <see cref="EOGLClearFlags.Stencil"/>
    /// </summary>
    /// <param name="InS">New clear value.</param>
    public static void ClearStencil(int InS)
    {
        Methods.glClearStencil(InS);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify the value used for depth buffer comparisons.
    /// </summary>
    /// <param name="InFunc">Compare function.</param>
    public static void DepthFunc(EOGLCompareFunction InFunc)
    {
        Methods.glDepthFunc(InFunc);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the function used for stencil testing.
    /// </summary>
    /// <param name="InFunc">Comparison function.</param>
    public static void StencilFunc(EOGLCompareFunction InFunc)
    {
        // GL's initial reference value and mask: reference 0, all bits compared.
        Methods.glStencilFunc(InFunc, 0, uint.MaxValue);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify pixel arithmetic for RGB and alpha components separately
    /// </summary>
    /// <param name="InColorSrc">Specifies how the red, green, and blue source blending factors are computed</param>
    /// <param name="InColorDst">Specifies how the red, green, and blue destination blending factors are computed</param>
    /// <param name="InAlphaSrc">Specifies how the alpha source blending factor is computed</param>
    /// <param name="InAlphaDst">Specifies how the alpha destination blending factor is computed</param>
    public static void BlendFuncSeparate(EOGLBlend InColorSrc, EOGLBlend InColorDst, EOGLBlend InAlphaSrc, EOGLBlend InAlphaDst)
    {
        Methods.glBlendFuncSeparate(InColorSrc, InColorDst, InAlphaSrc, InAlphaDst);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify pixel arithmetic.
    /// </summary>
    /// <param name="InSrc">Specifies how the red, green, blue, and alpha source blending factors are computed</param>
    /// <param name="InDest">Specifies how the red, green, blue, and alpha destination blending factors are computed</param>
    public static void BlendFunc(EOGLBlend InSrc, EOGLBlend InDest)
    {
        Methods.glBlendFunc(InSrc, InDest);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Enable or disable writing of frame buffer color components.
    /// </summary>
    /// <param name="InRed">Enable red writing.</param>
    /// <param name="InGreen">Enable green writing.</param>
    /// <param name="InBlue">Enable blue writing.</param>
    /// <param name="InAlpha">Enable alpha writing.</param>
    public static void ColorMask(bool InRed, bool InGreen, bool InBlue, bool InAlpha)
    {
        Methods.glColorMask(InRed, InGreen, InBlue, InAlpha);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Enable or disable writing to the depth buffer.
    /// </summary>
    /// <param name="InRed">Depth red mask</param>
    /// <param name="InGreen">Depth green mask</param>
    /// <param name="InBlue">Depth blue mask</param>
    /// <param name="InAlpha">Depth alpha mask</param>
    public static void DepthMask(bool InRed, bool InGreen, bool InBlue, bool InAlpha)
    {
        Methods.glDepthMask(InRed, InGreen, InBlue, InAlpha);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Enable or disable writing to the depth buffer. The same on all channels.
    /// </summary>
    /// <param name="InAll">All channels.</param>
    public static void DepthMask(bool InAll)
    {
        // The single flag is repeated into all four arguments.
        Methods.glDepthMask(InAll, InAll, InAll, InAll);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Control the front and back writing of individual stencil bits.
    /// </summary>
    /// <param name="InRed">Stencil red mask.</param>
    /// <param name="InGreen">Stencil green mask.</param>
    /// <param name="InBlue">Stencil blue mask.</param>
    /// <param name="InAlpha">Stencil alpha mask.</param>
    public static void StencilMask(bool InRed, bool InGreen, bool InBlue, bool InAlpha)
    {
        // The native entry point takes one bit mask, of which only the first flag ever reached
        // GL, as bit 0.
        Methods.glStencilMask(InRed ? 1u : 0u);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Control the front and back writing of individual stencil bits. The same on all channels.
    /// </summary>
    /// <param name="InAll">All channels.</param>
    public static void StencilMask(bool InAll)
    {
        // The native entry point takes one bit mask, so the flag becomes all bits set or none.
        Methods.glStencilMask(InAll ? uint.MaxValue : 0u);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Define fron- and back-facing polygons.
    /// </summary>
    /// <param name="InMode">Faced polygon mode.</param>
    public static void FrontFace(EOGLFaceMode InMode)
    {
        Methods.glFrontFace(InMode);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Cull front- or back-face polygons based on their winding in window coordinates
    /// </summary>
    /// <param name="InMode">Polygon mode.</param>
    public static void CullFace(EOGLCullMode InMode)
    {
        Methods.glCullFace(InMode);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Enable server-side GL capabilities
    /// </summary>
    /// <param name="InCap">Capability to enable</param>
    public static void Enable(EOGLEnableCap InCap)
    {
        Methods.glEnable(InCap);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Disable server-side GL capabilities
    /// </summary>
    /// <param name="InCap">Capability to disable</param>
    public static void Disable(EOGLEnableCap InCap)
    {
        Methods.glDisable(InCap);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Create a shader object.
    /// </summary>
    /// <param name="InType">Type of shader</param>
    /// <returns>ID of created shader</returns>
    public static uint CreateShader(EOGLShaderType InType)
    {
        // The counter is raised before the native call, so the call is counted even if the
        // invocation throws.
        ApiCallsCounter++;
        return Methods.glCreateShader(InType);
    }

    /// <summary>
    /// Delete a shader object.
    /// </summary>
    /// <param name="InShader">Shader ID</param>
    public static void DeleteShader(uint InShader)
    {
        Methods.glDeleteShader(InShader);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Replaces the source code in a shader object.
    /// </summary>
    /// <param name="InShader">Shader ID</param>
    /// <param name="InContent">Source code</param>
    public static void ShaderSource(uint InShader, string InContent)
    {
        // The source is passed as a single string with an explicit length, so GL does not rely on
        // a null terminator. The length is the .NET char count of InContent.
        Methods.glShaderSource(InShader, 1, new string[] { InContent }, new[] { InContent.Length });
        ApiCallsCounter++;
    }

    /// <summary>
    /// Compiles a shader object.
    /// </summary>
    /// <param name="InShader">Shader ID</param>
    public static void CompileShader(uint InShader)
    {
        Methods.glCompileShader(InShader);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Attaches a shader object to a program object.
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    /// <param name="InShader">Shader ID</param>
    public static void AttachShader(uint InProgram, uint InShader)
    {
        Methods.glAttachShader(InProgram, InShader);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Detaches a shader object from a program object.
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    /// <param name="InShader">Shader ID</param>
    public static void DetachShader(uint InProgram, uint InShader)
    {
        Methods.glDetachShader(InProgram, InShader);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Gets information about a shader.
    /// </summary>
    /// <param name="InShader">Shader ID</param>
    /// <param name="InName">Request parameter.</param>
    /// <param name="OutParams">Response parameter</param>
    public static void GetShader(uint InShader, EOGLShaderParameter InName, out int OutParams)
    {
        Methods.glGetShaderiv(InShader, InName, out OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Returns the information log for a shader.
    /// </summary>
    /// <param name="InShader">Shader ID</param>
    /// <param name="OutInfoLog">Log.</param>
    public static void GetShaderInfoLog(uint InShader, out string OutInfoLog)
    {
        // The reported length counts the terminating null, so it is the buffer size the native
        // call needs to write the whole log.
        Methods.glGetShaderiv(InShader, EOGLShaderParameter.InfoLogLength, out int OutParams);

        // A length of zero means there is no log. The method returns an empty string and skips the
        // second native call, and the counter is not touched on this path.
        if (OutParams == 0)
        {
            OutInfoLog = string.Empty;
            return;
        }

        // The builder's capacity is set to the reported length so the native side can write the
        // full log, terminator included, into it.
        var Message = new StringBuilder(OutParams);
        // IntPtr.Zero tells GL not to write back the written length. The string is taken from the
        // builder up to the null instead.
        Methods.glGetShaderInfoLog(InShader, OutParams, IntPtr.Zero, Message);
        OutInfoLog = Message.ToString();

        // Counts both native calls made on this path: the length query and the log fetch.
        ApiCallsCounter += 2;
    }

    /// <summary>
    /// Create a program object.
    /// </summary>
    /// <returns>ID of created program</returns>
    public static uint CreateProgram()
    {
        // Counted before the native call, as in CreateShader.
        ApiCallsCounter++;
        return Methods.glCreateProgram();
    }

    /// <summary>
    /// Delete a program object.
    /// </summary>
    /// <param name="InProgram">Program Id</param>
    public static void DeleteProgram(uint InProgram)
    {
        Methods.glDeleteProgram(InProgram);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Links a program object.
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    public static void LinkProgram(uint InProgram)
    {
        Methods.glLinkProgram(InProgram);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Installs a program object as part of current rendering state
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    public static void UseProgram(uint InProgram)
    {
        Methods.glUseProgram(InProgram);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Gets information about a program.
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    /// <param name="InName">Request parameter</param>
    /// <param name="OutParams">Request response</param>
    public static void GetProgram(uint InProgram, EOGLProgramParameter InName, out int OutParams)
    {
        Methods.glGetProgramiv(InProgram, InName, out OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Returns the information log for a program.
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    /// <param name="OutInfoLog">Log</param>
    public static void GetProgramInfoLog(uint InProgram, out string OutInfoLog)
    {
        // As with shaders, the reported length includes the terminating null and sizes the buffer
        // below.
        Methods.glGetProgramiv(InProgram, EOGLProgramParameter.InfoLogLength, out int DataLength);

        // No log: return an empty string and skip the fetch. The counter is not touched on this
        // path.
        if (DataLength == 0)
        {
            OutInfoLog = "";
            return;
        }

        var Data = new StringBuilder(DataLength);
        // IntPtr.Zero means the written length is not returned; the builder's content ends at the
        // null.
        Methods.glGetProgramInfoLog(InProgram, DataLength, IntPtr.Zero, Data);
        OutInfoLog = Data.ToString();

        // Two native calls were made on this path, the length query and the log fetch.
        ApiCallsCounter += 2;
    }

    /// <summary>
    /// Set the value of a uniform variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InI">New uniform value</param>
    public static void Uniform1(int InLocation, int InI)
    {
        Methods.glUniform1i(InLocation, InI);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the value of a uniform variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InS">New uniform value</param>
    public static void Uniform1(int InLocation, float InS)
    {
        Methods.glUniform1f(InLocation, InS);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the value of a uniform variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InV">New uniform value</param>
    public static void Uniform2(int InLocation, Vector2 InV)
    {
        Methods.glUniform2f(InLocation, InV.X, InV.Y);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the value of a uniform variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InV">New uniform value</param>
    public static void Uniform3(int InLocation, Vector3 InV)
    {
        Methods.glUniform3f(InLocation, InV.X, InV.Y, InV.Z);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the value of a uniform variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InV">New uniform value</param>
    public static void Uniform4(int InLocation, Vector4 InV)
    {
        Methods.glUniform4f(InLocation, InV.X, InV.Y, InV.Z, InV.W);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the value of a uniform matrix variable for the current program object.
    /// </summary>
    /// <param name="InLocation">Location of the shader's uniform</param>
    /// <param name="InTranspose">Transpose matrix</param>
    /// <param name="InM">New uniform value</param>
    public static void UniformMatrix4(int InLocation, bool InTranspose, Matrix4x4 InM)
    {
        // The 16 floats go row by row (M11..M14 first). With InTranspose false, GL reads the array
        // column-major, so each System.Numerics row lands in a GL column. That matches the
        // row-vector convention System.Numerics uses. Passing true swaps that layout.
        Methods.glUniformMatrix4fv(InLocation, 1, InTranspose, new[]
        {
            InM.M11, InM.M12, InM.M13, InM.M14,
            InM.M21, InM.M22, InM.M23, InM.M24,
            InM.M31, InM.M32, InM.M33, InM.M34,
            InM.M41, InM.M42, InM.M43, InM.M44,
        });
        ApiCallsCounter++;
    }

    /// <summary>
    /// Generates named vertex arrays.
    /// </summary>
    /// <returns>Vertex Array Name</returns>
    public static uint GenVertexArray()
    {
        // GL fills a caller-supplied array. A one-element array marshalled as [Out] carries the
        // single new name back.
        var Buffs = new uint[1];
        Methods.glGenVertexArrays(1, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Generates named buffer objects.
    /// </summary>
    /// <returns>Buffer name</returns>
    public static uint GenBuffer()
    {
        // One-element [Out] array; its only slot receives the generated buffer name.
        var Buffs = new uint[1];
        Methods.glGenBuffers(1, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Deletes named vertex arrays.
    /// </summary>
    /// <param name="InVertexArrays">Vertex arrays names</param>
    public static void DeleteVertexArrays(params uint[] InVertexArrays)
    {
        // The count passed is the array length, so every name given is deleted. An empty params
        // call passes a count of zero.
        Methods.glDeleteVertexArrays(InVertexArrays.Length, InVertexArrays);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Delete named buffer objects.
    /// </summary>
    /// <param name="InBuffers">Buffer objects names</param>
    public static void DeleteBuffers(params uint[] InBuffers)
    {
        // Count equals the array length; an empty call passes zero.
        Methods.glDeleteBuffers(InBuffers.Length, InBuffers);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a named vertex array object.
    /// </summary>
    /// <param name="InVertexArray">Name of vertex array</param>
    public static void BindVertexArray(uint InVertexArray)
    {
        Methods.glBindVertexArray(InVertexArray);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a named buffer object.
    /// </summary>
    /// <param name="InTarget">Buffer binding point</param>
    /// <param name="InBuffer">Name of buffer object</param>
    public static void BindBuffer(EOGLBufferTarget InTarget, uint InBuffer)
    {
        Methods.glBindBuffer(InTarget, InBuffer);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Creates and initializes a buffer object's data store.
    /// </summary>
    /// <param name="InTarget">Target buffer object</param>
    /// <param name="InSize">Size of buffer data</param>
    /// <param name="InData">Buffer data source ptr</param>
    /// <param name="InHint">Buffer data store usage hint</param>
    public static void BufferData(EOGLBufferTarget InTarget, nint InSize, nint InData, EOGLBufferUsage InHint)
    {
        // InSize is in bytes. A zero InData pointer allocates storage without copying any data.
        Methods.glBufferData(InTarget, InSize, InData, InHint);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Updates a subset of a buffer object's data store.
    /// </summary>
    /// <param name="InTarget">Target buffer object</param>
    /// <param name="InOffset">Write offset</param>
    /// <param name="InSize">Size of write data</param>
    /// <param name="InData">New data ptr</param>
    public static void BufferSubData(EOGLBufferTarget InTarget, nint InOffset, nint InSize, nint InData)
    {
        // InOffset plus InSize must fit inside the storage set by BufferData.
        Methods.glBufferSubData(InTarget, InOffset, InSize, InData);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Generate buffer objects names.
    /// </summary>
    /// <returns>A buffer object names</returns>
    public static uint GenFrameBuffer()
    {
        // One-element [Out] array receives the new framebuffer name.
        var Buffs = new uint[1];
        Methods.glGenFramebuffers(1, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Generate buffer objects names.
    /// </summary>
    /// <returns>A buffer object names</returns>
    public static uint GenRenderBuffer()
    {
        // One-element [Out] array receives the new renderbuffer name.
        var Buffs = new uint[1];
        Methods.glGenRenderbuffers(1, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Delete buffer objects names.
    /// </summary>
    /// <param name="InFrameBuffers">A buffer object names</param>
    public static void DeleteFrameBuffers(params uint[] InFrameBuffers)
    {
        // Count equals the array length; an empty call passes zero.
        Methods.glDeleteFramebuffers(InFrameBuffers.Length, InFrameBuffers);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Delete buffer objects names.
    /// </summary>
    /// <param name="InRenderBuffers">A buffer object names</param>
    public static void DeleteRenderBuffers(params uint[] InRenderBuffers)
    {
        // Count equals the array length; an empty call passes zero.
        Methods.glDeleteRenderbuffers(InRenderBuffers.Length, InRenderBuffers);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Copy a block of pixels from the read frame buffer to the draw framebuffer
    /// </summary>
    /// <param name="InSrcX1">The bounds of the source rectangle within the read buffer of the read framebuffer</param>
    /// <param name="InSrcY1">Source rectangle bottom bound</param>
    /// <param name="InSrcX2">Source rectangle right bound</param>
    /// <param name="InSrcY2">Source rectangle top bound</param>
    /// <param name="InDstX1">The bounds of the destination rectangle within the write buffer of the write framebuffer</param>
    /// <param name="InDstY1">Destination rectangle bottom bound</param>
    /// <param name="InDstX2">Destination rectangle right bound</param>
    /// <param name="InDstY2">Destination rectangle top bound</param>
    /// <param name="InMask">The bitwise OR of the flags indicating which buffers are to be copied.</param>
    /// <param name="InFilter">Controls how the image is resampled if the source and destination rectangles are not the same size.</param>
    public static void BlitFrameBuffer(int InSrcX1,
        int InSrcY1, int InSrcX2, int InSrcY2,
        int InDstX1, int InDstY1, int InDstX2, int InDstY2,
        EOGLBlitMask InMask,
        BlitFilter InFilter)
    {
        Methods.glBlitFramebuffer(InSrcX1, InSrcY1, InSrcX2, InSrcY2,
            InDstX1, InDstY1, InDstX2, InDstY2,
            InMask, InFilter);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Copy a block of pixels from the read frame buffer to the draw framebuffer
    /// </summary>
    /// <param name="InSrc">Source rectangle</param>
    /// <param name="InDst">Destination rectangle</param>
    /// <param name="InMask">The bitwise OR of the flags indicating which buffers are to be copied.</param>
    /// <param name="InFilter">Controls how the image is resampled if the source and destination rectangles are not the same size.</param>
    public static void BlitFrameBuffer(Rectangle InSrc, Rectangle InDst, EOGLBlitMask InMask, BlitFilter InFilter)
    {
        // Rectangle gives origin plus size, but the blit needs two corner coordinates. For
        // example, X=10 and Width=20 become X1=10 and X2=30. A zero width or height gives equal
        // corners, so that axis covers no pixels.
        Methods.glBlitFramebuffer(InSrc.X, InSrc.Y, InSrc.X + InSrc.Width, InSrc.Y + InSrc.Height,
            InDst.X, InDst.Y, InDst.X + InDst.Width, InDst.Y + InDst.Height,
            InMask, InFilter);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a frame buffer to a frame buffer target.
    /// </summary>
    /// <param name="InTarget">Frame buffer binding</param>
    /// <param name="InFrameBuffer">Frame buffer</param>
    public static void BindFrameBuffer(EOGLFrameBufferTarget InTarget, uint InFrameBuffer)
    {
        Methods.glBindFramebuffer(InTarget, InFrameBuffer);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a render buffer to a frame buffer target.
    /// </summary>
    /// <param name="InTarget">Render buffer binding</param>
    /// <param name="InRenderBuffer">Render buffer</param>
    public static void BindRenderBuffer(EOGLRenderBufferTarget InTarget, uint InRenderBuffer)
    {
        Methods.glBindRenderbuffer(InTarget, InRenderBuffer);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Attach a level of a texture object as a logical buffer to the currently bound framebuffer object.
    /// </summary>
    /// <param name="InTarget">Frame buffer binding</param>
    /// <param name="InAttachment">Attachment point</param>
    /// <param name="InTexTarget">Texture target</param>
    /// <param name="InTexture">Texture</param>
    /// <param name="InLevel">Texture MIP level</param>
    public static void FrameBufferTexture2D(EOGLFrameBufferTarget InTarget,
        EOGLFrameBufferSlot InAttachment, EOGLTextureTarget InTexTarget, uint InTexture, int InLevel)
    {
        Methods.glFramebufferTexture2D(InTarget, InAttachment, InTexTarget, InTexture, InLevel);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Attach a render buffer as a logical buffer to the currently bound framebuffer object.
    /// </summary>
    /// <param name="InTarget">Frame buffer binding</param>
    /// <param name="InAttachment">Attachment point</param>
    /// <param name="InRenderBufferTarget">Render buffer binding</param>
    /// <param name="InRenderBuffer">Render buffer</param>
    public static void FrameBufferRenderBuffer(EOGLFrameBufferTarget InTarget,
        EOGLFrameBufferSlot InAttachment, EOGLRenderBufferTarget InRenderBufferTarget, uint InRenderBuffer)
    {
        Methods.glFramebufferRenderbuffer(InTarget, InAttachment, InRenderBufferTarget, InRenderBuffer);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Establish the data storage format and dimensions of a renderbuffer object's image
    /// </summary>
    /// <param name="InTarget">Must be RenderBuffer</param>
    /// <param name="InInternalFormat">The internal format to use for the renderbuffer object's image</param>
    /// <param name="InWidth">The desired width of the renderbuffer, in pixels</param>
    /// <param name="InHeight">The desired height of the renderbuffer, in pixels</param>
    public static void RenderBufferStorage(EOGLRenderBufferTarget InTarget,
        EOGLRenderBufferInternalFormat InInternalFormat, int InWidth, int InHeight)
    {
        Methods.glRenderbufferStorage(InTarget, InInternalFormat, InWidth, InHeight);
        ApiCallsCounter++;
    }

    /// <summary>
    /// specify a color buffer or buffers into which fragment colors or data values will be written.
    /// (it's glDrawBuffers, but 1 is useless)
    /// </summary>
    /// <param name="InBuffer">Buffer to draw</param>
    public static void DrawBuffer(DrawBuffer InBuffer)
    {
        // Wraps the single buffer in a one-element array so the plural entry point can be used
        // with a count of 1.
        Methods.glDrawBuffers(1, new[] { InBuffer });
        ApiCallsCounter++;
    }

    /// <summary>
    /// specify a color buffer or buffers into which fragment colors or data values will be written
    /// </summary>
    /// <param name="InNum">Number of buffers</param>
    /// <param name="InBuffers">Buffers</param>
    public static void DrawBuffers(int InNum, DrawBuffer[] InBuffers)
    {
        // InNum is passed through as given and must not exceed InBuffers.Length, because the
        // native side reads that many entries.
        Methods.glDrawBuffers(InNum, InBuffers);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Generate texture names
    /// </summary>
    /// <returns>Texture names</returns>
    public static uint GenTexture()
    {
        var Buffs = new uint[1];
        // The count comes from the array length, so the count and the buffer size cannot disagree.
        Methods.glGenTextures(Buffs.Length, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Delete named textures.
    /// </summary>
    /// <param name="InTextures">Texture names</param>
    public static void DeleteTextures(params uint[] InTextures)
    {
        // Count equals the array length; an empty call passes zero.
        Methods.glDeleteTextures(InTextures.Length, InTextures);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Select active texture unit.
    /// </summary>
    /// <param name="InUnit">Must be [0,<see cref="EOGLAvailableApiTypes.MaxTextureUnits"/>)</param>
    /// <param name="InOffset">Texture unit offset</param>
    public static void ActiveTexture(EOGLTextureUnit InUnit, uint InOffset = 0)
    {
        // The unit is the enum's numeric value plus the offset. An offset of 3 from the first unit
        // selects the fourth unit. The result must stay below the platform's texture unit limit;
        // the sum is not checked here.
        Methods.glActiveTexture((uint)InUnit + InOffset);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a named texture to a texturing target.
    /// </summary>
    /// <param name="InTarget">Texture target</param>
    /// <param name="InTextureID">Name of a texture to bind</param>
    public static void BindTexture(EOGLTextureTarget InTarget, uint InTextureID)
    {
        Methods.glBindTexture(InTarget, InTextureID);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a two-dimensional texture image.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InInternalFormat">Internal format</param>
    /// <param name="InWidth">Width</param>
    /// <param name="InHeight">Height</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InPixelType">Texel data type</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void TexImage2D(EOGLTextureTarget InTarget, int InLevel, EOGLPixelFormat InInternalFormat, int InWidth, int InHeight,
        EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels)
    {
        // The border argument is always 0 here, so callers cannot request a bordered image.
        Methods.glTexImage2D(InTarget, InLevel, InInternalFormat, InWidth, InHeight, 0, InFormat, InPixelType, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a three-dimensional texture image.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InInternalFormat">Internal format</param>
    /// <param name="InWidth">Width</param>
    /// <param name="InHeight">Height</param>
    /// <param name="InDepth">Depth</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InPixelType">Texel data type</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void TexImage3D(EOGLTextureTarget InTarget, int InLevel, EOGLPixelFormat InInternalFormat, int InWidth, int InHeight, int InDepth,
        EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels)
    {
        // The border is always passed as 0.
        Methods.glTexImage3D(InTarget, InLevel, InInternalFormat, InWidth, InHeight, InDepth, 0, InFormat, InPixelType, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a two-dimensional texture subimage.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InRect">Texel rectangle</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InPixelType">Texel data type</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void TexSubImage2D(EOGLTextureTarget InTarget, int InLevel, Rectangle InRect,
        EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels)
    {
        // Rectangle X/Y become the texel offset and Width/Height the region size. The region must
        // fit inside the existing level.
        Methods.glTexSubImage2D(InTarget, InLevel, InRect.X, InRect.Y, InRect.Width, InRect.Height, InFormat, InPixelType, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a three-dimensional texture subimage.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InRect">Texel rectangle</param>
    /// <param name="InZOffset">Texture Z offset</param>
    /// <param name="InDepth">Depth</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InPixelType">Texel data type</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void TexSubImage3D(EOGLTextureTarget InTarget, int InLevel, Rectangle InRect, int InZOffset, int InDepth,
        EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels)
    {
        // Rectangle supplies X/Y offset and width/height; Z offset and depth come separately.
        Methods.glTexSubImage3D(InTarget, InLevel, InRect.X, InRect.Y, InZOffset, InRect.Width, InRect.Height, InDepth, InFormat, InPixelType, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a two-dimensional texture image in a compressed format.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InInternalFormat">Internal format</param>
    /// <param name="InWidth">Width</param>
    /// <param name="InHeight">Height</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InDataSize">Texel data size</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void CompressedTexImage2D(EOGLTextureTarget InTarget, int InLevel, EOGLCompressedPixelFormat InInternalFormat, int InWidth, int InHeight,
        EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels)
    {
        // The border is always passed as 0. InDataSize must be the byte size of the compressed
        // data at InPixels.
        Methods.glCompressedTexImage2D(InTarget, InLevel, InInternalFormat, InWidth, InHeight, 0, InFormat, InDataSize, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a three-dimensional texture image in a compressed format.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InInternalFormat">Internal format</param>
    /// <param name="InWidth">Width</param>
    /// <param name="InHeight">Height</param>
    /// <param name="InDepth">Depth</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InDataSize">Texel data size</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void CompressedTexImage3D(EOGLTextureTarget InTarget, int InLevel, EOGLCompressedPixelFormat InInternalFormat, int InWidth, int InHeight,
        int InDepth, EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels)
    {
        // The border is always passed as 0, and InDataSize is the compressed byte count.
        Methods.glCompressedTexImage3D(InTarget, InLevel, InInternalFormat, InWidth, InHeight, InDepth, 0, InFormat, InDataSize, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a two-dimensional texture subimage in a compressed format.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InRect">Texel rectangle</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InDataSize">Texel data size</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void CompressedTexSubImage2D(EOGLTextureTarget InTarget, int InLevel, Rectangle InRect, EOGLCompressedPixelFormat InFormat,
        int InDataSize, nint InPixels)
    {
        // The rectangle gives offset and size; InDataSize is the byte count of the compressed
        // block data.
        Methods.glCompressedTexSubImage2D(InTarget, InLevel, InRect.X, InRect.Y, InRect.Width, InRect.Height, InFormat, InDataSize, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Specify a three-dimensional texture subimage in a compressed format.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InLevel">Texture MIP level</param>
    /// <param name="InRect">Texel rectangle</param>
    /// <param name="InZOffset">Texture Z offset</param>
    /// <param name="InDepth">Depth</param>
    /// <param name="InFormat">Texel data format</param>
    /// <param name="InDataSize">Texel data size</param>
    /// <param name="InPixels">Texel data ptr</param>
    public static void CompressedTexSubImage3D(EOGLTextureTarget InTarget, int InLevel, Rectangle InRect, int InZOffset, int InDepth,
        EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels)
    {
        // The rectangle gives the X/Y offset and size, the Z range comes from InZOffset and
        // InDepth, and InDataSize is the compressed byte count.
        Methods.glCompressedTexSubImage3D(InTarget, InLevel, InRect.X, InRect.Y, InZOffset, InRect.Width, InRect.Height, InDepth, InFormat, InDataSize, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set texture parameters.
    /// </summary>
    /// <param name="InTarget">Target</param>
    /// <param name="InName">State</param>
    /// <param name="InParam">New value</param>
    public static void TexParameter(EOGLTextureTarget InTarget, EOGLSamplerParameterName InName, int InParam)
    {
        Methods.glTexParameteri(InTarget, InName, InParam);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Generate mipmaps for a specified texture target.
    /// </summary>
    /// <param name="InTarget">Target</param>
    public static void GenerateMipMap(EOGLTextureTarget InTarget)
    {
        Methods.glGenerateMipmap(InTarget);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Generate sampler objects names.
    /// </summary>
    /// <returns>Sampler objects names</returns>
    public static uint GenSampler()
    {
        var Buffs = new uint[1];
        // The count comes from the array length; the single slot receives the sampler name.
        Methods.glGenSamplers(Buffs.Length, Buffs);
        ApiCallsCounter++;
        return Buffs[0];
    }

    /// <summary>
    /// Delete named sampler objects.
    /// </summary>
    /// <param name="InSamplers">Sampler objects names</param>
    public static void DeleteSamplers(params uint[] InSamplers)
    {
        // Count equals the array length; an empty call passes zero.
        Methods.glDeleteSamplers(InSamplers.Length, InSamplers);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Bind a named sampler to a texturing unit.
    /// </summary>
    /// <param name="InUnit">Unit</param>
    /// <param name="InSampler">Sampler</param>
    public static void BindSampler(uint InUnit, uint InSampler)
    {
        Methods.glBindSampler(InUnit, InSampler);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Sets sampler int-parameter.
    /// </summary>
    /// <param name="InSampler">Sampler</param>
    /// <param name="InName">Name</param>
    /// <param name="InParam">New value</param>
    public static void SamplerParameter(uint InSampler, EOGLSamplerParameterName InName, int InParam)
    {
        Methods.glSamplerParameteri(InSampler, InName, InParam);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Sets sampler float-parameter.
    /// </summary>
    /// <param name="InSampler">Sampler</param>
    /// <param name="InName">Name</param>
    /// <param name="InParam">New value</param>
    public static void SamplerParameter(uint InSampler, EOGLSamplerParameterName InName, float InParam)
    {
        Methods.glSamplerParameterf(InSampler, InName, InParam);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Renders primitives from array data.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InFirst">Starting index in the enabled arrays</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    public static void DrawArrays(EOGLPrimitiveType InMode, int InFirst, int InCount)
    {
        // Each draw raises both counters: the general call count and the draw call count.
        Methods.glDrawArrays(InMode, InFirst, InCount);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Draw multiple instances of a set of primitives, extracting data from bound vertex array objects.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InFirst">Starting index in the enabled arrays</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    /// <param name="InInstances">Number of instances of the specified range of indices to be rendered.</param>
    public static void DrawArraysInstanced(EOGLPrimitiveType InMode, int InFirst, int InCount, int InInstances)
    {
        // Counted once as a draw call, however many instances are drawn.
        Methods.glDrawArraysInstanced(InMode, InFirst, InCount, InInstances);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Renders primitives from elements data.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    /// <param name="InType">Index type</param>
    /// <param name="InIndices">Indices offset</param>
    public static void DrawElements(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType, int InIndices)
    {
        // The int offset widens to nint on the native side. It is a byte offset into the bound
        // element buffer, not a client pointer. For example, 6 with 16-bit indices starts at the
        // fourth index.
        Methods.glDrawElements(InMode, InCount, InType, InIndices);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Renders elements with base vertex offset.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    /// <param name="InType">Index type</param>
    /// <param name="InIndices">Indices offset</param>
    /// <param name="InBaseVertex">Vertex base index</param>
    public static void DrawElementsBaseVertex(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType, int InIndices, int InBaseVertex)
    {
        // Byte offset into the element buffer, widened to nint. InBaseVertex is added to each
        // fetched index.
        Methods.glDrawElementsBaseVertex(InMode, InCount, InType, InIndices, InBaseVertex);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Draw multiple instances of a set of primitives from array data, extracting data from bound vertex array objects.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    /// <param name="InType">Index type</param>
    /// <param name="InIndices">Indices offset</param>
    /// <param name="InInstanceCount">Number of instances of the specified range of indices to be rendered.</param>
    public static void DrawElementsInstanced(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType, int InIndices, int InInstanceCount)
    {
        // Byte offset into the element buffer, widened to nint.
        Methods.glDrawElementsInstanced(InMode, InCount, InType, InIndices, InInstanceCount);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Draw multiple instances of a set of primitives from array data, extracting data from bound vertex array objects with base vertex offset.
    /// </summary>
    /// <param name="InMode">Render primitive type</param>
    /// <param name="InCount">Number of indices to be rendered.</param>
    /// <param name="InType">Index type</param>
    /// <param name="InIndices">Indices offset</param>
    /// <param name="InInstanceCount">Number of instances of the specified range of indices to be rendered.</param>
    /// <param name="InBaseVertex">Vertex base index</param>
    public static void DrawElementsInstancedBaseVertex(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType,
        int InIndices, int InInstanceCount, int InBaseVertex)
    {
        // Byte offset widened to nint; InBaseVertex is added to every index of every instance.
        Methods.glDrawElementsInstancedBaseVertex(InMode, InCount, InType, InIndices, InInstanceCount, InBaseVertex);
        ApiCallsCounter++;
        ApiDrawCallsCounter++;
    }

    /// <summary>
    /// Return error information.
    /// </summary>
    /// <returns>Error code</returns>
    public static EOGLErrorCode GetError()
    {
        // Not counted in ApiCallsCounter, so error polling does not inflate the call statistics.
        return Methods.glGetError();
    }

    /// <summary>
    /// Returns a string describing the current GL connection.
    /// </summary>
    /// <param name="InName">String identifier</param>
    /// <returns>Requested string</returns>
    public static string GetString(EOGLStringName InName)
    {
        // Counted before the native call and its marshalling.
        ApiCallsCounter++;
        // Converts the returned native pointer to a managed string as ANSI text.
        return Marshal.PtrToStringAnsi(Methods.glGetString(InName))!;
    }

    /// <summary>
    /// Return the location of an attribute variable
    /// </summary>
    /// <param name="InProgram">Program name</param>
    /// <param name="InName">Name of the vertex attribute variable</param>
    /// <returns>Location of the vertex attribute variable</returns>
    public static int GetAttribLocation(uint InProgram, string InName)
    {
        // Counted before the call. The name is marshalled as a string, and the native side returns
        // -1 for an unknown attribute.
        ApiCallsCounter++;
        return Methods.glGetAttribLocation(InProgram, InName);
    }

    /// <summary>
    /// Return the location of a uniform variable
    /// </summary>
    /// <param name="InProgram">Program ID</param>
    /// <param name="InName">Name of the uniform variable</param>
    /// <returns>Location of the uniform variable</returns>
    public static int GetUniformLocation(uint InProgram, string InName)
    {
        // Counted before the call. A result of -1 means no active uniform by that name, and
        // uniform setters ignore location -1.
        ApiCallsCounter++;
        return Methods.glGetUniformLocation(InProgram, InName);
    }

    /// <summary>
    /// Return the boolean state of a parameters
    /// </summary>
    /// <param name="InPName">Parameter ID</param>
    /// <param name="OutParams">Parameter results</param>
    public static void GetBoolean(PNames InPName, bool[] OutParams)
    {
        // OutParams must be large enough for every value the queried parameter returns; it is
        // filled in place.
        Methods.glGetBooleanv(InPName, OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Return the integer state of a parameters
    /// </summary>
    /// <param name="InPName">Parameter ID</param>
    /// <param name="OutParams">Parameter results</param>
    public static void GetInteger(PNames InPName, int[] OutParams)
    {
        // The array must hold as many ints as the parameter yields; it is filled in place.
        Methods.glGetIntegerv(InPName, OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Return the 64-bit integer state of a parameters
    /// </summary>
    /// <param name="InPName">Parameter ID</param>
    /// <param name="OutParams">Parameter results</param>
    public static void GetInteger64(PNames InPName, long[] OutParams)
    {
        // The array must hold as many longs as the parameter yields.
        Methods.glGetInteger64v(InPName, OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Return the floating state of a parameters
    /// </summary>
    /// <param name="InPName">Parameter ID</param>
    /// <param name="OutParams">Parameter results</param>
    public static void GetFloat(PNames InPName, float[] OutParams)
    {
        // The array must hold as many floats as the parameter yields.
        Methods.glGetFloatv(InPName, OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Return the floating state of a parameters
    /// </summary>
    /// <param name="InPName">Parameter ID</param>
    /// <param name="OutParams">Parameter results</param>
    public static void GetDouble(PNames InPName, double[] OutParams)
    {
        // The array must hold as many doubles as the parameter yields.
        Methods.glGetDoublev(InPName, OutParams);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Clear buffers to preset values.
    /// </summary>
    /// <param name="InMask">Color/Depth/Stencil</param>
    public static void Clear(EOGLClearFlags InMask)
    {
        Methods.glClear(InMask);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the viewport.
    /// </summary>
    /// <param name="InRect">Viewport rect</param>
    public static void Viewport(Rectangle InRect)
    {
        // Rectangle X/Y are the lower-left corner in window pixels, and Width/Height are the
        // extent.
        Methods.glViewport(InRect.X, InRect.Y, InRect.Width, InRect.Height);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Set the viewport.
    /// </summary>
    /// <param name="InX">Viewport x position.</param>
    /// <param name="InY">Viewport y position.</param>
    /// <param name="InWidth">Viewport width</param>
    /// <param name="InHeight">Viewport height</param>
    public static void Viewport(int InX, int InY, int InWidth, int InHeight)
    {
        Methods.glViewport(InX, InY, InWidth, InHeight);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Defines the scissor box.
    /// </summary>
    /// <param name="InRect">Scissor box.</param>
    public static void Scissor(Rectangle InRect)
    {
        // Same layout as Viewport: lower-left corner plus size. It has an effect only while the
        // scissor test is enabled.
        Methods.glScissor(InRect.X, InRect.Y, InRect.Width, InRect.Height);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Defines the scissor box.
    /// </summary>
    /// <param name="InX">X position.</param>
    /// <param name="InY">Y position.</param>
    /// <param name="InWidth">Width</param>
    /// <param name="InHeight">Height</param>
    public static void Scissor(int InX, int InY, int InWidth, int InHeight)
    {
        Methods.glScissor(InX, InY, InWidth, InHeight);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Enable a generic vertex attribute array.
    /// </summary>
    /// <param name="InIndex">Index of the generic vertex attribute</param>
    public static void EnableVertexAttribArray(int InIndex)
    {
        // Negative indices wrap to large unsigned values through the cast.
        Methods.glEnableVertexAttribArray((uint)InIndex);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Disable a generic vertex attribute array.
    /// </summary>
    /// <param name="InIndex">Index of the generic vertex attribute</param>
    public static void DisableVertexAttribArray(int InIndex)
    {
        // Same unsigned cast as EnableVertexAttribArray.
        Methods.glDisableVertexAttribArray((uint)InIndex);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Define an array of generic vertex attribute data.
    /// </summary>
    /// <param name="InIndex">Index of the generic vertex attribute</param>
    /// <param name="InSize">Number of components per generic vertex attribute</param>
    /// <param name="InType">Data type of each component</param>
    /// <param name="InNormalized">Normalized fixed-point data values</param>
    /// <param name="InStride">Byte offset between consecutive generic vertex attributes.</param>
    /// <param name="InOffset">Offset of the first component of the parameter</param>
    public static void VertexAttribPointer(int InIndex, int InSize, EOGLVertexElementType InType, bool InNormalized, int InStride, int InOffset)
    {
        // The offset is widened to nint and read as a byte offset into the bound array buffer. The
        // cast to uint turns a negative index into a very large one.
        Methods.glVertexAttribPointer((uint)InIndex, InSize, InType, InNormalized, InStride, InOffset);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Instance vertex attribute.
    /// </summary>
    /// <param name="InIndex">Index of the generic vertex attribute</param>
    /// <param name="InDivisor">Divisor</param>
    public static void VertexAttribDivisor(int InIndex, int InDivisor)
    {
        // Both values are cast to uint, so negative inputs wrap. A divisor of 0 advances per
        // vertex, and 1 advances once per instance.
        Methods.glVertexAttribDivisor((uint)InIndex, (uint)InDivisor);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Read a block of pixels from the current frame buffer.
    /// </summary>
    /// <param name="InRect">Pixel rectangle</param>
    /// <param name="InFormat">Specifies the format for the returned pixel values</param>
    /// <param name="InType">Specifies the data type for returned pixel values</param>
    /// <param name="InPixels">Pixels ptr</param>
    public static void ReadPixels(Rectangle InRect, EOGLPixelFormat InFormat, EOGLPixelType InType, nint InPixels)
    {
        // InPixels must point to memory large enough for Width*Height pixels in the given format
        // and type. For example, 4x2 RGBA bytes need 32 bytes.
        Methods.glReadPixels(InRect.X, InRect.Y, InRect.Width, InRect.Height, InFormat, InType, InPixels);
        ApiCallsCounter++;
    }

    /// <summary>
    /// Forces execution of GL commands in finite time.
    /// </summary>
    public static void Flush()
    {
        Methods.glFlush();
        ApiCallsCounter++;
    }

    #endregion

    #region Methods

    /// <summary>
    /// OpenGL methods.
    /// </summary>
    internal abstract class Methods : LibraryMethodCollection
    {
        #region Methods Types

        /// <summary>
        /// Select active texture unit.
        /// </summary>
        /// <param name="InUnit">Must be [0,<see cref="EOGLAvailableApiTypes.MaxTextureUnits"/>)</param>
        public delegate void glActiveTexture_Delegate(uint InUnit);

        /// <summary>
        /// Attaches a shader object to a program object.
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        /// <param name="InShader">Shader ID</param>
        public delegate void glAttachShader_Delegate(uint InProgram, uint InShader);

        /// <summary>
        /// Bind a named buffer object.
        /// </summary>
        /// <param name="InTarget">Buffer binding point</param>
        /// <param name="InBuffer">Name of buffer object</param>
        public delegate void glBindBuffer_Delegate(EOGLBufferTarget InTarget, uint InBuffer);

        /// <summary>
        /// Bind a frame buffer to a frame buffer target.
        /// </summary>
        /// <param name="InTarget">Frame buffer binding</param>
        /// <param name="InBuffer">Frame buffer</param>
        public delegate void glBindFramebuffer_Delegate(EOGLFrameBufferTarget InTarget, uint InBuffer);

        /// <summary>
        /// Bind a render buffer to a frame buffer target.
        /// </summary>
        /// <param name="InTarget">Render buffer binding</param>
        /// <param name="InBuffer">Render buffer</param>
        public delegate void glBindRenderbuffer_Delegate(EOGLRenderBufferTarget InTarget, uint InBuffer);

        /// <summary>
        /// Bind a named sampler to a texturing unit.
        /// </summary>
        /// <param name="InUnit">Unit</param>
        /// <param name="InSampler">Sampler</param>
        public delegate void glBindSampler_Delegate(uint InUnit, uint InSampler);

        /// <summary>
        /// Bind a named texture to a texturing target.
        /// </summary>
        /// <param name="InTarget">Texture target</param>
        /// <param name="InTextureID">Name of a texture to bind</param>
        public delegate void glBindTexture_Delegate(EOGLTextureTarget InTarget, uint InTextureID);

        /// <summary>
        /// Bind a named vertex array object.
        /// </summary>
        /// <param name="InVertexArray">Name of vertex array</param>
        public delegate void glBindVertexArray_Delegate(uint InVertexArray);

        /// <summary>
        /// Specify the constant color used for blending
        /// </summary>
        public delegate void glBlendColor_Delegate(float InRed, float InGreen, float InBlue, float InAlpha);

        /// <summary>
        /// Specify pixel arithmetic for RGB and alpha components separately
        /// <param name="InColorSrc">Specifies how the red, green, and blue source blending factors are computed</param>
        /// <param name="InColorDst">Specifies how the red, green, and blue destination blending factors are computed</param>
        /// <param name="InAlphaSrc">Specifies how the alpha source blending factor is computed</param>
        /// <param name="InAlphaDst">Specifies how the alpha destination blending factor is computed</param>
        /// </summary>
        public delegate void glBlendFuncSeparate_Delegate(EOGLBlend InColorSrc, EOGLBlend InColorDst, EOGLBlend InAlphaSrc, EOGLBlend InAlphaDst);

        /// <summary>
        /// Specify pixel arithmetic.
        /// </summary>
        /// <param name="InSrc">Specifies how the red, green, blue, and alpha source blending factors are computed</param>
        /// <param name="InDest">Specifies how the red, green, blue, and alpha destination blending factors are computed</param>
        public delegate void glBlendFunc_Delegate(EOGLBlend InSrc, EOGLBlend InDest);

        /// <summary>
        /// Copy a block of pixels from the read frame buffer to the draw framebuffer
        /// </summary>
        /// <param name="InSrcX1">The bounds of the source rectangle within the read buffer of the read framebuffer</param>
        /// <param name="InSrcX2">Source rectangle right bound</param>
        /// <param name="InSrcY1">Source rectangle bottom bound</param>
        /// <param name="InSrcY2">Source rectangle top bound</param>
        /// <param name="InDstX1">The bounds of the destination rectangle within the write buffer of the write framebuffer</param>
        /// <param name="InDstX2">Destination rectangle right bound</param>
        /// <param name="InDstY1">Destination rectangle bottom bound</param>
        /// <param name="InDstY2">Destination rectangle top bound</param>
        /// <param name="InMask">The bitwise OR of the flags indicating which buffers are to be copied.</param>
        /// <param name="InFilter">Controls how the image is resampled if the source and destination rectangles are not the same size.</param>
        public delegate void glBlitFramebuffer_Delegate(int InSrcX1, int InSrcY1, int InSrcX2, int InSrcY2,
            int InDstX1, int InDstY1, int InDstX2, int InDstY2,
            EOGLBlitMask InMask,
            BlitFilter InFilter);

        /// <summary>
        /// Creates and initializes a buffer object's data store.
        /// </summary>
        /// <param name="InTarget">Target buffer object</param>
        /// <param name="InSize">Size of buffer data</param>
        /// <param name="InData">Buffer data source ptr</param>
        /// <param name="InHint">Buffer data store usage hint</param>
        public delegate void glBufferData_Delegate(EOGLBufferTarget InTarget, nint InSize, nint InData, EOGLBufferUsage InHint);

        /// <summary>
        /// Updates a subset of a buffer object's data store.
        /// </summary>
        /// <param name="InTarget">Target buffer object</param>
        /// <param name="InOffset">Write offset</param>
        /// <param name="InSize">Size of write data</param>
        /// <param name="InData">New data ptr</param>
        public delegate void glBufferSubData_Delegate(EOGLBufferTarget InTarget, nint InOffset, nint InSize, nint InData);

        /// <summary>
        /// Specify clear values for the <see cref="EOGLClearFlags.Color"/>
        /// </summary>
        public delegate void glClearColor_Delegate(float InRed, float InGreen, float InBlue, float InAlpha);

        /// <summary>
        /// Specify clear value for the <see cref="EOGLClearFlags.Depth"/>
        /// </summary>
        /// <param name="InS">New clear value.</param>
        public delegate void glClearDepth_Delegate(double InS);

        /// <summary>
        /// Specify clear value for the <see cref="EOGLClearFlags.Stencil"/>
        /// </summary>
        /// <param name="InS">New clear value.</param>
        public delegate void glClearStencil_Delegate(int InS);

        /// <summary>
        /// Clear buffers to preset values.
        /// </summary>
        /// <param name="InMask">Color/Depth/Stencil</param>
        public delegate void glClear_Delegate(EOGLClearFlags InMask);

        /// <summary>
        /// Enable or disable writing of frame buffer color components.
        /// </summary>
        /// <param name="InRed">Enable red writing.</param>
        /// <param name="InGreen">Enable green writing.</param>
        /// <param name="InBlue">Enable blue writing.</param>
        /// <param name="InAlpha">Enable alpha writing.</param>
        public delegate void glColorMask_Delegate(bool InRed, bool InGreen, bool InBlue, bool InAlpha);

        /// <summary>
        /// Compiles a shader object.
        /// </summary>
        /// <param name="InShader">Shader ID</param>
        public delegate void glCompileShader_Delegate(uint InShader);

        /// <summary>
        /// Specify a two-dimensional texture image in a compressed format.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InInternalFormat">Internal format</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InBorder">Border</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InDataSize">Texel data size</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glCompressedTexImage2D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            EOGLCompressedPixelFormat InInternalFormat, int InWidth, int InHeight, int InBorder,
            EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels);

        /// <summary>
        /// Specify a three-dimensional texture image in a compressed format.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InInternalFormat">Internal format</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InDepth">Depth</param>
        /// <param name="InBorder">Border</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InDataSize">Texel data size</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glCompressedTexImage3D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            EOGLCompressedPixelFormat InInternalFormat, int InWidth, int InHeight, int InDepth, int InBorder,
            EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels);

        /// <summary>
        /// Specify a two-dimensional texture subimage in a compressed format.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InXOffset">Width offset</param>
        /// <param name="InYOffset">Height offset</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InDataSize">Texel data size</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glCompressedTexSubImage2D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            int InXOffset, int InYOffset, int InWidth, int InHeight,
            EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels);

        /// <summary>
        /// Specify a three-dimensional texture subimage in a compressed format.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InXOffset">Width offset</param>
        /// <param name="InYOffset">Height offset</param>
        /// <param name="InZOffset">Depth offset</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InDepth">Depth</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InDataSize">Texel data size</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glCompressedTexSubImage3D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            int InXOffset, int InYOffset, int InZOffset, int InWidth, int InHeight,
            int InDepth, EOGLCompressedPixelFormat InFormat, int InDataSize, nint InPixels);

        /// <summary>
        /// Create a program object.
        /// </summary>
        /// <returns>ID of created program</returns>
        public delegate uint glCreateProgram_Delegate();

        /// <summary>
        /// Create a shader object.
        /// </summary>
        /// <param name="InType">Type of shader</param>
        /// <returns>ID of created shader</returns>
        public delegate uint glCreateShader_Delegate(EOGLShaderType InType);

        /// <summary>
        /// Cull front- or back-face polygons based on their winding in window coordinates
        /// </summary>
        /// <param name="InMode">Polygon mode.</param>
        public delegate void glCullFace_Delegate(EOGLCullMode InMode);

        /// <summary>
        /// Delete named buffer objects.
        /// </summary>
        /// <param name="InNum">Number of buffers to delete</param>
        /// <param name="InBuffers">Buffer objects names</param>
        public delegate void glDeleteBuffers_Delegate(int InNum, uint[] InBuffers);

        /// <summary>
        /// Delete buffer objects names.
        /// </summary>
        /// <param name="InNum">Number of buffers to delete</param>
        /// <param name="InFrameBuffers">A buffer object names</param>
        public delegate void glDeleteFramebuffers_Delegate(int InNum, uint[] InFrameBuffers);

        /// <summary>
        /// Delete a program object.
        /// </summary>
        /// <param name="InProgram">Program Id</param>
        public delegate void glDeleteProgram_Delegate(uint InProgram);

        /// <summary>
        /// Delete buffer objects names.
        /// </summary>
        /// <param name="InNum">Number of buffers to delete</param>
        /// <param name="InRenderBuffers">A buffer object names</param>
        public delegate void glDeleteRenderbuffers_Delegate(int InNum, uint[] InRenderBuffers);

        /// <summary>
        /// Delete named sampler objects.
        /// </summary>
        /// <param name="InNum">Number of samplers to delete</param>
        /// <param name="InSamplers">Sampler objects names</param>
        public delegate void glDeleteSamplers_Delegate(int InNum, uint[] InSamplers);

        /// <summary>
        /// Delete a shader object.
        /// </summary>
        /// <param name="InShader">Shader ID</param>
        public delegate void glDeleteShader_Delegate(uint InShader);

        /// <summary>
        /// Delete named textures.
        /// </summary>
        /// <param name="InNum">Number of textures to delete</param>
        /// <param name="InTextures">Texture names</param>
        public delegate void glDeleteTextures_Delegate(int InNum, uint[] InTextures);

        /// <summary>
        /// Delete named vertex arrays.
        /// </summary>
        /// <param name="InNum">Number of vertex arrays to delete</param>
        /// <param name="InVertexArrays">Vertex arrays names</param>
        public delegate void glDeleteVertexArrays_Delegate(int InNum, uint[] InVertexArrays);

        /// <summary>
        /// Specify the value used for depth buffer comparisons.
        /// </summary>
        /// <param name="InFunc">Compare function.</param>
        public delegate void glDepthFunc_Delegate(EOGLCompareFunction InFunc);

        /// <summary>
        /// Enable or disable writing to the depth buffer.
        /// </summary>
        /// <param name="InRed">Depth red mask</param>
        /// <param name="InGreen">Depth green mask</param>
        /// <param name="InBlue">Depth blue mask</param>
        /// <param name="InAlpha">Depth alpha mask</param>
        public delegate void glDepthMask_Delegate(bool InRed, bool InGreen, bool InBlue, bool InAlpha);

        /// <summary>
        /// Detaches a shader object from a program object.
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        /// <param name="InShader">Shader ID</param>
        public delegate void glDetachShader_Delegate(uint InProgram, uint InShader);

        /// <summary>
        /// Disable a generic vertex attribute array.
        /// </summary>
        /// <param name="InIndex">Index of the generic vertex attribute</param>
        public delegate void glDisableVertexAttribArray_Delegate(uint InIndex);

        /// <summary>
        /// Disable server-side GL capabilities
        /// </summary>
        /// <param name="InCap">Capability to disable</param>
        public delegate void glDisable_Delegate(EOGLEnableCap InCap);

        /// <summary>
        /// Draw multiple instances of a set of primitives, extracting data from bound vertex array objects.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InFirst">Starting index in the enabled arrays</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        /// <param name="InPrimCount">Number of instances to be rendered.</param>
        public delegate void glDrawArraysInstanced_Delegate(EOGLPrimitiveType InMode, int InFirst, int InCount, int InPrimCount);

        /// <summary>
        /// Renders primitives from array data.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InFirst">Starting index in the enabled arrays</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        public delegate void glDrawArrays_Delegate(EOGLPrimitiveType InMode, int InFirst, int InCount);

        /// <summary>
        /// specify a color buffer or buffers into which fragment colors or data values will be written
        /// </summary>
        /// <param name="InNum">Number of buffers</param>
        /// <param name="InBuffers">Buffers</param>
        public delegate void glDrawBuffers_Delegate(int InNum, DrawBuffer[] InBuffers);

        /// <summary>
        /// Renders primitives from elements data.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        /// <param name="InType">Index type</param>
        /// <param name="InIndices">Indices offset</param>
        /// <param name="InBaseVertex">Vertex base index</param>
        public delegate void glDrawElementsBaseVertex_Delegate(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType, nint InIndices, int InBaseVertex);

        /// <summary>
        /// Draw multiple instances of a set of primitives from array data, extracting data from bound vertex array objects with base vertex offset.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        /// <param name="InType">Index type</param>
        /// <param name="InIndices">Indices offset</param>
        /// <param name="InInstanceCount">Number of instances of the specified range of indices to be rendered.</param>
        /// <param name="InBaseVertex">Vertex base index</param>
        public delegate void glDrawElementsInstancedBaseVertex_Delegate(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType,
            nint InIndices, int InInstanceCount, int InBaseVertex);

        /// <summary>
        /// Draw multiple instances of a set of primitives from array data, extracting data from bound vertex array objects.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        /// <param name="InType">Index type</param>
        /// <param name="InIndices">Indices offset</param>
        /// <param name="InInstanceCount">Number of instances of the specified range of indices to be rendered.</param>
        public delegate void glDrawElementsInstanced_Delegate(EOGLPrimitiveType InMode, int InCount,
            EOGLDrawElementsType InType, nint InIndices, int InInstanceCount);

        /// <summary>
        /// Renders primitives from elements data.
        /// </summary>
        /// <param name="InMode">Render primitive type</param>
        /// <param name="InCount">Number of indices to be rendered.</param>
        /// <param name="InType">Index type</param>
        /// <param name="InIndices">Indices offset</param>
        public delegate void glDrawElements_Delegate(EOGLPrimitiveType InMode, int InCount, EOGLDrawElementsType InType, nint InIndices);

        /// <summary>
        /// Enable a generic vertex attribute array.
        /// </summary>
        /// <param name="InIndex">Index of the generic vertex attribute</param>
        public delegate void glEnableVertexAttribArray_Delegate(uint InIndex);

        /// <summary>
        /// Enable server-side GL capabilities
        /// </summary>
        /// <param name="InCap">Capability to enable</param>
        public delegate void glEnable_Delegate(EOGLEnableCap InCap);

        /// <summary>
        /// Forces execution of GL commands in finite time.
        /// </summary>
        public delegate void glFlush_Delegate();

        /// <summary>
        /// Attach a render buffer as a logical buffer to the currently bound framebuffer object.
        /// </summary>
        /// <param name="InTarget">Frame buffer binding</param>
        /// <param name="InAttachment">Attachment point</param>
        /// <param name="InRenderBufferTarget">Render buffer binding</param>
        /// <param name="InRenderBuffer">Render buffer</param>
        public delegate void glFramebufferRenderbuffer_Delegate(EOGLFrameBufferTarget InTarget,
            EOGLFrameBufferSlot InAttachment, EOGLRenderBufferTarget InRenderBufferTarget, uint InRenderBuffer);

        /// <summary>
        /// Attach a level of a texture object as a logical buffer to the currently bound framebuffer object.
        /// </summary>
        /// <param name="InTarget">Frame buffer binding</param>
        /// <param name="InAttachment">Attachment point</param>
        /// <param name="InTexTarget">Texture target</param>
        /// <param name="InTexture">Texture</param>
        /// <param name="InLevel">Texture MIP level</param>
        public delegate void glFramebufferTexture2D_Delegate(EOGLFrameBufferTarget InTarget,
            EOGLFrameBufferSlot InAttachment, EOGLTextureTarget InTexTarget, uint InTexture, int InLevel);

        /// <summary>
        /// Define fron- and back-facing polygons.
        /// </summary>
        /// <param name="InMode">Faced polygon mode.</param>
        public delegate void glFrontFace_Delegate(EOGLFaceMode InMode);

        /// <summary>
        /// Generates named buffer objects.
        /// </summary>
        /// <param name="InNum">Number of buffer names to generate</param>
        /// <param name="OutBuffers">Buffer names</param>
        public delegate void glGenBuffers_Delegate(int InNum, [Out] uint[] OutBuffers);

        /// <summary>
        /// Generate buffer objects names.
        /// </summary>
        /// <param name="InNum">Number of buffer names to generate</param>
        /// <param name="OutFrameBuffers">Buffer names</param>
        public delegate void glGenFramebuffers_Delegate(int InNum, [Out] uint[] OutFrameBuffers);

        /// <summary>
        /// Generate buffer objects names.
        /// </summary>
        /// <param name="InNum">Number of buffer names to generate</param>
        /// <param name="OutRenderBuffers">Buffer objects names</param>
        public delegate void glGenRenderbuffers_Delegate(int InNum, [Out] uint[] OutRenderBuffers);

        /// <summary>
        /// Generate sampler objects names.
        /// </summary>
        /// <param name="InNum">Number of sampler names to generate</param>
        /// <param name="OutSamplers">Sampler objects names</param>
        public delegate void glGenSamplers_Delegate(int InNum, [Out] uint[] OutSamplers);

        /// <summary>
        /// Generate texture names
        /// </summary>
        /// <param name="InNum">Number of textures names to generate</param>
        /// <param name="OutTextures">Texture names</param>
        public delegate void glGenTextures_Delegate(int InNum, [Out] uint[] OutTextures);

        /// <summary>
        /// Generates named vertex arrays.
        /// </summary>
        /// <param name="InNum">Number of vertex arrays names to generate</param>
        /// <param name="OutVertexArrays">Vertex arrays names</param>
        public delegate void glGenVertexArrays_Delegate(int InNum, [Out] uint[] OutVertexArrays);

        /// <summary>
        /// Generate mipmaps for a specified texture target.
        /// </summary>
        /// <param name="InTarget">Target</param>
        public delegate void glGenerateMipmap_Delegate(EOGLTextureTarget InTarget);

        /// <summary>
        /// Return the location of an attribute variable
        /// </summary>
        /// <param name="InProgram">Program name</param>
        /// <param name="InName">Name of the vertex attribute variable</param>
        /// <returns>Location of the vertex attribute variable</returns>
        public delegate int glGetAttribLocation_Delegate(uint InProgram, string InName);

        /// <summary>
        /// Return the boolean state of a parameters
        /// </summary>
        /// <param name="InPName">Parameter ID</param>
        /// <param name="OutResult">Parameter results</param>
        public delegate void glGetBooleanv_Delegate(PNames InPName, [Out] bool[] OutResult);

        /// <summary>
        /// Return the floating state of a parameters
        /// </summary>
        /// <param name="InPName">Parameter ID</param>
        /// <param name="OutResult">Parameter results</param>
        public delegate void glGetDoublev_Delegate(PNames InPName, [Out] double[] OutResult);

        /// <summary>
        /// Return error information.
        /// </summary>
        /// <returns>Error code</returns>
        public delegate EOGLErrorCode glGetError_Delegate();

        /// <summary>
        /// Return the floating state of a parameters
        /// </summary>
        /// <param name="InPName">Parameter ID</param>
        /// <param name="OutResult">Parameter results</param>
        public delegate void glGetFloatv_Delegate(PNames InPName, [Out] float[] OutResult);

        /// <summary>
        /// Return the 64-bit integer state of a parameters
        /// </summary>
        /// <param name="InPName">Parameter ID</param>
        /// <param name="OutResult">Parameter results</param>
        public delegate void glGetInteger64v_Delegate(PNames InPName, [Out] long[] OutResult);

        /// <summary>
        /// Return the integer state of a parameters
        /// </summary>
        /// <param name="InPName">Parameter ID</param>
        /// <param name="OutResult">Parameter results</param>
        public delegate void glGetIntegerv_Delegate(PNames InPName, [Out] int[] OutResult);

        /// <summary>
        /// Returns the information log for a program.
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        /// <param name="InMaxLength">Size of the log buffer</param>
        /// <param name="InLength">Returned log length ptr</param>
        /// <param name="OutInfolog">Log</param>
        public delegate void glGetProgramInfoLog_Delegate(uint InProgram, int InMaxLength, nint InLength, StringBuilder OutInfolog);

        /// <summary>
        /// Gets information about a program.
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        /// <param name="InName">Request parameter</param>
        /// <param name="OutParams">Request response</param>
        public delegate void glGetProgramiv_Delegate(uint InProgram, EOGLProgramParameter InName, out int OutParams);

        /// <summary>
        /// Returns the information log for a shader.
        /// </summary>
        /// <param name="InShader">Shader ID</param>
        /// <param name="InMaxLength">Size of the log buffer</param>
        /// <param name="InLength">Returned log length ptr</param>
        /// <param name="OutInfolog">Log.</param>
        public delegate void glGetShaderInfoLog_Delegate(uint InShader, int InMaxLength, nint InLength, StringBuilder OutInfolog);

        /// <summary>
        /// Gets information about a shader.
        /// </summary>
        /// <param name="InShader">Shader ID</param>
        /// <param name="InName">Request parameter.</param>
        /// <param name="OutParams">Response parameter</param>
        public delegate void glGetShaderiv_Delegate(uint InShader, EOGLShaderParameter InName, out int OutParams);

        /// <summary>
        /// Returns a string describing the current GL connection.
        /// </summary>
        /// <param name="InName">String identifier</param>
        /// <returns>Requested string ptr</returns>
        public delegate nint glGetString_Delegate(EOGLStringName InName);

        /// <summary>
        /// Return the location of a uniform variable
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        /// <param name="InName">Name of the uniform variable</param>
        /// <returns>Location of the uniform variable</returns>
        public delegate int glGetUniformLocation_Delegate(uint InProgram, string InName);

        /// <summary>
        /// Links a program object.
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        public delegate void glLinkProgram_Delegate(uint InProgram);

        /// <summary>
        /// Read a block of pixels from the current frame buffer.
        /// </summary>
        /// <param name="InX">X position</param>
        /// <param name="InY">Y position</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InFormat">Specifies the format for the returned pixel values</param>
        /// <param name="InType">Specifies the data type for returned pixel values</param>
        /// <param name="InPixels">Pixels ptr</param>
        public delegate void glReadPixels_Delegate(int InX, int InY, int InWidth, int InHeight, EOGLPixelFormat InFormat,
            EOGLPixelType InType, nint InPixels);

        /// <summary>
        /// Establish the data storage format and dimensions of a renderbuffer object's image
        /// </summary>
        /// <param name="InTarget">Must be RenderBuffer</param>
        /// <param name="InInternalFormat">The internal format to use for the renderbuffer object's image</param>
        /// <param name="InWidth">The desired width of the renderbuffer, in pixels</param>
        /// <param name="InHeight">The desired height of the renderbuffer, in pixels</param>
        public delegate void glRenderbufferStorage_Delegate(EOGLRenderBufferTarget InTarget,
            EOGLRenderBufferInternalFormat InInternalFormat, int InWidth, int InHeight);

        /// <summary>
        /// Sets sampler float-parameter.
        /// </summary>
        /// <param name="InSampler">Sampler</param>
        /// <param name="InName">Name</param>
        /// <param name="InParam">New value</param>
        public delegate void glSamplerParameterf_Delegate(uint InSampler, EOGLSamplerParameterName InName, float InParam);

        /// <summary>
        /// Sets sampler int-parameter.
        /// </summary>
        /// <param name="InSampler">Sampler</param>
        /// <param name="InName">Name</param>
        /// <param name="InParam">New value</param>
        public delegate void glSamplerParameteri_Delegate(uint InSampler, EOGLSamplerParameterName InName, int InParam);

        /// <summary>
        /// Defines the scissor box.
        /// </summary>
        /// <param name="InX">X position.</param>
        /// <param name="InY">Y position.</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        public delegate void glScissor_Delegate(int InX, int InY, int InWidth, int InHeight);

        /// <summary>
        /// Replaces the source code in a shader object.
        /// </summary>
        /// <param name="InShader">Shader ID</param>
        /// <param name="InCount">Count of specified items in the arrays</param>
        /// <param name="InContent">Source code</param>
        /// <param name="InLength">Source code lengths</param>
        public delegate void glShaderSource_Delegate(uint InShader, int InCount, string[] InContent, int[] InLength);

        /// <summary>
        /// Set the function used for stencil testing.
        /// </summary>
        /// <param name="InFunc">Comparison function.</param>
        /// <param name="InRef">Reference value for the test.</param>
        /// <param name="InMask">Mask ANDed with the reference and the stored value.</param>
        public delegate void glStencilFunc_Delegate(EOGLCompareFunction InFunc, int InRef, uint InMask);

        /// <summary>
        /// Control the front and back writing of individual stencil bits.
        /// </summary>
        /// <param name="InMask">Stencil write bit mask.</param>
        public delegate void glStencilMask_Delegate(uint InMask);

        /// <summary>
        /// Specify a two-dimensional texture image.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InPublicFormat">Internal format</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InBorder">Border width</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InPixelType">Texel data type</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glTexImage2D_Delegate(EOGLTextureTarget InTarget, int InLevel, EOGLPixelFormat InPublicFormat, int InWidth,
            int InHeight, int InBorder,
            EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels);

        /// <summary>
        /// Specify a three-dimensional texture image.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InPublicFormat">Internal format</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InDepth">Depth</param>
        /// <param name="InBorder">Border</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InPixelType">Texel data type</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glTexImage3D_Delegate(EOGLTextureTarget InTarget, int InLevel, EOGLPixelFormat InPublicFormat, int InWidth,
            int InHeight, int InDepth, int InBorder,
            EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels);

        /// <summary>
        /// Set texture parameters.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InName">State</param>
        /// <param name="InParam">New value</param>
        public delegate void glTexParameteri_Delegate(EOGLTextureTarget InTarget, EOGLSamplerParameterName InName, int InParam);

        /// <summary>
        /// Specify a two-dimensional texture subimage.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InXOffset">Width offset</param>
        /// <param name="InYOffset">Height offset</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InPixelType">Texel data type</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glTexSubImage2D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            int InXOffset, int InYOffset, int InWidth, int InHeight,
            EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels);

        /// <summary>
        /// Specify a three-dimensional texture subimage.
        /// </summary>
        /// <param name="InTarget">Target</param>
        /// <param name="InLevel">Texture MIP level</param>
        /// <param name="InXOffset">Width offset</param>
        /// <param name="InYOffset">Height offset</param>
        /// <param name="InZOffset">Depth offset</param>
        /// <param name="InWidth">Width</param>
        /// <param name="InHeight">Height</param>
        /// <param name="InDepth">Depth</param>
        /// <param name="InFormat">Texel data format</param>
        /// <param name="InPixelType">Texel data type</param>
        /// <param name="InPixels">Texel data ptr</param>
        public delegate void glTexSubImage3D_Delegate(EOGLTextureTarget InTarget, int InLevel,
            int InXOffset, int InYOffset, int InZOffset, int InWidth, int InHeight,
            int InDepth, EOGLPixelFormat InFormat, EOGLPixelType InPixelType, nint InPixels);


        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InS1">New uniform value</param>
        public delegate void glUniform1f_Delegate(int InLocation, float InS1);

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InI1">New uniform value</param>
        public delegate void glUniform1i_Delegate(int InLocation, int InI1);

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InS1">New uniform value</param>
        /// <param name="InS2">New uniform value</param>
        public delegate void glUniform2f_Delegate(int InLocation, float InS1, float InS2);

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InS1">New uniform value</param>
        /// <param name="InS2">New uniform value</param>
        /// <param name="InS3">New uniform value</param>
        public delegate void glUniform3f_Delegate(int InLocation, float InS1, float InS2, float InS3);

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InS1">New uniform value</param>
        /// <param name="InS2">New uniform value</param>
        /// <param name="InS3">New uniform value</param>
        /// <param name="InS4">New uniform value</param>
        public delegate void glUniform4f_Delegate(int InLocation, float InS1, float InS2, float InS3, float InS4);

        /// <summary>
        /// Set the value of a uniform matrix variable for the current program object.
        /// </summary>
        /// <param name="InLocation">Location of the shader's uniform</param>
        /// <param name="InCount">Uniform count</param>
        /// <param name="InTranspose">Transpose matrix</param>
        /// <param name="InValue">New uniform value</param>
        public delegate void glUniformMatrix4fv_Delegate(int InLocation, int InCount, bool InTranspose, float[] InValue);

        /// <summary>
        /// Installs a program object as part of current rendering state
        /// </summary>
        /// <param name="InProgram">Program ID</param>
        public delegate void glUseProgram_Delegate(uint InProgram);

        /// <summary>
        /// Instance vertex attribute.
        /// </summary>
        /// <param name="InIndex">Index of the generic vertex attribute</param>
        /// <param name="InDivisor">Divisor</param>
        public delegate void glVertexAttribDivisor_Delegate(uint InIndex, uint InDivisor);

        /// <summary>
        /// Define an array of generic vertex attribute data.
        /// </summary>
        /// <param name="InIndex">Index of the generic vertex attribute</param>
        /// <param name="InSize">Number of components per generic vertex attribute</param>
        /// <param name="InType">Data type of each component</param>
        /// <param name="InNormalized">Normalized fixed-pointdata values</param>
        /// <param name="InStride">Byte offset between consecutive generic vertex attributes.</param>
        /// <param name="InPointer">Offset of the first component of the parameter</param>
        public delegate void glVertexAttribPointer_Delegate(uint InIndex, int InSize, EOGLVertexElementType InType, bool InNormalized, int InStride, nint InPointer);

        /// <summary>
        /// Set the viewport.
        /// </summary>
        /// <param name="InX">Viewport x position.</param>
        /// <param name="InY">Viewport y position.</param>
        /// <param name="InWidth">Viewport width</param>
        /// <param name="InHeight">Viewport height</param>
        public delegate void glViewport_Delegate(int InX, int InY, int InWidth, int InHeight);

        #endregion

        #region API

        /// <summary>
        /// Select active texture unit.
        /// </summary>
        /// <seealso cref="glActiveTexture_Delegate" />
        public static glActiveTexture_Delegate glActiveTexture;

        /// <summary>
        /// Attaches a shader object to a program object.
        /// </summary>
        /// <seealso cref="glAttachShader_Delegate" />
        public static glAttachShader_Delegate glAttachShader;

        /// <summary>
        /// Bind a named buffer object.
        /// </summary>
        /// <seealso cref="glBindBuffer_Delegate" />
        public static glBindBuffer_Delegate glBindBuffer;

        /// <summary>
        /// Bind a frame buffer to a frame buffer target.
        /// </summary>
        /// <seealso cref="glBindFramebuffer_Delegate" />
        public static glBindFramebuffer_Delegate glBindFramebuffer;

        /// <summary>
        /// Bind a render buffer to a frame buffer target.
        /// </summary>
        /// <seealso cref="glBindRenderbuffer_Delegate" />
        public static glBindRenderbuffer_Delegate glBindRenderbuffer;

        /// <summary>
        /// Bind a named sampler to a texturing unit.
        /// </summary>
        /// <seealso cref="glBindSampler_Delegate" />
        public static glBindSampler_Delegate glBindSampler;

        /// <summary>
        /// Bind a named texture to a texturing target.
        /// </summary>
        /// <seealso cref="glBindTexture_Delegate" />
        public static glBindTexture_Delegate glBindTexture;

        /// <summary>
        /// Bind a named vertex array object.
        /// </summary>
        /// <seealso cref="glBindVertexArray_Delegate" />
        public static glBindVertexArray_Delegate glBindVertexArray;

        /// <summary>
        /// Specify the constant color used for blending
        /// </summary>
        /// <seealso cref="glBlendColor_Delegate" />
        public static glBlendColor_Delegate glBlendColor;

        /// <summary>
        /// Specify pixel arithmetic for RGB and alpha components separately
        /// <para><paramref name="InColorSrc"/>Specifies how the red, green, and blue source blending factors are computed</para>
        /// <para><paramref name="InColorDst"/>Specifies how the red, green, and blue destination blending factors are computed</para>
        /// <para><paramref name="InAlphaSrc"/>Specifies how the alpha source blending factor is computed</para>
        /// <para><paramref name="InAlphaDst"/>Specifies how the alpha destination blending factor is computed</para>
        /// </summary>
        /// <seealso cref="glBlendFuncSeparate_Delegate" />
        public static glBlendFuncSeparate_Delegate glBlendFuncSeparate;

        /// <summary>
        /// Specify pixel arithmetic.
        /// </summary>
        /// <seealso cref="glBlendFunc_Delegate" />
        public static glBlendFunc_Delegate glBlendFunc;

        /// <summary>
        /// Copy a block of pixels from the read frame buffer to the draw framebuffer
        /// </summary>
        /// <seealso cref="glBlitFramebuffer_Delegate" />
        public static glBlitFramebuffer_Delegate glBlitFramebuffer;

        /// <summary>
        /// Creates and initializes a buffer object's data store.
        /// </summary>
        /// <seealso cref="glBufferData_Delegate" />
        public static glBufferData_Delegate glBufferData;

        /// <summary>
        /// Updates a subset of a buffer object's data store.
        /// </summary>
        /// <seealso cref="glBufferSubData_Delegate" />
        public static glBufferSubData_Delegate glBufferSubData;

        /// <summary>
        /// Specify clear values for the <see cref="EOGLClearFlags.Color"/>
        /// </summary>
        /// <seealso cref="glClearColor_Delegate" />
        public static glClearColor_Delegate glClearColor;

        /// <summary>
        /// Specify clear value for the <see cref="EOGLClearFlags.Depth"/>
        /// </summary>
        /// <seealso cref="glClearDepth_Delegate" />
        public static glClearDepth_Delegate glClearDepth;

        /// <summary>
        /// Specify clear value for the <see cref="EOGLClearFlags.Stencil"/>
        /// </summary>
        /// <seealso cref="glClearStencil_Delegate" />
        public static glClearStencil_Delegate glClearStencil;

        /// <summary>
        /// Clear buffers to preset values.
        /// </summary>
        /// <seealso cref="glClear_Delegate" />
        public static glClear_Delegate glClear;

        /// <summary>
        /// Enable or disable writing of frame buffer color components.
        /// </summary>
        /// <seealso cref="glColorMask_Delegate" />
        public static glColorMask_Delegate glColorMask;

        /// <summary>
        /// Compiles a shader object.
        /// </summary>
        /// <seealso cref="glCompileShader_Delegate" />
        public static glCompileShader_Delegate glCompileShader;

        /// <summary>
        /// Specify a two-dimensional texture image in a compressed format.
        /// </summary>
        /// <seealso cref="glCompressedTexImage2D_Delegate" />
        public static glCompressedTexImage2D_Delegate glCompressedTexImage2D;

        /// <summary>
        /// Specify a three-dimensional texture image in a compressed format.
        /// </summary>
        /// <seealso cref="glCompressedTexImage3D_Delegate" />
        public static glCompressedTexImage3D_Delegate glCompressedTexImage3D;

        /// <summary>
        /// Specify a two-dimensional texture subimage in a compressed format.
        /// </summary>
        /// <seealso cref="glCompressedTexSubImage2D_Delegate" />
        public static glCompressedTexSubImage2D_Delegate glCompressedTexSubImage2D;

        /// <summary>
        /// Specify a three-dimensional texture subimage in a compressed format.
        /// </summary>
        /// <seealso cref="glCompressedTexSubImage3D_Delegate" />
        public static glCompressedTexSubImage3D_Delegate glCompressedTexSubImage3D;

        /// <summary>
        /// Create a program object.
        /// </summary>
        /// <see cref="glCreateProgram_Delegate" />
        public static glCreateProgram_Delegate glCreateProgram;

        /// <summary>
        /// Create a shader object.
        /// </summary>
        /// <see cref="glCreateShader_Delegate" />
        public static glCreateShader_Delegate glCreateShader;

        /// <summary>
        /// Cull front- or back-face polygons based on their winding in window coordinates
        /// </summary>
        /// <seealso cref="glCullFace_Delegate" />
        public static glCullFace_Delegate glCullFace;

        /// <summary>
        /// Delete named buffer objects.
        /// </summary>
        /// <seealso cref="glDeleteBuffers_Delegate" />
        public static glDeleteBuffers_Delegate glDeleteBuffers;

        /// <summary>
        /// Delete buffer objects names.
        /// </summary>
        /// <seealso cref="glDeleteFramebuffers_Delegate" />
        public static glDeleteFramebuffers_Delegate glDeleteFramebuffers;

        /// <summary>
        /// Delete a program object.
        /// </summary>
        /// <seealso cref="glDeleteProgram_Delegate" />
        public static glDeleteProgram_Delegate glDeleteProgram;

        /// <summary>
        /// Delete buffer objects names.
        /// </summary>
        /// <seealso cref="glDeleteRenderbuffers_Delegate" />
        public static glDeleteRenderbuffers_Delegate glDeleteRenderbuffers;

        /// <summary>
        /// Delete named sampler objects.
        /// </summary>
        /// <seealso cref="glDeleteSamplers_Delegate" />
        public static glDeleteSamplers_Delegate glDeleteSamplers;

        /// <summary>
        /// Delete a shader object.
        /// </summary>
        /// <seealso cref="glDeleteShader_Delegate" />
        public static glDeleteShader_Delegate glDeleteShader;

        /// <summary>
        /// Delete named textures.
        /// </summary>
        /// <seealso cref="glDeleteTextures_Delegate" />
        public static glDeleteTextures_Delegate glDeleteTextures;

        /// <summary>
        /// Delete named vertex arrays.
        /// </summary>
        /// <seealso cref="glDeleteVertexArrays_Delegate" />
        public static glDeleteVertexArrays_Delegate glDeleteVertexArrays;

        /// <summary>
        /// Specify the value used for depth buffer comparisons.
        /// </summary>
        /// <seealso cref="glDepthFunc_Delegate" />
        public static glDepthFunc_Delegate glDepthFunc;

        /// <summary>
        /// Enable or disable writing to the depth buffer.
        /// </summary>
        /// <seealso cref="glDepthMask_Delegate" />
        public static glDepthMask_Delegate glDepthMask;

        /// <summary>
        /// Detaches a shader object from a program object.
        /// </summary>
        /// <seealso cref="glDetachShader_Delegate" />
        public static glDetachShader_Delegate glDetachShader;

        /// <summary>
        /// Disable a generic vertex attribute array.
        /// </summary>
        /// <seealso cref="glDisableVertexAttribArray_Delegate" />
        public static glDisableVertexAttribArray_Delegate glDisableVertexAttribArray;

        /// <summary>
        ///     Disable server-side GL capabilities.
        /// </summary>
        /// <seealso cref="glDisable_Delegate" />
        public static glDisable_Delegate glDisable;

        /// <summary>
        /// Draw multiple instances of a set of primitives, extracting data from bound vertex array objects.
        /// </summary>
        /// <seealso cref="glDrawArraysInstanced_Delegate" />
        public static glDrawArraysInstanced_Delegate glDrawArraysInstanced;

        /// <summary>
        /// Renders primitives from array data.
        /// </summary>
        /// <seealso cref="glDrawArrays_Delegate" />
        public static glDrawArrays_Delegate glDrawArrays;

        /// <summary>
        /// specify a color buffer or buffers into which fragment colors or data values will be written
        /// </summary>
        /// <seealso cref="glDrawBuffers_Delegate" />
        public static glDrawBuffers_Delegate glDrawBuffers;

        /// <summary>
        /// Renders primitives from elements data.
        /// </summary>
        /// <seealso cref="glDrawElementsBaseVertex_Delegate" />
        public static glDrawElementsBaseVertex_Delegate glDrawElementsBaseVertex;

        /// <summary>
        /// Draw multiple instances of a set of primitives from elements data with base vertex offset.
        /// </summary>
        /// <seealso cref="glDrawElementsInstancedBaseVertex_Delegate" />
        public static glDrawElementsInstancedBaseVertex_Delegate glDrawElementsInstancedBaseVertex;

        /// <summary>
        /// Draw multiple instances of a set of primitives from elements data.
        /// </summary>
        /// <seealso cref="glDrawElementsInstanced_Delegate" />
        public static glDrawElementsInstanced_Delegate glDrawElementsInstanced;

        /// <summary>
        /// Renders primitives from elements data.
        /// </summary>
        /// <seealso cref="glDrawElements_Delegate" />
        public static glDrawElements_Delegate glDrawElements;

        /// <summary>
        /// Enable a generic vertex attribute array.
        /// </summary>
        /// <seealso cref="glEnableVertexAttribArray_Delegate" />
        public static glEnableVertexAttribArray_Delegate glEnableVertexAttribArray;

        /// <summary>
        /// Enable server-side GL capabilities
        /// </summary>
        /// <seealso cref="glEnable_Delegate" />
        public static glEnable_Delegate glEnable;

        /// <summary>
        /// Forces execution of GL commands in finite time.
        /// </summary>
        /// <seealso cref="glFlush_Delegate" />
        public static glFlush_Delegate glFlush;

        /// <summary>
        /// Attach a render buffer as a logical buffer to the currently bound framebuffer object.
        /// </summary>
        /// <seealso cref="glFramebufferRenderbuffer_Delegate" />
        public static glFramebufferRenderbuffer_Delegate glFramebufferRenderbuffer;

        /// <summary>
        /// Attach a level of a texture object as a logical buffer to the currently bound framebuffer object.
        /// </summary>
        /// <seealso cref="glFramebufferTexture2D_Delegate" />
        public static glFramebufferTexture2D_Delegate glFramebufferTexture2D;

        /// <summary>
        /// Define fron- and back-facing polygons.
        /// </summary>
        /// <seealso cref="glFrontFace_Delegate" />
        public static glFrontFace_Delegate glFrontFace;

        /// <summary>
        /// Generates named buffer objects.
        /// </summary>
        /// <seealso cref="glGenBuffers_Delegate" />
        public static glGenBuffers_Delegate glGenBuffers;

        /// <summary>
        /// Generate buffer objects names.
        /// </summary>
        /// <seealso cref="glGenFramebuffers_Delegate" />
        public static glGenFramebuffers_Delegate glGenFramebuffers;

        /// <summary>
        /// Generate buffer objects names.
        /// </summary>
        /// <seealso cref="glGenRenderbuffers_Delegate" />
        public static glGenRenderbuffers_Delegate glGenRenderbuffers;

        /// <summary>
        /// Generate sampler objects names.
        /// </summary>
        /// <seealso cref="glGenSamplers_Delegate" />
        public static glGenSamplers_Delegate glGenSamplers;

        /// <summary>
        /// Generate texture names
        /// </summary>
        /// <seealso cref="glGenTextures_Delegate" />
        public static glGenTextures_Delegate glGenTextures;

        /// <summary>
        /// Generates named vertex arrays.
        /// </summary>
        /// <seealso cref="glGenVertexArrays_Delegate" />
        public static glGenVertexArrays_Delegate glGenVertexArrays;

        /// <summary>
        /// Generate mipmaps for a specified texture target.
        /// </summary>
        /// <seealso cref="glGenerateMipmap_Delegate" />
        public static glGenerateMipmap_Delegate glGenerateMipmap;

        /// <summary>
        /// Return the location of an attribute variable
        /// </summary>
        /// <seealso cref="glGetAttribLocation_Delegate" />
        public static glGetAttribLocation_Delegate glGetAttribLocation;

        /// <summary>
        /// Return the boolean state of a parameters
        /// </summary>
        /// <seealso cref="glGetBooleanv_Delegate" />
        public static glGetBooleanv_Delegate glGetBooleanv;

        /// <summary>
        /// Return the floating state of a parameters
        /// </summary>
        /// <seealso cref="glGetDoublev_Delegate" />
        public static glGetDoublev_Delegate glGetDoublev;

        /// <summary>
        /// Return error information.
        /// </summary>
        /// <seealso cref="glGetError_Delegate" />
        public static glGetError_Delegate glGetError;

        /// <summary>
        /// Return the floating state of a parameters
        /// </summary>
        /// <seealso cref="glGetFloatv_Delegate" />
        public static glGetFloatv_Delegate glGetFloatv;

        /// <summary>
        /// Return the 64-bit integer state of a parameters
        /// </summary>
        /// <seealso cref="glGetInteger64v_Delegate" />
        public static glGetInteger64v_Delegate glGetInteger64v;

        /// <summary>
        /// Return the integer state of a parameters
        /// </summary>
        /// <seealso cref="glGetIntegerv_Delegate" />
        public static glGetIntegerv_Delegate glGetIntegerv;

        /// <summary>
        /// Returns the information log for a program.
        /// </summary>
        /// <seealso cref="glGetProgramInfoLog_Delegate" />
        public static glGetProgramInfoLog_Delegate glGetProgramInfoLog;

        /// <summary>
        /// Gets information about a program.
        /// </summary>
        /// <seealso cref="glGetProgramiv_Delegate" />
        public static glGetProgramiv_Delegate glGetProgramiv;

        /// <summary>
        /// Returns the information log for a shader.
        /// </summary>
        /// <seealso cref="glGetShaderInfoLog_Delegate" />
        public static glGetShaderInfoLog_Delegate glGetShaderInfoLog;

        /// <summary>
        /// Gets information about a shader.
        /// </summary>
        /// <seealso cref="glGetShaderiv_Delegate" />
        public static glGetShaderiv_Delegate glGetShaderiv;

        /// <summary>
        /// Returns a string describing the current GL connection.
        /// </summary>
        /// <seealso cref="glGetString_Delegate" />
        public static glGetString_Delegate glGetString;

        /// <summary>
        /// Return the location of a uniform variable
        /// </summary>
        /// <seealso cref="glGetUniformLocation_Delegate" />
        public static glGetUniformLocation_Delegate glGetUniformLocation;

        /// <summary>
        /// Links a program object.
        /// </summary>
        /// <seealso cref="glLinkProgram_Delegate" />
        public static glLinkProgram_Delegate glLinkProgram;

        /// <summary>
        /// Read a block of pixels from the current frame buffer.
        /// </summary>
        /// <seealso cref="glReadPixels_Delegate" />
        public static glReadPixels_Delegate glReadPixels;

        /// <summary>
        /// Establish the data storage format and dimensions of a renderbuffer object's image
        /// </summary>
        /// <seealso cref="glRenderbufferStorage_Delegate" />
        public static glRenderbufferStorage_Delegate glRenderbufferStorage;

        /// <summary>
        /// Sets sampler float-parameter.
        /// </summary>
        /// <seealso cref="glSamplerParameterf_Delegate" />
        public static glSamplerParameterf_Delegate glSamplerParameterf;

        /// <summary>
        /// Sets sampler int-parameter.
        /// </summary>
        /// <seealso cref="glSamplerParameteri_Delegate" />
        public static glSamplerParameteri_Delegate glSamplerParameteri;

        /// <summary>
        /// Defines the scissor box.
        /// </summary>
        /// <seealso cref="glScissor_Delegate" />
        public static glScissor_Delegate glScissor;

        /// <summary>
        /// Replaces the source code in a shader object.
        /// </summary>
        /// <seealso cref="glShaderSource_Delegate" />
        public static glShaderSource_Delegate glShaderSource;

        /// <summary>
        /// Set the function used for stencil testing.
        /// </summary>
        /// <seealso cref="glStencilFunc_Delegate" />
        public static glStencilFunc_Delegate glStencilFunc;

        /// <summary>
        /// Control the front and back writing of individual stencil bits.
        /// </summary>
        /// <seealso cref="glStencilMask_Delegate" />
        public static glStencilMask_Delegate glStencilMask;

        /// <summary>
        /// Specify a two-dimensional texture image.
        /// </summary>
        /// <seealso cref="glTexImage2D_Delegate" />
        public static glTexImage2D_Delegate glTexImage2D;

        /// <summary>
        /// Specify a three-dimensional texture image.
        /// </summary>
        /// <seealso cref="glTexImage3D_Delegate" />
        public static glTexImage3D_Delegate glTexImage3D;

        /// <summary>
        /// Set texture parameters.
        /// </summary>
        /// <seealso cref="glTexParameteri_Delegate" />
        public static glTexParameteri_Delegate glTexParameteri;

        /// <summary>
        /// Specify a two-dimensional texture subimage.
        /// </summary>
        /// <seealso cref="glTexSubImage2D_Delegate" />
        public static glTexSubImage2D_Delegate glTexSubImage2D;

        /// <summary>
        /// Specify a three-dimensional texture subimage.
        /// </summary>
        /// <seealso cref="glTexSubImage3D_Delegate" />
        public static glTexSubImage3D_Delegate glTexSubImage3D;

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniform1f_Delegate" />
        public static glUniform1f_Delegate glUniform1f;

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniform1i_Delegate" />
        public static glUniform1i_Delegate glUniform1i;

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniform2f_Delegate" />
        public static glUniform2f_Delegate glUniform2f;

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniform3f_Delegate" />
        public static glUniform3f_Delegate glUniform3f;

        /// <summary>
        /// Set the value of a uniform variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniform4f_Delegate" />
        public static glUniform4f_Delegate glUniform4f;

        /// <summary>
        /// Set the value of a uniform matrix variable for the current program object.
        /// </summary>
        /// <seealso cref="glUniformMatrix4fv_Delegate" />
        public static glUniformMatrix4fv_Delegate glUniformMatrix4fv;

        /// <summary>
        /// Installs a program object as part of current rendering state
        /// </summary>
        /// <seealso cref="glUseProgram_Delegate" />
        public static glUseProgram_Delegate glUseProgram;

        /// <summary>
        /// Instance vertex attribute.
        /// </summary>
        /// <seealso cref="glVertexAttribDivisor_Delegate" />
        public static glVertexAttribDivisor_Delegate glVertexAttribDivisor;

        /// <summary>
        /// Define an array of generic vertex attribute data.
        /// </summary>
        /// <seealso cref="glVertexAttribPointer_Delegate" />
        public static glVertexAttribPointer_Delegate glVertexAttribPointer;

        /// <summary>
        /// Set the viewport.
        /// </summary>
        /// <seealso cref="glViewport_Delegate" />
        public static glViewport_Delegate glViewport;

        #endregion
    }

    #endregion

    #region Stats

    /// <summary>
    /// Draw calls counter.
    /// </summary>
    public static int ApiDrawCallsCounter;

    /// <summary>
    /// API calls counter.
    /// </summary>
    public static int ApiCallsCounter;

    #endregion

    #region Methods

    /// <summary>
    /// Compiled only in DEBUG builds, so calls to this method vanish from release builds along with
    /// their argument expressions.
    /// </summary>
    [Conditional("DEBUG")]
    private static void LogErrors(Log InLog)
    {

    }

    #endregion
}

#endregion
