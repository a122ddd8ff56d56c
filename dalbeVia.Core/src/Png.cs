/*
 * Holds an 8-bit RGB or RGBA image as a list of unfiltered scan lines, one memory stream per row.
 * The lines come either from raw RGBA memory or from parsed chunks that begin with a header, end
 * with an end chunk and hold at least one data chunk. On the chunk path, all IDAT payloads are
 * joined, the stream header is stripped, the data is decompressed and each row's filter is
 * reversed. LockBits copies the pixels out as RGBA into unmanaged memory that must be returned
 * through UnlockBits. Save, when anything changed, rebuilds the chunks as header, one unfiltered
 * data chunk and end chunk, then writes the signature followed by those chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace dalbeVia.Core
{
	public sealed class Png : Image
	{
		/// <summary>
		/// Signature bytes that Save writes before the chunks and that PngImporter.Load compares
		/// against the start of its input.
		/// </summary>
		public static readonly byte[] HeaderBytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		private const byte BITS_PER_BYTE = 8;

		/// <summary>
		/// Holds the chunks as parsed. After the first Save it holds only the header, one data
		/// chunk and the end chunk.
		/// </summary>
		private readonly List<PngChunk> _Chunks;
		private readonly List<PngDataChunk> _DataChunks;

		private readonly PngHeaderChunk _HeaderChunk;
		private readonly PngEndChunk _EndChunk;

		/// <summary>
		/// Each stream holds exactly _Stride pixel bytes for one row, without the leading filter
		/// byte.
		/// </summary>
		private readonly List<PngScanLine> _ScanLines;

		/// <summary>
		/// Bytes per pixel: 8 / 8 * 3 = 3 for RGB, or 8 / 8 * 4 = 4 for RGBA.
		/// </summary>
		private readonly int _PixelSize;
		/// <summary>
		/// Bytes per row, for example width 10 in RGB gives 30.
		/// </summary>
		private readonly int _Stride;

		/// <summary>
		/// Set by both constructors and by FlipVertically so that Save re-encodes the lines.
		/// Cleared once Save has rebuilt the chunks.
		/// </summary>
		private bool _ChunksChanged;

		//----------------------------------

		public override int Width
		{
			get { return _HeaderChunk.Width; }
		}

		public override int Height
		{
			get { return _HeaderChunk.Height; }
		}

		//----------------------------------

		public Png(int InWidth, int InHeight, nint InBitmapDataPtr)
		{
			_Chunks = new List<PngChunk>();
			_DataChunks = new List<PngDataChunk>();

			_HeaderChunk = new PngHeaderChunk(InWidth, InHeight, BITS_PER_BYTE, (byte)EPngColorType.ColorAlpha, 0, 0, 0);
			_EndChunk = new PngEndChunk();

			_PixelSize = _HeaderChunk.BitDepth / BITS_PER_BYTE * GetNumChannelsPerPixel();
			_Stride = _HeaderChunk.Width * _PixelSize;

			_ScanLines = GetScanLines(InBitmapDataPtr);

			_ChunksChanged = true;
		}

		public Png(List<PngChunk> InChunks)
		{
			if (InChunks == null)
			{
				throw new ArgumentNullException(nameof(InChunks));
			}
			else if (InChunks.Count <= 0)
			{
				throw new ArgumentException(nameof(InChunks));
			}

			_Chunks = InChunks;

            // The as-casts yield null unless the first chunk is a header and the last is an end
            // chunk.
            _HeaderChunk = _Chunks[0] as PngHeaderChunk;
            _EndChunk = _Chunks[_Chunks.Count - 1] as PngEndChunk;

            if (_HeaderChunk == null || _EndChunk == null)
			{
				throw new PngBadChunkOrderException();
			}

			_DataChunks = GetDataChunks();

			// At least one IDAT chunk must be present, otherwise there is no pixel data to
			// decompress.
			if (_DataChunks.Count <= 0)
			{
				throw new PngBadChunkOrderException();
			}

			_PixelSize = _HeaderChunk.BitDepth / BITS_PER_BYTE * GetNumChannelsPerPixel();

			// LockBits sizes an int-indexed array of Width * Height * 4 bytes, so the product must
			// fit in an int. For example, 50000 * 50000 * 4 = 10,000,000,000 exceeds int.MaxValue
			// and is rejected.
			if ((long)_HeaderChunk.Width * _HeaderChunk.Height * 4 > int.MaxValue)
			{
				throw new PngBadFormatException();
			}

			_Stride = _HeaderChunk.Width * _PixelSize;

			_ScanLines = GetScanLines();

			_ChunksChanged = true;
		}

		//----------------------------------

		public override nint LockBits()
		{
			// The output is four bytes per pixel whatever the colour type. The caller owns the
			// returned pointer and must release it with UnlockBits.
			byte[] PixelBytes = new byte[_HeaderChunk.Width * _HeaderChunk.Height * 4];

			EPngColorType ColorType = (EPngColorType)_HeaderChunk.ColorType;

			if (ColorType == EPngColorType.Color)
			{
				ConvertColorsFromRGB8(PixelBytes);
			}
			else if (ColorType == EPngColorType.ColorAlpha)
			{
				ConvertColorsFromRGB8Alpha8(PixelBytes);
			}

			IntPtr Pointer = Marshal.AllocHGlobal(PixelBytes.Length);
			Marshal.Copy(PixelBytes, 0, Pointer, PixelBytes.Length);

			return Pointer;
		}

		/// <summary>
		/// Frees memory obtained from LockBits. A zero pointer is rejected before FreeHGlobal is
		/// called.
		/// </summary>
		public override void UnlockBits(nint InPointer)
		{
			if (InPointer == IntPtr.Zero)
			{
				throw new ArgumentException(nameof(InPointer));
			}

            Marshal.FreeHGlobal(InPointer);
		}

		public override void Save(Stream InStream)
		{
			// Rebuilding drops every chunk other than the header and end chunk, including palette
			// and unknown chunks read by the importer.
			if (_ChunksChanged)
			{
				_DataChunks.Clear();
				_DataChunks.Add(EncodeScanLines());

				_Chunks.Clear();
				_Chunks.Add(_HeaderChunk);
				_Chunks.Add(_DataChunks[0]);
				_Chunks.Add(_EndChunk);

				_ChunksChanged = false;
			}

			// Disposing the BinaryWriter also closes InStream, so the stream cannot be used after
			// Save returns.
			using (var Writer = new BinaryWriter(InStream))
			{
				Writer.Write(HeaderBytes);

				foreach (var Chunk in _Chunks)
				{
					Chunk.WriteTo(Writer);
				}
			}
		}

		public override void FlipHorizontally()
		{
			throw new NotSupportedException();
		}

		public override void FlipVertically()
		{
			// Only the row order changes. The marked change makes the next Save encode the new
			// order.
			_ScanLines.Reverse();
			_ChunksChanged = true;
		}

		protected override void Dispose(bool InDisposing)
		{
			if (!InDisposing)
			{
				return;
			}

			// Each scan line is a MemoryStream and is disposed with the image.
			foreach (var Line in _ScanLines)
			{
				Line.Dispose();
			}
		}

        //----------------------------------

        private List<PngDataChunk> GetDataChunks()
        {
            return _Chunks.OfType<PngDataChunk>().ToList();
        }

        /// <summary>
        /// Rebuilds the rows from the joined IDAT payloads. Before decompressing, it skips the
        /// two-byte stream header, plus four more bytes when bit 5 of the second byte is set.
        /// </summary>
        private List<PngScanLine> GetScanLines()
		{
			using (var CompressedStream = new MemoryStream())
			{
				foreach (var Chunk in _DataChunks)
				{
					CompressedStream.Write(Chunk.Data, 0, Chunk.Data.Length);
				}

				CompressedStream.Position = 0;
				CompressedStream.ReadByte();
				int Flags = CompressedStream.ReadByte();

                if ((Flags & (1 << 5)) != 0)
                {
                    CompressedStream.Read(new byte[4], 0, 4);
                }

                using (var Stream = new MemoryStream())
                {
                    Zip.Decompress(CompressedStream, Stream, false);

                    List<PngScanLine> Lines = new List<PngScanLine>();

                    Stream.Position = 0;
                    while (Stream.Position < Stream.Length)
                    {
                        // Data for more rows than the header's Height is treated as a bad format.
                        if (Lines.Count >= Height)
                        {
                            throw new PngBadFormatException();
                        }

                        // Each row starts with one filter-type byte, followed by _Stride bytes of
                        // filtered data.
                        var Filter = (EPngFilterType)Stream.ReadByte();
                        var Line = new PngScanLine();

                        // A final row shorter than _Stride is rejected instead of being padded.
                        if (Stream.Position + _Stride > Stream.Length)
                        {
                            throw new PngBadFormatException();
                        }

                        byte[] Buffer = new byte[_Stride];
                        Stream.Read(Buffer, 0, Buffer.Length);

                        // The previous row is already unfiltered, which Up, Average and Paeth
                        // require. For the first row it is null and is read as zeros.
                        var PreviousLine = Lines.Count > 0 ? Lines[Lines.Count - 1] : null;

                        // None, and any byte value outside the four listed filters, leaves the
                        // buffer unchanged.
                        switch (Filter)
                        {
                            case EPngFilterType.Sub:
                                UnfilterSub(Buffer, Line);
                                break;
                            case EPngFilterType.Up:
                                UnfilterUp(Buffer, PreviousLine);
                                break;
                            case EPngFilterType.Average:
                                UnfilterAverage(Buffer, Line, PreviousLine);
                                break;
                            case EPngFilterType.Paeth:
                                UnfilterPaeth(Buffer, Line, PreviousLine);
                                break;
                        }

                        Line.Write(Buffer, 0, Buffer.Length);
                        Lines.Add(Line);
                    }

                    return Lines;
                }
            }
        }

		/// <summary>
		/// Copies Width * Height * 4 bytes and slices them into rows of _Stride bytes. With
		/// ColorAlpha that is Width * 4, so exactly Height rows result.
		/// </summary>
		private List<PngScanLine> GetScanLines(nint InBitmapDataPtr)
		{
			List<PngScanLine> Lines = new List<PngScanLine>();
			byte[] Pixels = new byte[Width * Height * 4];

			Marshal.Copy(InBitmapDataPtr, Pixels, 0, Pixels.Length);

			int Position = 0;
			while (Position < Pixels.Length)
			{
				var Line = new PngScanLine();
				Line.Write(Pixels, Position, _Stride);
				Lines.Add(Line);
				Position += _Stride;
			}

			return Lines;
		}

		/// <summary>
		/// Each row is written with a None filter byte followed by its raw bytes, for example 2
		/// rows of a 2-pixel RGBA image give 2 * (1 + 8) = 18 bytes. PngDataChunk compresses them
		/// when written.
		/// </summary>
		private PngDataChunk EncodeScanLines()
		{
			using (var SourceStream = new MemoryStream())
			{
				using (var SourceWriter = new BinaryWriter(SourceStream))
				{
					foreach (var Line in _ScanLines)
					{
						Line.Position = 0;
						SourceWriter.Write((byte)EPngFilterType.None);
						Line.CopyTo(SourceWriter.BaseStream);
					}

					SourceStream.Position = 0;
					byte[] Buffer = new byte[SourceStream.Length];
					SourceStream.Read(Buffer, 0, (int)SourceStream.Length);

					return new PngDataChunk(Buffer);
				}
			}
		}

		/// <summary>
		/// Adds the already-reconstructed byte one pixel to the left, and byte addition wraps
		/// modulo 256. With 3-byte pixels, [10,20,30,5,5,5] becomes [10,20,30,15,25,35].
		/// </summary>
		private void UnfilterSub(byte[] InBuffer, PngScanLine InLine)
		{
			int BytesPerPixel = Math.Max(1, _PixelSize);

			for (int X = 0; X < InBuffer.Length; X++)
			{
				InBuffer[X] += (byte)GetByteAtPosition(InBuffer, X - BytesPerPixel);
			}
		}

		/// <summary>
		/// Adds the byte at the same position in the previous row. The first row stays as read.
		/// </summary>
		private void UnfilterUp(byte[] InBuffer, PngScanLine InPreviousLine)
		{
			if (InPreviousLine == null)
			{
				return;
			}

			for (int X = 0; X < InBuffer.Length; X++)
			{
				InBuffer[X] += (byte)GetByteAtPosition(InPreviousLine, X);
			}
		}

		/// <summary>
		/// Adds the floor of the average of left and up, for example left 200 and up 101 give (301
		/// &gt;&gt; 1) = 150.
		/// </summary>
		private void UnfilterAverage(byte[] InBuffer, PngScanLine InLine, PngScanLine InPreviousLine)
		{
			int BytesPerPixel = Math.Max(1, _PixelSize);

			for (int X = 0; X < InBuffer.Length; X++)
			{
				InBuffer[X] += (byte)((GetByteAtPosition(InBuffer, X - BytesPerPixel) + GetByteAtPosition(InPreviousLine, X)) >> 1);
			}
		}

		/// <summary>
		/// Predicts left + up - upLeft and adds whichever neighbour is closest to that prediction,
		/// with ties preferring left, then up. For left 10, up 20, upLeft 15 the prediction is 15,
		/// the distances are 5, 5 and 0, and upLeft is chosen.
		/// </summary>
		private void UnfilterPaeth(byte[] InBuffer, PngScanLine InLine, PngScanLine InPreviousLine)
		{
			int BytesPerPixel = Math.Max(1, _PixelSize);

			for (int X = 0; X < InBuffer.Length; X++)
			{
				int Left = GetByteAtPosition(InBuffer, X - BytesPerPixel), Up = GetByteAtPosition(InPreviousLine, X), UpLeft = GetByteAtPosition(InPreviousLine, X - BytesPerPixel);

				int Estimate = Left + Up - UpLeft;
                int LeftEstimate = Math.Abs(Estimate - Left);
                int UpEstimate = Math.Abs(Estimate - Up);
                int UpLeftEstimate = Math.Abs(Estimate - UpLeft);

                int Byte = UpLeft;

                if (LeftEstimate <= UpEstimate && LeftEstimate <= UpLeftEstimate)
                {
                    Byte = Left;
                }
                else if (UpEstimate <= UpLeftEstimate)
                {
                    Byte = Up;
                }

                InBuffer[X] += (byte)Byte;
            }
		}

        //----------------------------------

        private void ConvertColorsFromRGB8(byte[] InColorBytes)
		{
			int Index = 0;

			foreach (PngScanLine Line in _ScanLines)
			{
				Line.Position = 0;
				while (Line.Position < Line.Length)
				{
					InColorBytes[Index] = (byte)Line.ReadByte();
					InColorBytes[Index + 1] = (byte)Line.ReadByte();
					InColorBytes[Index + 2] = (byte)Line.ReadByte();
					InColorBytes[Index + 3] = 255;

					Index += 4;
				}
			}
		}

		/// <summary>
		/// RGBA rows already match the output layout, so each row is copied as a whole _Stride
		/// block.
		/// </summary>
		private void ConvertColorsFromRGB8Alpha8(byte[] InColorBytes)
		{
			int Index = 0;

			foreach (PngScanLine Line in _ScanLines)
			{
				Line.Position = 0;
				Line.Read(InColorBytes, Index, _Stride);
				Index += _Stride;
			}
		}

        /// <summary>
        /// Only colour types 2 and 6 are accepted, and PngHeaderChunk already rejects any other
        /// value.
        /// </summary>
        private int GetNumChannelsPerPixel()
        {
            byte ColorType = _HeaderChunk.ColorType;
            switch (ColorType)
            {
                case (byte)EPngColorType.Color:
                    return 3;
                case (byte)EPngColorType.ColorAlpha:
                    return 4;
                default:
                    throw new PngBadFormatException();
            }
        }

		//----------------------------------

		private int GetByteAtPosition(byte[] InBuffer, int InPosition)
		{
			if (InPosition < 0)
			{
				return 0;
			}

			return InBuffer[InPosition];
		}

		/// <summary>
		/// A null line or a negative position counts as 0. Otherwise the line's stream position is
		/// moved to InPosition before reading.
		/// </summary>
		private int GetByteAtPosition(PngScanLine InScanLine, int InPosition)
		{
			if (InScanLine == null || InPosition < 0)
			{
				return 0;
			}

			InScanLine.Position = InPosition;

			return InScanLine.ReadByte();
		}
	}
}
