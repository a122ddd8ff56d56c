using System;
using System.Collections.Generic;
using dalbeVia.Graphics;
using dalbeVia.Core;

namespace dalbeVia.OpenGL
{
	/// <summary>Links multiple shaders into a program for use by the device.</summary>
	internal sealed class OGLShaderProgram : ShaderProgram
	{
		#region Variables
		/// <summary>
		/// Matches OpenGL's true value for the link status query.
		/// </summary>
		private const int SUCCESS = 1;
		private UInt32 _ID;
		#endregion

		#region Methods
		/// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
		/// <param name="InGraphics">GraphicsDevice for this program.</param>
		/// <param name="InShaders">Object containing all Shaders to use.</param>
		public OGLShaderProgram(GraphicsDevice InGraphics, List<Shader> InShaders) : base(InGraphics, InShaders)
		{
		}

		/// <summary>Gets the location of a specified parameter in the shader program.</summary>
		/// <param name="InName">Name of the parameter to find.</param>
		/// <returns>Location of the parameter, or -1 if it does not exist.</returns>
		public override Int32 GetParameterLocation(String InName)
		{
			// The base call runs first; its result is ignored and the OpenGL location is returned,
			// which is -1 for a name not in the program.
			base.GetParameterLocation(InName);
			return OGL.GetUniformLocation(_ID, InName);
		}

		/// <summary>Gets the location of a specified attribute in the shader program.</summary>
		/// <param name="InName">Name of the attribute to find.</param>
		/// <returns>Location of the attribute, or -1 if it does not exist.</returns>
		public override Int32 GetAttributeLocation(String InName)
		{
			base.GetAttributeLocation(InName);
			return OGL.GetAttribLocation(_ID, InName);
		}

		/// <summary>Prepares all shaders for use by the graphic device.</summary>
		public override void Use()
		{
			base.Use();
			// A program that failed to link has ID 0, so the previously used program stays active.
			if (_ID != (UInt32)0)
			{
				OGL.UseProgram(_ID);
			}
		}

		/// <summary>Cleans up any resources being used.</summary>
		/// <param name="InDisposing">True if Dispose was called directly, false if the GC has called it.</param>
		protected override void Dispose(Boolean InDisposing)
		{
			if (_ID != (UInt32)0) { OGL.DeleteProgram(_ID); }
		}

		/// <summary>Does nothing.  ShaderPrograms do not have an OpenGL 'Bind' equivalent.</summary>
		protected override void Bind_Platform() { }

		/// <summary>Does nothing.  ShaderPrograms do not have an OpenGL 'Release' equivalent.</summary>
		protected override void Release_Platform() { }

		/// <summary>Links the shaders into the opengl device.</summary>
		/// <param name="InShaders">Object containing all Shaders to use.</param>
		protected override void Link(List<Shader> InShaders)
		{
			_ID = OGL.CreateProgram();
			foreach (Shader shader in InShaders)
			{
				// Every shader must be an OGLShader; any other Shader type throws
				// InvalidCastException here.
				OGL.AttachShader(_ID, ((OGLShader)shader).ID);
			}
			OGL.LinkProgram(_ID);
			// The shaders are disposed right after linking, so the same Shader objects cannot be
			// used in another program.
			foreach (Shader shader in InShaders) { shader.Dispose(); }

			Int32 linkerStatus;
			OGL.GetProgram(_ID, EOGLProgramParameter.LinkStatus, out linkerStatus);
			// A failed link is logged, not thrown, and ID 0 makes Use and Dispose skip the
			// program.
			if (linkerStatus != SUCCESS)
			{
				String infoLog;
				OGL.GetProgramInfoLog(_ID, out infoLog);
				Log.Default.WriteLine("Program Linker Error (" + linkerStatus + "): " + infoLog, ELogType.Warning);
				_ID = 0;
			}
		}
		#endregion
	}
}
