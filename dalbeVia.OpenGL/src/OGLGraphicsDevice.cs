using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
	/// <summary>Graphics device object for interacting with OpenGL.</summary>
	public sealed class OGLGraphicsDevice : GraphicsDevice
	{
		/// <summary>Clears the current render target to a single color.</summary>
		/// <param name="InColor">Color to clear to.</param>
		public override void Clear(Color InColor)
		{
			// Only the color buffer is cleared; depth and stencil keep their contents.
			CheckDisposed();
			Clear(InColor, EClearFlags.Color);
		}

		/// <summary>Clears the current render target to a single color.</summary>
		/// <param name="InColor">Color to clear to.</param>
		/// <param name="InFlags">Flags combining bits from EClearFlags.</param>
		public override void Clear(Color InColor, EClearFlags InFlags)
		{
			CheckDisposed();
			// The last clear color is cached so the OpenGL clear color is only set again when it
			// changes.
			if (ClearColor != InColor)
			{
				ClearColor = InColor;
				OGL.ClearColor(InColor);
			}
			// The clear flags are mapped to their OpenGL bits; any combination of EClearFlags is
			// allowed.
			OGL.Clear(EnumMapper.Get<EOGLClearFlags>(InFlags));
		}

		/// <summary>Draws a series of vertices.</summary>
		/// <param name="InType">Type of primitives to use when drawing.</param>
		/// <param name="InStartVertex">Index of the first vertex.</param>
		/// <param name="InVertexCount">Number of vertices to use.</param>
		public override void DrawPrimitives(EPrimitiveType InType, Int32 InStartVertex, Int32 InVertexCount)
		{
			// A negative start or a zero count is rejected before it reaches OpenGL.
			if (InStartVertex < 0) { throw new ArgumentOutOfRangeException("InStartVertex"); }
			if (InVertexCount <= 0) { throw new InvalidOperationException("InVertexCount"); }
			OGL.DrawArrays(EnumMapper.Get<EOGLPrimitiveType>(InType), InStartVertex, InVertexCount);
		}

		/// <summary>Draws an indexed series of vertices.</summary>
		/// <param name="InType">Type of primitives to use when drawing.</param>
		/// <param name="InStartIndex">Index of the first index.</param>
		/// <param name="InIndexCount">Number of indices to use.</param>
		/// <param name="InBaseVertex">Base offset for all VertexBuffers to use.</param>
		public override void DrawIndexedPrimitives(EPrimitiveType InType, Int32 InStartIndex, Int32 InIndexCount, Int32 InBaseVertex)
		{
			if (InStartIndex < 0) { throw new ArgumentOutOfRangeException("InStartIndex"); }
			if (InIndexCount <= 0) { throw new ArgumentOutOfRangeException("InIndexCount"); }
			if (InBaseVertex < 0) { throw new ArgumentOutOfRangeException("InBaseVertex"); }

			EOGLPrimitiveType type = EnumMapper.Get<EOGLPrimitiveType>(InType);
			EOGLDrawElementsType drawElementsType = EnumMapper.Get<EOGLDrawElementsType>(State.IndexBuffer.Type);

			if (State.IndexBuffer != null)
			{
				// OpenGL takes a byte offset into the bound element buffer, not an index. With
				// 2-byte indices, a start index of 6 becomes offset 12.
				InStartIndex *= State.IndexBuffer.ElementSize;
			}

			// InBaseVertex is added to every fetched index, so one index buffer can address
			// different ranges of the vertex data.
			OGL.DrawElementsBaseVertex(type, InIndexCount, drawElementsType, InStartIndex, InBaseVertex);
		}

		/// <summary>Draws an indexed series of vertices.</summary>
		/// <param name="InType">Type of primitives to use when drawing.</param>
		/// <param name="InStartIndex">Index of the first index.</param>
		/// <param name="InIndexCount">Number of indices to use.</param>
		/// <param name="InInstanceCount">Number of instances to draw.</param>
		/// <param name="InBaseVertex">Base offset for all VertexBuffers to use.</param>
		public override void DrawInstancedPrimitives(EPrimitiveType InType, Int32 InStartIndex, Int32 InIndexCount, Int32 InInstanceCount, Int32 InBaseVertex)
		{
			if (InStartIndex < 0) { throw new ArgumentOutOfRangeException("InStartIndex"); }
			if (InIndexCount <= 0) { throw new ArgumentOutOfRangeException("InIndexCount"); }
			if (InInstanceCount <= 0) { throw new ArgumentOutOfRangeException("InInstanceCount"); }
			if (InBaseVertex < 0) { throw new ArgumentOutOfRangeException("InBaseVertex"); }

			EOGLPrimitiveType type = EnumMapper.Get<EOGLPrimitiveType>(InType);
			EOGLDrawElementsType drawElementsType = EnumMapper.Get<EOGLDrawElementsType>(State.IndexBuffer.Type);

			if (State.IndexBuffer != null)
			{
				// Byte offset, as in DrawIndexedPrimitives: index position times ElementSize.
				InStartIndex *= State.IndexBuffer.ElementSize;
			}

			OGL.DrawElementsInstancedBaseVertex(type, InIndexCount, drawElementsType, InStartIndex, InInstanceCount, InBaseVertex);
		}

		/// <summary>Saves the back buffer to PNG data.</summary>
		/// <param name="InStream">Stream to save to.</param>
		public override void SaveScreenShot(Stream InStream)
		{
			if (InStream == null) { throw new ArgumentNullException("InStream"); }

			RenderTarget originalRenderTarget = State.RenderTarget;
			// A null target binds the back buffer, so the read below comes from the screen and not
			// from an offscreen target.
			SetRenderTarget(null);

			Rectangle rect = State.ViewportRectangle;
			// 4 bytes per pixel for RGBA with unsigned bytes. An 800x600 viewport needs 1,920,000
			// bytes.
			IntPtr memPtr = Marshal.AllocHGlobal((rect.Width * rect.Height) * 4);

			OGL.ReadPixels(rect, EOGLPixelFormat.Rgba, EOGLPixelType.UnsignedByte, memPtr);

			using (Image image = new Png(rect.Width, rect.Height, memPtr))
			{
				Marshal.FreeHGlobal(memPtr);
				// OpenGL returns rows from the bottom up, so the image is flipped before it is
				// saved.
				image.FlipVertically();
				image.Save(InStream);
			}

			if (originalRenderTarget != null)
			{
				SetRenderTarget(originalRenderTarget);
			}
		}

		/// <summary>Presents the current back buffer to the screen.</summary>
		public override void Present()
		{
			CheckDisposed();
			// The counters are copied after the swap and then reset, so State always holds the
			// totals of the frame just presented.
			Context.SwapBuffers(); // Draw the render buffer.
			State.NumApiCalls = OGL.ApiCallsCounter;
			State.NumApiDrawCalls = OGL.ApiDrawCallsCounter;
			OGL.ApiCallsCounter = OGL.ApiDrawCallsCounter = 0;
		}

		/// <summary>Creates a new Texture2D object.</summary>
		/// <param name="InFormat">Format of the surface.</param>
		/// <param name="InWidth">Width of the surface.</param>
		/// <param name="InHeight">Height of the surface.</param>
		/// <param name="InMipMap">True if a mip map should be created.</param>
		public override Texture2D CreateTexture2D(ESurfaceFormat InFormat, Int32 InWidth, Int32 InHeight, Boolean InMipMap)
		{
			CheckDisposed();
			return new OGLTexture2D(this, InFormat, InWidth, InHeight, InMipMap);
		}

		/// <summary>Creates a new RenderTarget object.</summary>
		/// <param name="InSurfaceFormat">Format of the surface.</param>
		/// <param name="InDepthFormat">Format of the depth buffer.</param>
		/// <param name="InWidth">Width of the surface.</param>
		/// <param name="InHeight">Height of the surface.</param>
		/// <param name="InMipMap">True if a mip map should be created.</param>
		/// <returns>Newly created object.</returns>
		public override RenderTarget CreateRenderTarget(ESurfaceFormat InSurfaceFormat, EDepthFormat InDepthFormat, Int32 InWidth, Int32 InHeight, Boolean InMipMap)
		{
			CheckDisposed();
			return new OGLRenderTarget(this, InSurfaceFormat, InDepthFormat, InWidth, InHeight, InMipMap);
		}

		/// <summary>Creates a new VertexBuffer object.</summary>
		/// <param name="InVertexDeclaration">New vertex declaration for this vertex buffer.</param>
		/// <param name="InUsage">How the buffer should be used.</param>
		/// <param name="InVertexCount">Total number of vertices stored.</param>
		/// <param name="InVertexPointerStore">If specified, the resulting buffer will use VertexPointerStore.Add instead of device.</param>
		/// <param name="InPointerOffset">Where the buffer data exists in the pointer store buffer.</param>
		/// <param name="InInstanceFrequency">How often the buffer data refreshes, or 0 for per vertex.</param>
		/// <returns>Newly created object.</returns>
		public override VertexBuffer CreateVertexBuffer(VertexDeclaration InVertexDeclaration, EBufferUsage InUsage, Int32 InVertexCount, VertexPointerStore InVertexPointerStore = null, Int32 InPointerOffset = 0, Int32 InInstanceFrequency = 0)
		{
			CheckDisposed();
			// With no store passed in, each vertex buffer gets its own new store.
			if (InVertexPointerStore == null) { InVertexPointerStore = CreateVertexPointerStore(); }
			return new OGLVertexBuffer(this, InVertexDeclaration, InUsage, InVertexCount, InVertexPointerStore, InPointerOffset, InInstanceFrequency);
		}

		/// <summary>Creates a new IndexBuffer object.</summary>
		/// <param name="InType">Data type to use for each index.</param>
		/// <param name="InUsage">How the buffer should be used.</param>
		/// <param name="InIndexCount">Total number of indices stored.</param>
		/// <returns>Newly created object.</returns>
		public override IndexBuffer CreateIndexBuffer(EIndexElementType InType, EBufferUsage InUsage, Int32 InIndexCount)
		{
			CheckDisposed();
			return new OGLIndexBuffer(this, InType, InUsage, InIndexCount);
		}

		/// <summary>Creates a new ShaderProgram object.</summary>
		/// <param name="InShaders">Object containing all Shaders to use.</param>
		/// <returns>Newly created object.</returns>
		public override ShaderProgram CreateShaderProgram(List<Shader> InShaders)
		{
			CheckDisposed();
			return new OGLShaderProgram(this, InShaders);
		}

		/// <summary>Creates a new Shader object.</summary>
		/// <param name="InType">Type of shader to store.</param>
		/// <param name="InFileName">File to load for the shader.</param>
		/// <returns>Newly created object.</returns>
		public override Shader CreateShader(EShaderType InType, String InFileName)
		{
			CheckDisposed();
			return new OGLShader(this, InType, InFileName);
		}

		/// <summary>Creates a new Shader object.</summary>
		/// <param name="InType">Type of shader to store.</param>
		/// <param name="InStream">Stream to load for the shader.</param>
		/// <returns>Newly created object.</returns>
		public override Shader CreateShader(EShaderType InType, Stream InStream)
		{
			CheckDisposed();
			return new OGLShader(this, InType, InStream);
		}

		/// <summary>Creates a new TextureSampler object.</summary>
		/// <param name="InMinFilter">Minification filter.</param>
		/// <param name="InMagFilter">Magnification filter.</param>
		/// <param name="InWrapS">Horizontal wrap mode.</param>
		/// <param name="InWrapT">Vertical wrap mode.</param>
		/// <returns>Newly created object.</returns>
		protected override TextureSampler CreateTextureSampler(ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT)
		{
			CheckDisposed();
			return new OGLTextureSampler(this, InMinFilter, InMagFilter, InWrapS, InWrapT);
		}

		/// <summary>Creates a new VertexPointerStore object.</summary>
		/// <returns>Newly created object.</returns>
		protected override VertexPointerStore CreateVertexPointerStore()
		{
			CheckDisposed();
			return new OGLVertexPointerStore(this);
		}

		/// <summary>Creates a new context for this graphics device.</summary>
		/// <param name="InWindow">Window to attach to.</param>
		/// <param name="InOptions">Various options.</param>
		protected override void CreateContext(Window InWindow, GraphicsDeviceOptions InOptions)
		{
			// The context must exist and be current before any OGL call; Vendor and State both
			// issue OGL calls, so they come after it.
			base.CreateContext(InWindow, InOptions);
			Context = OGLContextFactory.Get();
			// A context that fails to create throws, and no later step runs.
			if (!Context.Create(InWindow, InOptions)) { throw new Exception("Context"); }

			Vendor = new OGLGraphicsDeviceVendor();
			State = new OGLGraphicsDeviceState(this);

			// Clockwise winding counts as front-facing, which decides which triangles CullFace
			// removes.
			OGL.FrontFace(EOGLFaceMode.CW);

			Log.Default.WriteLine("Vendor: " + Vendor.Vendor);
			Log.Default.WriteLine("Version: " + Vendor.Version);
			Log.Default.WriteLine("ShadingVersion: " + Vendor.ShadingVersion);
		}

		/// <summary>Gets the type of effect int parameter to use.</summary>
		protected override Type GetEffectParameter_Int32_Type()
		{
			// The base class builds parameter objects from these types, so each type needs the
			// protected internal string constructor.
			return typeof(OGLEffectParameter_Int32);
		}

		/// <summary>Gets the type of effect float parameter to use.</summary>
		protected override Type GetEffectParameter_Single_Type()
		{
			return typeof(OGLEffectParameter_Single);
		}

		/// <summary>Gets the type of effect vec2 parameter to use.</summary>
		protected override Type GetEffectParameter_Vec2_Type()
		{
			return typeof(OGLEffectParameter_Vec2);
		}

		/// <summary>Gets the type of effect vec3 parameter to use.</summary>
		protected override Type GetEffectParameter_Vec3_Type()
		{
			return typeof(OGLEffectParameter_Vec3);
		}

		/// <summary>Gets the type of effect vec4 parameter to use.</summary>
		protected override Type GetEffectParameter_Vec4_Type()
		{
			return typeof(OGLEffectParameter_Vec4);
		}

		/// <summary>Gets the type of effect mat4 parameter to use.</summary>
		protected override Type GetEffectParameter_Mat4_Type()
		{
			return typeof(OGLEffectParameter_Mat4);
		}

		/// <summary>Gets the type of effect texture parameter to use.</summary>
		protected override Type GetEffectParameter_Texture_Type()
		{
			return typeof(OGLEffectParameter_Texture);
		}
	}
}
