/*
 * Reads an IHDR payload field by field and builds a MapHeaderChunk; because that constructor
 * checks the values, a bad header fails the load with ArgumentOutOfRangeException, not
 * MapBadFormatException.
 */
using System;
using System.IO;

namespace Cuby
{
    public class MapHeaderChunkParser : MapChunkParser
    {
        protected override string Identifier
        {
            get
            {
                return MapHeaderChunk.IDENTIFIER;
            }
        }

        public override MapChunk Parse(Map InMap, BinaryReader InReader)
        {
            int length;
            string identifier;
            byte[] data;

            ParseBasicChunk(InReader, out length, out identifier, out data);

            using (MemoryStream dataStream = new MemoryStream(data))
            {
                using (BinaryReader dataReader = new BinaryReader(dataStream))
                {
                    // Fields are read in the order MapHeaderChunk writes them; payload bytes after
                    // the 16th are ignored.
                    UInt32 revision = dataReader.ReadUInt32();
                    UInt32 blockSize = dataReader.ReadUInt32();
                    UInt16 sizeX = dataReader.ReadUInt16();
                    UInt16 sizeY = dataReader.ReadUInt16();
                    UInt16 sizeZ = dataReader.ReadUInt16();

                    return new MapHeaderChunk(revision, blockSize, sizeX, sizeY, sizeZ);
                }
            }
        }
    }
}
