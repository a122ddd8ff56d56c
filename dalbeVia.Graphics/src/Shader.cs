using System;
using System.IO;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a shader executable that gets loaded in the graphics device.
	/// <see cref="ShaderProgram"/>
	/// </summary>
	public abstract class Shader : GraphicsResource
	{
		/* ----- Properties ----- */
		// Public //
		/// <summary>
		/// The shader type.
		/// </summary>
		public EShaderType Type { get; protected set; }
		/* ----- END Properties ----- */

		/* ----- Methods ----- */
		// Protected //
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <param name="InType">The shader type.</param>
		/// <param name="InFileName">The file name.</param>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="PathTooLongException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected Shader( GraphicsDevice InGraphics, EShaderType InType, string InFileName ) : base( InGraphics )
		{
			// Null and empty both give ArgumentException, unlike the stream overload, which gives
			// ArgumentNullException.
			if ( string.IsNullOrEmpty( InFileName ) )
			{
				throw new ArgumentException( "InFileName" );
			}

			// The file stays open while it is pre-processed and compiled; included files are
			// opened separately by the pre-processor.
			using ( FileStream stream = new FileStream( InFileName, FileMode.Open, FileAccess.Read ) )
			{
				// Compile is abstract and runs from the base constructor, before any field set in
				// a derived constructor.
				Compile( InType, ShaderPreProcessor.Process( stream ) );
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="InGraphics">The graphics device.</param>
		/// <param name="InType">The shader type.</param>
		/// <param name="InStream">The stream.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected Shader( GraphicsDevice InGraphics, EShaderType InType, Stream InStream ) : base( InGraphics )
		{
			// A null stream is rejected before pre-processing; the pre-processor closes the stream
			// once read.
			if ( InStream == null )
			{
				throw new ArgumentNullException( "InStream" );
			}

			// The stream is read to the end and closed by the StreamReader in ReadStream.
			Compile( InType, ShaderPreProcessor.Process( InStream ) );
		}

		/// <summary>
		/// Compile this shader.
		/// </summary>
		/// <param name="InType">The shader type.</param>
		/// <param name="InContent">The file content.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ShaderCompilationException"></exception>
		/// <exception cref="PlatformNotSupportedException"></exception>
		protected abstract void Compile( EShaderType InType, string InContent );
        /* ----- END Methods ----- */
    }
}
