/*
 * Consumes any chunk that no earlier parser claimed, so the reader moves past it, and returns a
 * PngUnknownChunk.
 */
using System;
using System.IO;

namespace dalbeVia.Core
{
	public class PngUnknownChunkParser : PngChunkParser
	{
		protected override string Identifier
		{
			get { return String.Empty; }
		}

		//----------------------------------

		public override PngChunk Parse(BinaryReader InReader)
		{
			int Length;
			string Identifier;
			byte[] Data;
			int CRC;

			ParseBasicChunk(InReader, out Length, out Identifier, out Data, out CRC);

			return new PngUnknownChunk();
		}

		//----------------------------------

		public override bool CanParse(string InIdentifier)
		{
			// Accepts every identifier. Placed earlier in PngImporter's list, it would take chunks
			// meant for the specific parsers.
			return true;
		}
	}
}
