/*
 * Declares the colour and filter codes and the chunk base that serialises one chunk. WriteTo
 * writes the big-endian data length, the four-character identifier, the data from GetDataStream
 * and then a CRC. PngScanLine is the per-row stream that Png keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dalbeVia.Core
{
	public enum EPngColorType
	{
		Color = 2,
		ColorAlpha = 6
	}

	public enum EPngFilterType
	{
		None,

		Sub,
		Up,
		Average,
		Paeth,

		NumMethods
	}

	public sealed class PngScanLine : MemoryStream	{}

	public abstract class PngChunk
	{
		/// <summary>
		/// The smallest possible chunk is 4 length bytes, 4 identifier bytes and 4 CRC bytes with
		/// no data.
		/// </summary>
		public const byte MIN_SIZE = 12;
		public const byte IDENTIFIER_SIZE = 4;

		protected abstract string Identifier { get; }

		//----------------------------------

		public void WriteTo(BinaryWriter InWriter)
		{
			using (Stream DataStream = GetDataStream())
			{
				// A null data stream writes nothing at all, which is how PngUnknownChunk is
				// skipped.
				if (DataStream != null)
				{
					// Subclasses may return a stream positioned at its end, so it is rewound
					// before copying.
					DataStream.Position = 0;

					InWriter.WriteBigEndianInt32((int)DataStream.Length);
					InWriter.Write(Identifier.ToCharArray());

					DataStream.CopyTo(InWriter.BaseStream);

					// Moves back over the data and the identifier so the checksum is computed from
					// the identifier onwards.
					InWriter.BaseStream.Position -= DataStream.Length + IDENTIFIER_SIZE;

					if (InWriter.BaseStream.Length - InWriter.BaseStream.Position <= 0)
					{
						InWriter.Write(0);
					}
					else
					{
						Crc32 Crc = new Crc32();
						InWriter.Write(Crc.ComputeHash(InWriter.BaseStream));
					}
				}
			}
		}

		//----------------------------------

		protected abstract Stream GetDataStream();
	}

	/// <summary>
	/// Stands in for chunks no specific parser handled. It has no identifier and no data, so
	/// WriteTo emits nothing for it.
	/// </summary>
	public sealed class PngUnknownChunk : PngChunk
	{
		//----------------------------------

		protected override string Identifier
		{
			get { return String.Empty; }
		}

		//----------------------------------

		protected override Stream GetDataStream()
		{
			return null;
		}
	}
}
