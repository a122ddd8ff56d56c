using System;
using System.Collections.Generic;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a shader program used for composing rendered effects.
	/// It takes in the form of a GLSL program.
	/// </summary>
	public abstract class ShaderProgram : GraphicsResource
	{
		/* ----- Properties ----- */
		public int NumVertexShaders { get; private set; }
		/// <summary>
		/// Counts run from the constructor's loop; shaders of other types are not counted.
		/// </summary>
		public int NumGeometryShaders { get; private set; }
		public int NumFragmentShaders { get; private set; }
		/* ----- END Properties ----- */

		/* ----- Methods ----- */
		// Public //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <param name="InShaders">The shader list.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		protected ShaderProgram( GraphicsDevice InGraphics, List<Shader> InShaders ) : base( InGraphics )
		{
			// Every shader must still be live; a disposed one aborts the program before linking.
			if ( InShaders == null )
			{
				throw new ArgumentNullException( "InShaders" );
			}

			foreach ( Shader shader in InShaders )
			{
				if ( shader.IsDisposed )
				{
					// The exception names the disposed object as "S".
					throw new ObjectDisposedException( "S" );
				}

				if ( shader.Type == EShaderType.Vertex )
				{
					NumVertexShaders++;
				}
				else if ( shader.Type == EShaderType.Geometry )
				{
					NumGeometryShaders++;
				}
				else if ( shader.Type == EShaderType.Fragment )
				{
					NumFragmentShaders++;
				}
			}

			// A valid program needs at least a vertex shader and fragment shader
			if ( NumVertexShaders == 0 || NumFragmentShaders == 0 )
			{
				// A program without at least one vertex and one fragment shader is rejected before
				// Link.
				throw new InvalidOperationException();
			}

			// Link is abstract and runs in the base constructor, before any field set in a derived
			// constructor.
			Link( InShaders );
		}

		/// <summary>
		/// Get an attribute location.
		/// </summary>
		/// <param name="InName">The attribute name.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public virtual int GetParameterLocation( string InName )
		{
			// The base only checks its arguments and returns -1; platform subclasses give the real
			// location.
			if ( string.IsNullOrEmpty( InName ) )
			{
				throw new ArgumentException( "InName" );
			}

			if ( IsDisposed )
			{
				throw new ObjectDisposedException( "ShaderProgram" );
			}

			// -1 means not found.
			return -1;
		}

		/// <summary>
		/// Get an attribute location.
		/// </summary>
		/// <param name="InName">The attribute name.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public virtual int GetAttributeLocation( string InName )
		{
			// Same as GetParameterLocation: the base validates and returns -1.
			if ( string.IsNullOrEmpty( InName ) )
			{
				throw new ArgumentException( "InName" );
			}

			if ( IsDisposed )
			{
				throw new ObjectDisposedException( "ShaderProgram" );
			}

			return -1;
		}

		/// <summary>
		/// Bind the program and make everything bound to use the shader program inside.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		public virtual void Use()
		{
			// The base only records the program in State; platform overrides do the actual bind.
			if ( IsDisposed )
			{
				throw new ObjectDisposedException( "ShaderProgram" );
			}

			// Set without comparing, so every call reassigns State.Program.
			Graphics.State.Program = this;
		}
		
		/// <summary>
		/// Link this program.
		/// </summary>
		/// <param name="InShaders">The shader list to link to.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected abstract void Link( List<Shader> InShaders );
        /* ----- END Methods ----- */
    }
}
