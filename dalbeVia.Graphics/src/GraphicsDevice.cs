using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a graphics device capable of using the video hardware.
	/// </summary>
	public abstract class GraphicsDevice : CoreDisposable, IContentDevice
	{
		/* ----- Properties ----- */
		// Public //
		/// <summary>
		/// The back buffer size.
		/// </summary>
		public Size Size { get { return new Size( Width, Height ); } }

		/// <summary>
		/// The back buffer width.
		/// </summary>
		public int Width { get { return Window.ClientSize.Width; } }

		/// <summary>
		/// The back buffer height.
		/// </summary>
		public int Height { get { return Window.ClientSize.Height; } }

		/// <summary>
		/// The window this device bound to.
		/// </summary>
		public Window Window { get; private set; }

		/// <summary>
		/// The device capabilities.
		/// </summary>
		public IGraphicsDeviceCapabilities Capabilities { get; protected set; }

		/// <summary>
		/// The device vendor.
		/// </summary>
		public IGraphicsDeviceVendor Vendor { get; protected set; }

		/// <summary>
		/// The device state.
		/// </summary>
		public GraphicsDeviceState State { get; protected set; }

		/// <summary>
		/// The device options.
		/// </summary>
		public GraphicsDeviceOptions Options { get; protected set; }
		/* ----- END Properties ----- */

		/* ----- Protected ----- */
		protected IGraphicsContext Context;

		/// <summary>
		/// Colour kept by the device for clearing; the Clear overloads still take their own colour.
		/// </summary>
		protected Color ClearColor;
		/* ----- END Protected ----- */

		/* ----- Private ----- */
		private Dictionary<Type, Type> _EffectParameterTypes;
		/* ----- END Private ----- */

		/* ----- Methods ----- */
		// Public //
		/// <summary>
		/// Clears the back buffer.
		/// </summary>
		/// <param name="InColor">The clear color.</param>
		public abstract void Clear( Color InColor );
		/// <summary>
		/// Clears the back buffer.
		/// </summary>
		/// <param name="InColor">The clear color.</param>
		/// <param name="InFlags">The clear flags.</param>
		public abstract void Clear( Color InColor, EClearFlags InFlags );

		/// <summary>
		/// Draw vertices from the bound vertex buffer.
		/// </summary>
		/// <param name="InType">The primitive type.</param>
		/// <param name="InStartVertex">The start vertex.</param>
		/// <param name="InVertexCount">The vertex count.</param>
		public abstract void DrawPrimitives( EPrimitiveType InType, int InStartVertex, int InVertexCount );

		/// <summary>
		/// Draw indices from the currently bound vertex and index buffers.
		/// </summary>
		/// <param name="InType">The primitive type.</param>
		/// <param name="InStartIndex">The start index.</param>
		/// <param name="InIndexCount">The index count.</param>
		/// <param name="InBaseVertex">The base vertex (will be added to the start index).</param>
		public abstract void DrawIndexedPrimitives( EPrimitiveType InType, int InStartIndex, int InIndexCount, int InBaseVertex = 0 );

		/// <summary>
		/// Draw multiple indices with multiple instances from the currently bound vertex and index buffers.
		/// </summary>
		/// <param name="InType">The primitive type.</param>
		/// <param name="InStartIndex">The start index.</param>
		/// <param name="InIndexCount">The index count.</param>
		/// <param name="InInstanceCount">The instance count.</param>
		/// <param name="InBaseVertex">The base vertex (will be added to the start index).</param>
		public abstract void DrawInstancedPrimitives( EPrimitiveType InType, int InStartIndex, int InIndexCount, int InInstanceCount, int InBaseVertex = 0 );

		/// <summary>
		/// Saves a screen shot.
		/// You can use <paramref name="InStream"/> to store the stream in a compressed format.
		/// </summary>
		/// <param name="InStream">The stream to record the screen shot.</param>
		public abstract void SaveScreenShot( Stream InStream );

		/// <summary>
		/// Displays the contents of the next available back buffer on the screen.
		/// </summary>
		public abstract void Present();

		/// <summary>
		/// Create a 2D texture.
		/// </summary>
		/// <param name="InFormat">The surface format.</param>
		/// <param name="InWidth">The width.</param>
		/// <param name="InHeight">The height.</param>
		/// <param name="InMipMap">True if whether to mip map this texture.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		public abstract Texture2D CreateTexture2D( ESurfaceFormat InFormat, int InWidth, int InHeight, bool InMipMap );

		/// <summary>
		/// Create a render target.
		/// </summary>
		/// <param name="InSurfaceFormat">The surface format.</param>
		/// <param name="InDepthFormat">The depth format.</param>
		/// <param name="InWidth">The width.</param>
		/// <param name="InHeight">The height.</param>
		/// <param name="InMipMap">True to mip map.</param>
		/// <returns>A render target.</returns>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public abstract RenderTarget CreateRenderTarget( ESurfaceFormat InSurfaceFormat, EDepthFormat InDepthFormat, int InWidth, int InHeight, bool InMipMap );

		/// <summary>
		/// Create a vertex buffer.
		/// </summary>
		/// <param name="InVertexDeclaration">The vertex declaration.</param>
		/// <param name="InUsage">The buffer usage.</param>
		/// <param name="InVertexCount">The vertex count.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		public abstract VertexBuffer CreateVertexBuffer( VertexDeclaration InVertexDeclaration, EBufferUsage InUsage, int InVertexCount, VertexPointerStore InVertexPointerStore = null, int InPointerOffset = 0, int InInstanceFrequency = 0 );

		/// <summary>
		/// Create an index buffer.
		/// </summary>
		/// <param name="InType">The buffer type.</param>
		/// <param name="InUsage">The buffer usage.</param>
		/// <param name="InIndexCount">The index count.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		public abstract IndexBuffer CreateIndexBuffer( EIndexElementType InType, EBufferUsage InUsage, int InIndexCount );

		/// <summary>
		/// Create a shader program.
		/// </summary>
		/// <param name="InShaders">The shader list.</param>
		/// <returns>A shader program.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		public abstract ShaderProgram CreateShaderProgram( List<Shader> InShaders );

		/// <summary>
		/// Create a shader.
		/// </summary>
		/// <param name="InType">The shader type.</param>
		/// <param name="InFileName">The file name.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ShaderCompilationException"></exception>
		public abstract Shader CreateShader( EShaderType InType, string InFileName );


		/// <summary>
		/// Create a shader.
		/// </summary>
		/// <param name="InType">The shader type.</param>
		/// <param name="InStream">The stream.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ShaderCompilationException"></exception>
		public abstract Shader CreateShader( EShaderType InType, Stream InStream );

		/// <summary>
		/// Records the vsync mode in State before passing it to the context, so State.VSyncType
		/// reflects the last request even if the context ignores it.
		/// </summary>
		public void SetVSync( EVSyncType InType )
		{
			// Throws once the device is disposed, before State or Context is touched.
			CheckDisposed();

			State.VSyncType = InType;
			Context.SetVSync( InType );
		}

		/* 
                Rendering
                ---------
         */
		/// <summary>
		/// Bind a single render target.
		/// </summary>
		/// <param name="InTarget">The target.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		public void SetRenderTarget( RenderTarget InTarget )
		{
			CheckDisposed();

			// The previous target is released first; RenderTarget.Release resets
			// State.RenderTarget and the viewport to the back buffer size.
			State.RenderTarget?.Release_Internal();
			// Binding a target also stores it in State and sets the viewport to the target's size;
			// a null target leaves the back buffer in use.
			InTarget?.Bind_Internal();
		}

		/* 
                Vertices
         */
		/// <summary>
		/// Bind a single vertex buffer.
		/// </summary>
		/// <param name="InBuffer">The buffer.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		public void SetVertexBuffer( VertexBuffer InBuffer )
		{
			CheckDisposed();

			// Null is passed through unwrapped so SetVertexBuffers takes its unbind path instead
			// of binding an empty array.
			SetVertexBuffers( InBuffer == null ? null : new VertexBuffer[] { InBuffer } );
		}

		/// <summary>
		/// Bind multiple vertex buffers.
		/// </summary>
		/// <param name="InBuffers">The buffers.</param>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		public void SetVertexBuffers( params VertexBuffer[] InBuffers )
		{
			CheckDisposed();

			// A null array unbinds whatever vertex buffer is current and clears the state slot.
			if ( InBuffers == null )
			{
				State.VertexBuffer?.Release_Internal();
				State.VertexBuffer = null;
				return;
			}

			// Each buffer is bound in turn, so after the loop State.VertexBuffer holds only the
			// last one; an empty array changes nothing.
			foreach ( VertexBuffer buffer in InBuffers )
			{
				// VertexBuffer.Bind returns early if this buffer is already current, so rebinding
				// the same buffer costs no platform call.
				buffer.Bind_Internal();
				State.VertexBuffer = buffer;
			}
		}

		/// <summary>
		/// Bind an index buffer.
		/// </summary>
		/// <param name="InBuffer">The index buffer.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		public void SetIndexBuffer( IndexBuffer InBuffer )
		{
			CheckDisposed();

			// Only a null argument releases the current index buffer; binding a new one replaces
			// it without an explicit release.
			if ( InBuffer == null )
			{
				State.IndexBuffer?.Release_Internal();
			}

			InBuffer?.Bind_Internal();
			// Assigned after Bind_Internal, because IndexBuffer.Bind compares against the old
			// value to skip redundant binds.
			State.IndexBuffer = InBuffer;
		}

		/* ----- Saving methods ----- */
		/// <summary>
		/// Saves a screen shot.
		/// </summary>
		/// <param name="InFileName">The file name.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="InvalidDataException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		public void SaveScreenShot( string InFileName )
		{
			// A null or empty name is rejected before FileStream is created, so no file is opened
			// or truncated.
			if ( InFileName == null )
			{
				throw new ArgumentNullException( "InFileName" );
			}

			if ( InFileName.Length <= 0 )
			{
				throw new ArgumentException( "InFileName" );
			}

			// FileMode.Create overwrites an existing file, and the stream is closed even if the
			// platform save throws.
			using ( FileStream stream = new FileStream( InFileName, FileMode.Create ) )
			{
				SaveScreenShot( stream );
			}
		}
		/* ----- END Saving methods ----- */

		// Protected //
		/* 
                Context
         */
		/// <summary>
		/// Create a new effect parameter.
		/// </summary>
		/// <param name="InType">The expected type.</param>
		/// <param name="InName">The parameter name.</param>
		/// <returns>The instance or null.</returns>
		protected internal virtual EffectParameter CreateEffectParameter( Type InType, string InName )
		{
			CheckDisposed();

			// Maps a platform-independent parameter type to the platform type registered in Setup;
			// unknown types return null instead of throwing.
			if ( !_EffectParameterTypes.TryGetValue( InType, out Type type ) )
			{
				return null;
			}

			// The platform type is constructed with the name as its single argument, and the cast
			// gives null if the result is not an EffectParameter.
			return ObjectManager.CreateInstance( type, InName ) as EffectParameter;
		}

		/// <summary>
		/// Create the context.
		/// </summary>
		/// <param name="InWindow">The window.</param>
		/// <param name="InOptions">The options.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		protected internal virtual void CreateContext( Window InWindow, GraphicsDeviceOptions InOptions )
		{
			// Only stores the window and options; subclasses are expected to create Context here,
			// since Setup and SetVSync use it right away.
			CheckDisposed();

			Window = InWindow;
			Options = InOptions;
		}

		/// <summary>
		/// Setup the device after the context has been created.
		/// </summary>
		protected internal virtual void Setup()
		{
			// Runs after CreateContext, because SetVSync calls Context and Width/Height read
			// Window.
			SetVSync( Options.VSync );

			// Viewport starts as the window's client size, which may differ from
			// Options.ClientWidth/ClientHeight used by GraphicsDeviceState.
			State.ViewportRectangle = new Rectangle( 0, 0, Width, Height );

			// Built here, not in the constructor, so the abstract platform getters are called only
			// after the subclass has created its context.
			_EffectParameterTypes = new Dictionary<Type, Type>();
			_EffectParameterTypes.Add( typeof( EffectParameter_Int32 ), GetEffectParameter_Int32_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Single ), GetEffectParameter_Single_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Vec2 ), GetEffectParameter_Vec2_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Vec3 ), GetEffectParameter_Vec3_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Vec4 ), GetEffectParameter_Vec4_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Mat4 ), GetEffectParameter_Mat4_Type() );
			_EffectParameterTypes.Add( typeof( EffectParameter_Texture ), GetEffectParameter_Texture_Type() );
		}

		/* 
                Platform-dependent types
         */
		/// <summary>
		/// Get the platform-dependent type for the <see cref="int"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Int32_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="float"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Single_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="System.Numerics.Vector2"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Vec2_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="System.Numerics.Vector3"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Vec3_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="System.Numerics.Vector4"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Vec4_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="System.Numerics.Matrix4x4"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Mat4_Type();
		/// <summary>
		/// Get the platform-dependent type for the <see cref="Texture"/> effect parameter.
		/// </summary>
		/// <returns></returns>
		protected abstract Type GetEffectParameter_Texture_Type();

		/* 
                Stage creation Platform methods
         */
		/// <summary>
		/// Create a texture sampler.
		/// </summary>
		/// <param name="InMinFilter">The min filter.</param>
		/// <param name="InMagFilter">The mag filter.</param>
		/// <param name="InWrapS">The S wrap.</param>
		/// <param name="InWrapT">The T wrap.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		protected internal abstract TextureSampler CreateTextureSampler( ETextureMinFilter InMinFilter, ETextureMagFilter InMagFilter, ETextureWrapMode InWrapS, ETextureWrapMode InWrapT );

		/// <summary>
		/// Create a vertex pointer store.
		/// </summary>
		/// <returns>A vertex pointer store.</returns>
		/// <exception cref="ObjectDisposedException"></exception>
		protected internal abstract VertexPointerStore CreateVertexPointerStore();

		/* 
                Destroying
         */
		protected override void Dispose ( bool InDisposing )
		{
			// The base Dispose only destroys the context; resources created from this device are
			// not tracked or disposed here.
			Context?.Destroy();
		}
        /* ----- END Methods ----- */
    }
}
