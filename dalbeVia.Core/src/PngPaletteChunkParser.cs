/*
 * Consumes a PLTE chunk and discards its palette bytes, returning an empty PngPaletteChunk.
 */
using System.IO;

namespace dalbeVia.Core
{
	public class PngPaletteChunkParser : PngChunkParser
	{
		protected override string Identifier
		{
			get { return "PLTE"; }
		}

		//----------------------------------

		public override PngChunk Parse(BinaryReader InReader)
		{
			int Length;
			string Identifier;
			byte[] Data;
			int CRC;

			ParseBasicChunk(InReader, out Length, out Identifier, out Data, out CRC);

			return new PngPaletteChunk();
		}
	}
}
