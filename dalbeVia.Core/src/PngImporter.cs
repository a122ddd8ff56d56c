/*
 * Reads a PNG stream into a Png. Load first checks the signature, then repeatedly peeks the next
 * chunk's identifier and lets the first matching parser in the list consume that chunk. The
 * collected chunks go to the Png constructor, which enforces the header-first, end-last order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dalbeVia.Core
{
	public sealed class PngImporter
	{
		private readonly List<PngChunkParser> Parsers;

		//----------------------------------

		public PngImporter(
			PngHeaderChunkParser InHeaderParser,
			PngPaletteChunkParser InPaletteParser,
			PngDataChunkParser InDataParser ,
			PngEndChunkParser InEndParser,
			PngUnknownChunkParser InUnknownParser)
		{
			// List order is matching order, so the catch-all unknown parser is added last. Null
			// parsers are skipped.
			Parsers = new List<PngChunkParser>();

			if (InHeaderParser != null)
			{
				Parsers.Add(InHeaderParser);
			}

			if (InPaletteParser != null)
			{
				Parsers.Add(InPaletteParser);
			}

			if (InDataParser != null)
			{
				Parsers.Add(InDataParser);
			}

			if (InEndParser != null)
			{
				Parsers.Add(InEndParser);
			}

			if (InUnknownParser != null)
			{
				Parsers.Add(InUnknownParser);
			}
		}

		//----------------------------------

		public Png Load(Stream InData)
		{
			if (InData == null)
			{
				throw new ArgumentNullException(nameof(InData));
			}

			List<PngChunk> Chunks = new List<PngChunk>();

			// Disposing the reader closes InData.
			using (BinaryReader Reader = new BinaryReader(InData))
			{
				if (Reader.BaseStream.Length < Png.HeaderBytes.Length)
				{
					throw new PngBadFormatException();
				}
				else if (!Reader.ReadBytes(Png.HeaderBytes.Length).ElementsEquals(Png.HeaderBytes))
				{
					throw new PngBadFormatException();
				}

				while (Reader.BaseStream.Length - Reader.BaseStream.Position > 0)
				{
					// Every remaining chunk must be at least MIN_SIZE bytes, so trailing bytes
					// shorter than that are rejected.
					if (Reader.BaseStream.Length - Reader.BaseStream.Position < PngChunk.MIN_SIZE)
					{
						throw new PngBadFormatException();
					}

					string Identifier = PngChunkParser.PeekIdentifier(Reader);

					foreach (PngChunkParser Parser in Parsers)
					{
						if (!Parser.CanParse(Identifier))
						{
							continue;
						}

						PngChunk Chunk = Parser.Parse(Reader);

						// A null chunk from a parser is dropped, but its bytes have already been
						// consumed.
						if (Chunk == null)
						{
							break;
						}

						Chunks.Add(Chunk);
						break;
					}
				}
			}

			// Any chunk stored after the end chunk, such as an unknown chunk, makes the Png
			// constructor reject the order.
			return new Png(Chunks);
		}
	}
}
