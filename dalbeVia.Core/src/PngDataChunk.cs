/*
 * Holds one IDAT payload. Parsed chunks carry the still-compressed bytes, while
 * Png.EncodeScanLines builds chunks from uncompressed filter-byte-prefixed rows. GetDataStream
 * compresses Data into a zlib-style stream for writing.
 */
using System;
using System.IO;

namespace dalbeVia.Core
{
	public class PngDataChunk : PngChunk
	{
		public byte[] Data { get; private set; }

		//----------------------------------

		protected override string Identifier
		{
			get { return "IDAT"; }
		}

		//----------------------------------

		public PngDataChunk(byte[] InData)
		{
			if (InData == null)
			{
				throw new ArgumentNullException(nameof(InData));
			}

			Data = InData;
        }

		//----------------------------------

		protected override Stream GetDataStream()
		{
			// Builds a two-byte stream header, then the compressed data, then the Adler-32 of the
			// uncompressed bytes. The result is the layout that Png.GetScanLines strips on
			// reading.
			using (var UncompressedStream = new MemoryStream(Data))
			{	
				using (var CompressedSteam = new MemoryStream())
				{
					Zip.Compress(UncompressedStream, CompressedSteam, false);
					CompressedSteam.Position = 0;

					MemoryStream Stream = new MemoryStream();

					Stream.WriteByte(0x78);
					Stream.WriteByte(0x9C);

					CompressedSteam.CopyTo(Stream);
					UncompressedStream.Position = 0;

					Adler32 Adler = new Adler32();
					Stream.Write(Adler.ComputeHash(UncompressedStream), 0, 4);

					// Returned positioned at its end, and WriteTo rewinds it before copying.
					return Stream;
				}
			}
		}
	}
}
