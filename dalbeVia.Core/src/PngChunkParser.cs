/*
 * Base for parsers that turn one chunk at the reader's position into a PngChunk. PeekIdentifier
 * lets the importer choose a parser without consuming bytes. ParseBasicChunk reads the shared
 * length, identifier, data and CRC layout and checks the length against the remaining input.
 */
using System;
using System.IO;
using System.Text;

namespace dalbeVia.Core
{
	public abstract class PngChunkParser
	{
		//----------------------------------

		protected abstract string Identifier { get; }

		//----------------------------------

		public abstract PngChunk Parse(BinaryReader InReader);

		//----------------------------------

		public static string PeekIdentifier(BinaryReader InReader)
		{
			if (InReader == null)
			{
				throw new ArgumentNullException(nameof(InReader));
			}

			// Reads the length and identifier, then rewinds so the chosen parser starts at the
			// chunk's first byte.
			byte[] Buffer = InReader.ReadBytes(8);
			InReader.BaseStream.Position -= 8;

			return Encoding.Default.GetString(Buffer, 4, 4);
		}

		//----------------------------------

		public virtual bool CanParse(string InIdentifier)
		{
			// An empty Identifier never matches, so a parser without a name must override this
			// method to accept anything.
			return !String.IsNullOrEmpty(Identifier) && InIdentifier == Identifier;
		}

		//----------------------------------

		protected void ParseBasicChunk(BinaryReader InReader, out int OutLength, out string OutIdentifier, out byte[] OutData, out int OutCRC)
		{
			OutLength = InReader.ReadBigEndianInt32();
			OutIdentifier = Encoding.Default.GetString(InReader.ReadBytes(PngChunk.IDENTIFIER_SIZE));

			// The data plus the 4-byte CRC must fit in what is left. With 20 bytes remaining after
			// the identifier, a length of 17 exceeds 16 and is rejected.
			if (OutLength < 0 || OutLength > InReader.BaseStream.Length - InReader.BaseStream.Position - 4)
			{
				throw new PngBadFormatException();
			}

			OutData = InReader.ReadBytes(OutLength);
			OutCRC = InReader.ReadInt32();
		}
	}
}
