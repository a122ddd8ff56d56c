/*
 * Reads an IBLK block chunk into a MapBlocksChunk. Each entry is a 2-byte type index and a 4-byte
 * position, followed by a 4-byte data index when the referenced type in the map's types chunk has
 * data, so that chunk must already be set on the map.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public class MapBlockChunkParser : MapChunkParser
    {
        protected override string Identifier
        {
            get
            {
                return "IBLK";
            }
        }

        public override MapChunk Parse(Map InMap, BinaryReader InReader)
        {
            Int32 length;
            string identifier;
            byte[] data;

            ParseBasicChunk(InReader, out length, out identifier, out data);

            // Entries are read from the copied payload only, so reading stops at this chunk's own
            // length.
            using (MemoryStream dataStream = new MemoryStream(data))
            {
                using (BinaryReader dataReader = new BinaryReader(dataStream))
                {
                    List<MapBlock> blockList = new List<MapBlock>();
                    // Entry size depends on its type: 6 bytes, or 10 when the type has data; 16
                    // bytes could be one plain and one data entry.
                    while (dataStream.Position < length)
                    {
                        UInt16 typeIndex = dataReader.ReadUInt16();
                        UInt32 position = dataReader.ReadUInt32();
                        
                        MapTypesChunk typesChunk = InMap.TypesChunk;
                        if (typesChunk == null)
                        {
                            throw new MapBadFormatException("TypesChunk");
                        }

                        // A type index outside TypeList rejects the whole map; with 4 types, index
                        // 4 fails.
                        if (typeIndex >= typesChunk.TypeList.Count)
                        {
                            throw new MapBadFormatException("TypeIndex");
                        }

                        MapBlockType type = InMap.TypesChunk.TypeList[typeIndex];

                        // Types with data get a MapDataBlock so the extra index has a field to go
                        // into.
                        MapBlock block = type.HasData ? (MapBlock)new MapDataBlock() : new MapBlock();

                        block.TypeIndex = typeIndex;
                        block.Position = position;

                        if (type.HasData)
                        {
                            MapDataBlock dataBlock = block as MapDataBlock;
                            if (dataBlock != null)
                            {
                                dataBlock.DataIndex = dataReader.ReadUInt32();
                            }
                        }

                        blockList.Add(block);
                    }
                    return new MapBlocksChunk(blockList);
                }
            }
        }
    }
}
