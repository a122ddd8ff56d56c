using System;
using dalbeVia.Graphics;
using dalbeVia.Core;
using System.IO;

namespace dalbeVia.OpenGL
{
	/// <summary>Shader child class for an OpenGL implementation.</summary>
	internal sealed class OGLShader : Shader
	{
		#region Variables
		/// <summary>
		/// Matches OpenGL's true value for the compile status query.
		/// </summary>
		private const int SUCCESS = 1;
		private EOGLShaderType _OGLType;
		private UInt32 _ID;
		#endregion

		#region Accessors
		/// <summary>Public ID of this shader.</summary>
		public UInt32 ID
		{
			get { return _ID; }
		}
		#endregion

		#region Functions
		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this shader.</param>
		/// <param name="InType">Type of shader to store.</param>
		/// <param name="InFileName">File to load for the shader.</param>
		public OGLShader(GraphicsDevice InGraphics, EShaderType InType, String InFileName) : base(InGraphics, InType, InFileName)
		{
		}

		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this shader.</param>
		/// <param name="InType">Type of shader to store.</param>
		/// <param name="InStream">Stream to load for the shader.</param>
		public OGLShader(GraphicsDevice InGraphics, EShaderType InType, Stream InStream) : base(InGraphics, InType, InStream)
		{
		}

		/// <summary>Cleans up any resources being used.</summary>
		/// <param name="InDisposing">True if Dispose was called directly, false if the GC has called it.</param>
		protected override void Dispose(Boolean InDisposing)
		{
			if (_ID != (UInt32)0) { OGL.DeleteShader(_ID); }
		}

		/// <summary>Does nothing.  Shaders do not have an OpenGL 'Bind' equivalent.</summary>
		protected override void Bind_Platform() { }

		/// <summary>Does nothing.  Shaders do not have an OpenGL 'Release' equivalent.</summary>
		protected override void Release_Platform() { }

		/// <summary>Loads the shader into the opengl device.</summary>
		/// <param name="InType">Type of shader to store.</param>
		/// <param name="InContent">File to load for the shader.</param>
		protected override void Compile(EShaderType InType, String InContent)
		{
			if (InContent == null) { throw new ArgumentNullException("InContent"); }
			// Null and empty source are rejected before any OpenGL shader object is created.
			if (InContent.Length <= 0) { throw new ArgumentException("InContent"); }

			Type = InType;
			_OGLType = EnumMapper.Get<EOGLShaderType>(InType);
			_ID = OGL.CreateShader(_OGLType);
			OGL.ShaderSource(_ID, InContent);
			OGL.CompileShader(_ID);

			Int32 compilerStatus;
			OGL.GetShader(_ID, EOGLShaderParameter.CompileStatus, out compilerStatus);
			// A failed compile is logged as a warning, not thrown. The ID then becomes 0 and
			// Dispose deletes nothing.
			if (compilerStatus != SUCCESS)
			{
				String infoLog;
				OGL.GetShaderInfoLog(_ID, out infoLog);
				Log.Default.WriteLine("Shader Compiler Error (" + compilerStatus + "): " + infoLog, ELogType.Warning);
				_ID = 0;
			}
		}
		#endregion
	}
}
