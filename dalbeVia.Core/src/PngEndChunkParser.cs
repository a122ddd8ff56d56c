/*
 * Consumes an IEND chunk and returns a fresh PngEndChunk, which Png requires as the last chunk.
 */
using System.IO;

namespace dalbeVia.Core
{
	public class PngEndChunkParser : PngChunkParser
	{
		protected override string Identifier
		{
			get { return "IEND"; }
		}

		//----------------------------------

		public override PngChunk Parse(BinaryReader InReader)
		{
			int Length;
			string Identifier;
			byte[] Data;
			int CRC;

			// Any data the chunk carries is read past and discarded.
			ParseBasicChunk(InReader, out Length, out Identifier, out Data, out CRC);

			return new PngEndChunk();
		}
	}
}
