/*
 * Reads one IDAT chunk and keeps its payload compressed, because Png joins all IDAT payloads
 * before decompressing.
 */
using System.IO;

namespace dalbeVia.Core
{
	public class PngDataChunkParser : PngChunkParser
	{
		protected override string Identifier
		{
			get { return "IDAT"; }
		}

		//----------------------------------

		public override PngChunk Parse(BinaryReader InReader)
		{
			int Length;
			string Identifier;
			byte[] Data;
			int CRC;

			ParseBasicChunk(InReader, out Length, out Identifier, out Data, out CRC);

			return new PngDataChunk(Data);
		}
	}
}
