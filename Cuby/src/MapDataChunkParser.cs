/*
 * Decodes an IDAT payload back into the list of MapBlockData entries that MapDataChunk writes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public class MapDataChunkParser : MapChunkParser
    {
        protected override string Identifier
        {
            get
            {
                return MapDataChunk.IDENTIFIER;
            }
        }

        public override MapChunk Parse(Map InMap, BinaryReader InReader)
        {
            Int32 length;
            string identifier;
            byte[] data;

            ParseBasicChunk(InReader, out length, out identifier, out data);

            using (MemoryStream dataStream = new MemoryStream(data))
            {
                using (BinaryReader dataReader = new BinaryReader(dataStream))
                {
                    List<MapBlockData> dataList = new List<MapBlockData>();
                    // Each pass reads one Int32 length and that many bytes until the payload is
                    // used up.
                    while (dataStream.Position < length)
                    {
                        Int32 dataLength = dataReader.ReadInt32();
                        // Rejects negative lengths and lengths beyond what is left of this chunk's
                        // payload, so an entry cannot reach past its chunk.
                        if (dataLength < 0 || dataLength > dataStream.Length - dataStream.Position)
                        {
                            throw new MapBadFormatException("DataLength");
                        }
                        byte[] blockData = dataReader.ReadBytes(dataLength);

                        dataList.Add(new MapBlockData { Data = blockData });
                    }
                    return new MapDataChunk(dataList);
                }
            }
        }
    }
}
