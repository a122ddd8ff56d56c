/*
 * IHDR chunk with the map's revision, block size and three dimensions, written as two UInt32 then
 * three UInt16 values, 16 bytes in all, in the order MapHeaderChunkParser reads them.
 */
using System;
using System.IO;

namespace Cuby
{
    public class MapHeaderChunk : MapChunk
    {
        public const string IDENTIFIER = "IHDR";

        public UInt32 Revision { get; private set; }
        public UInt32 BlockSize { get; private set; }

        public UInt16 SizeX { get; private set; }
        public UInt16 SizeY { get; private set; }
        public UInt16 SizeZ { get; private set; }

        public MapHeaderChunk(UInt32 InRevision, UInt32 InBlockSize, UInt16 InSizeX, UInt16 InSizeY, UInt16 InSizeZ) : base(IDENTIFIER)
        {
            // Revision 0 is rejected and each size must lie between CubyWorld.MIN_SIZE and
            // MAX_SIZE; BlockSize is not range-checked.
            if (InRevision == 0) throw new ArgumentOutOfRangeException("InRevision");

            if (InSizeX < CubyWorld.MIN_SIZE || InSizeX > CubyWorld.MAX_SIZE) throw new ArgumentOutOfRangeException("InSizeX");
            if (InSizeY < CubyWorld.MIN_SIZE || InSizeY > CubyWorld.MAX_SIZE) throw new ArgumentOutOfRangeException("InSizeY");
            if (InSizeZ < CubyWorld.MIN_SIZE || InSizeZ > CubyWorld.MAX_SIZE) throw new ArgumentOutOfRangeException("InSizeZ");

            Revision = InRevision;
            BlockSize = InBlockSize;

            SizeX = InSizeX;
            SizeY = InSizeY;
            SizeZ = InSizeZ;
        }

        protected override Stream GetDataStream()
        {
            MemoryStream dataStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(dataStream);

            writer.Write(Revision);
            writer.Write(BlockSize);
            writer.Write(SizeX);
            writer.Write(SizeY);
            writer.Write(SizeZ);
            
            return dataStream;
        }
    }
}
