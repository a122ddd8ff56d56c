/*
 * Parses an IHDR chunk into a PngHeaderChunk, reading the width and height big-endian followed by
 * five single-byte fields.
 */
using System.IO;

namespace dalbeVia.Core
{
	public class PngHeaderChunkParser : PngChunkParser
	{
		protected override string Identifier
		{
			get { return "IHDR"; }
		}

		//----------------------------------

		public override PngChunk Parse(BinaryReader InReader)
		{
			int Length;
			string Identifier;
			byte[] Data;
			int CRC;

			ParseBasicChunk(InReader, out Length, out Identifier, out Data, out CRC);

			int Width;
			int Height;

			// Data shorter than 13 bytes makes BinaryReader throw EndOfStreamException before the
			// header is built.
			using (MemoryStream Stream = new MemoryStream(Data))
			{
				using (BinaryReader Reader = new BinaryReader(Stream))
				{
                    Width = Reader.ReadBigEndianInt32();
                    Height = Reader.ReadBigEndianInt32();

                    byte BitDepth = Reader.ReadByte();
                    byte ColorType = Reader.ReadByte();
                    byte CompressionMethod = Reader.ReadByte();
                    byte FilterMethod = Reader.ReadByte();
                    byte InterlaceMethod = Reader.ReadByte();

                    // The constructor's validation rejects unsupported depths, colour types and
                    // methods here, during import.
                    return new PngHeaderChunk(Width, Height, BitDepth, ColorType, CompressionMethod, FilterMethod, InterlaceMethod);
				}
			}
		}
	}
}
