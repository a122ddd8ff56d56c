/*
 * Stores and validates the IHDR fields. Only 8-bit depth, colour type 2 or 6, and zero
 * compression, filter and interlace methods are accepted, so Png can rely on those values.
 * GetDataStream serialises the fields back to the 13-byte IHDR layout.
 */
using System;
using System.IO;

namespace dalbeVia.Core
{
	public class PngHeaderChunk : PngChunk
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public byte BitDepth { get; private set; }
		public byte ColorType { get; private set; }

		public byte CompressionMethod { get; private set; }
		public byte FilterMethod { get; private set; }
		public byte InterlaceMethod { get; private set; }

		//----------------------------------

		protected override string Identifier
		{
			get { return "IHDR"; }
		}

		//----------------------------------

		public PngHeaderChunk(
			int InWidth,
			int InHeight,
			byte InBitDepth,
			byte InColorType,
			byte InCompressionMethod,
			byte InFilterMethod,
			byte InInterlaceMethod)
		{
			// Non-positive sizes raise PngBadHeaderException. Valid but unsupported options raise
			// NotSupportedException instead.
			if (InWidth <= 0)
			{
				throw new PngBadHeaderException(nameof(InWidth));
			}
			else if (InHeight <= 0)
			{
				throw new PngBadHeaderException(nameof(InHeight));
			}
			else if (InBitDepth != 8)
			{
				throw new NotSupportedException(nameof(InBitDepth));
			}
            else if (InColorType != (byte)EPngColorType.Color && InColorType != (byte)EPngColorType.ColorAlpha)
            {
				throw new NotSupportedException(nameof(InColorType));
            }
            else if (InCompressionMethod != 0)
			{
				throw new NotSupportedException(nameof(InCompressionMethod));
			}
			else if (InFilterMethod != 0)
			{
				throw new NotSupportedException(nameof(InFilterMethod));
			}
			else if (InInterlaceMethod != 0)
			{
				throw new NotSupportedException(nameof(InInterlaceMethod));
			}

			Width = InWidth;
			Height = InHeight;

			BitDepth = InBitDepth;
			ColorType = InColorType;

			CompressionMethod = InCompressionMethod;
			FilterMethod = InFilterMethod;
			InterlaceMethod = InInterlaceMethod;
		}

		//----------------------------------

		protected override Stream GetDataStream()
		{
			// Writes 4 + 4 + 5 = 13 bytes, with width and height big-endian. Disposing Writer here
			// would also close Stream, which WriteTo still needs.
			MemoryStream Stream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Stream);

			Writer.WriteBigEndianInt32(Width);
			Writer.WriteBigEndianInt32(Height);

			Writer.Write(BitDepth);
			Writer.Write(ColorType);
			Writer.Write(CompressionMethod);
			Writer.Write(FilterMethod);
			Writer.Write(InterlaceMethod);

			return Stream;
		}
	}
}
