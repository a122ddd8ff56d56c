using System;
using System.IO;

using dalbeVia.Core;

// Available instructions:
//  #include_file [filePath]
//  #include_resource [resourceName]

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the pre-processor following the GLSL pre-processor specifications: https://www.khronos.org/opengl/wiki/Core_Language_(GLSL).
	/// <see href="https://www.khronos.org/opengl/wiki/Core_Language_(GLSL)"/>
	/// </summary>
	public static class ShaderPreProcessor
	{
		/* ----- Constants ----- */
		private const string INCLUDE_FILE_INSTRUCTION		= "#include_file";
		/// <summary>
		/// Both markers must be followed by a space, and the name runs up to the next ';'.
		/// </summary>
		private const string INCLUDE_RESOURCE_INSTRUCTION	= "#include_resource";

		/// <summary>
		/// %1 is replaced with the name that was not found.
		/// </summary>
		private const string FILE_NOT_FOUND			= "File not found: '%1'";
		private const string RESOURCE_NOT_FOUND		= "Resource not found: '%1'";

		/// <summary>
		/// %1 is replaced with the instruction marker, not the target name.
		/// </summary>
		private const string SEMICOLON_NOT_FOUND	= "Missing ';' after %1";

		/// <summary>
		/// Ends the target name; the name is everything from the space after the marker to this
		/// character, untrimmed.
		/// </summary>
		private const char SEMICOLON = ';';
		/* ----- END Constants ----- */

		/* ----- Methods ----- */
		// Public //
		/// <summary>
		/// Process a shader.
		/// </summary>
		/// <param name="InStream">The stream.</param>
		/// <returns>The resulting content.</returns>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="InvalidDataException"></exception>
		/// <exception cref="PathTooLongException"></exception>
		public static string Process( Stream InStream )
		{
			// Checked before reading, because ReadStream would otherwise fail inside the
			// StreamReader.
			if ( InStream == null )
			{
				throw new ArgumentNullException( "InStream" );
			}
			
			// Read
			string content = ReadStream( InStream );

			// Process included files
			string newContent = ProcessInstructions( content, INCLUDE_FILE_INSTRUCTION, ReadFile );

			// Process included resources
			newContent = ProcessInstructions( newContent, INCLUDE_RESOURCE_INSTRUCTION, ReadResource );
			
			// All file includes are expanded before resource includes; each included text is
			// expanded recursively before it is spliced in.
			return newContent;
		}

		// Private //
		/// <summary>
		/// Process the content instruction for reading.
		/// </summary>
		/// <param name="InContent">The content.</param>
		/// <param name="InInstruction">The instruction.</param>
		/// <param name="InReadMethod">The reading method to execute.</param>
		/// <returns>The processed content.</returns>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="InvalidDataException"></exception>
		/// <exception cref="PathTooLongException"></exception>
		private static string ProcessInstructions( string InContent, string InInstruction, Func< string, string > InReadMethod )
		{
			// Append a space after the instruction
			string instruction = InInstruction + " ";

			// IndexOf here uses culture-sensitive string comparison.
			int instructionStarted = -1;

			// Keep looping to process every file and resource included
			while ( ( instructionStarted = InContent.IndexOf( instruction ) ) != -1 )
			{
				// Mark the start index after the instruction
				int instructionEnded = instructionStarted + instruction.Length;

				// Make sure there is a semicolon after the end index
				int semicolonIndex = InContent.IndexOf( SEMICOLON, instructionEnded );
				// A missing ';' stops this pass and leaves the marker in the output for the
				// compiler to reject.
				if ( semicolonIndex == -1 )
				{
					// This shader is broken so stop
					Log.Default.WriteLine( SEMICOLON_NOT_FOUND.Replace( "%1", InInstruction ), ELogType.Error );
					// Leaves the loop without throwing; includes already replaced stay expanded.
					break;
				}

				// Get the file path/resource identifier
				string targetName = InContent.Substring( instructionEnded, semicolonIndex - instructionEnded );

				// Read the file/resource
				string file = InReadMethod( targetName );

				// Further process the included file
				file = ProcessInstructions( file, INCLUDE_FILE_INSTRUCTION, ReadFile );
				// Further process the included resource
				file = ProcessInstructions( file, INCLUDE_RESOURCE_INSTRUCTION, ReadResource );

				// Replace this instruction
				InContent = InContent.Substring( 0, instructionStarted ) + file + InContent.Substring( semicolonIndex + 1 );
			}

			// The loop searches again from the start after each splice, so a file that includes
			// itself recurses until the stack overflows.
			return InContent;
		}

		/// <summary>
		/// Read a resource.
		/// <remarks>Returns an empty string if the resource was not found.</remarks>
		/// </summary>
		/// <param name="InResourceName">The resource name.</param>
		/// <returns>The content.</returns>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="InvalidDataException"></exception>
		private static string ReadResource( string InResourceName )
		{
			// Resources.Get gives null for an unknown name, handled below.
			using ( Stream stream = Resources.Get( InResourceName ) )
			{
				if ( stream == null )
				{
					// A missing resource is logged and replaced with empty text, so the shader
					// compiles without it.
					Log.Default.WriteLine( RESOURCE_NOT_FOUND.Replace( "%1", InResourceName ), ELogType.Error );

					// Doesn't exist
					return string.Empty;
				}

				// ReadStream also closes the stream; the outer using then disposes it a second
				// time.
				return ReadStream( stream );
			}
		}

		/// <summary>
		/// Read a file.
		/// <remarks>Returns an empty string if the file was not found.</remarks>
		/// </summary>
		/// <param name="InFileName">The file name.</param>
		/// <returns>The content.</returns>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="PathTooLongException"></exception>
		private static string ReadFile( string InFileName )
		{
			// Make sure the file exists
			if ( !File.Exists( InFileName ) )
			{
				// A missing file is logged and replaced with empty text; relative paths resolve
				// against the current directory.
				Log.Default.WriteLine( FILE_NOT_FOUND.Replace( "%1", InFileName ), ELogType.Error );

				return string.Empty;
			}

			using ( FileStream stream = new FileStream( InFileName, FileMode.Open, FileAccess.Read ) )
			{
				return ReadStream( stream );
			}
		}

		/// <summary>
		/// Read a stream.
		/// </summary>
		/// <param name="InStream">The stream.</param>
		/// <returns>The content.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="FileLoadException"></exception>
		/// <exception cref="InvalidDataException"></exception>
		private static string ReadStream( Stream InStream )
		{
			// Disposing the reader also closes the stream, so callers cannot reuse it afterwards.
			using ( StreamReader reader = new StreamReader( InStream ) )
			{
				// Reads with the reader's default encoding detection.
				return reader.ReadToEnd();
			}
		}
		/* ----- END Methods ----- */
	}
}
