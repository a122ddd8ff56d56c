/*
 * Reads ITYP entries in order until the payload is used up; each type's position in the list
 * becomes the index that block entries refer to.
 */
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public class MapTypesChunkParser : MapChunkParser
    {
        protected override string Identifier
        {
            get
            {
                return MapTypesChunk.IDENTIFIER;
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
                    List<MapBlockType> typeList = new List<MapBlockType>();
                    while (dataStream.Position < length)
                    {
                        // ReadString expects a length-prefixed string, followed by a 4-byte
                        // revision and a 1-byte data flag.
                        typeList.Add(new MapBlockType
                        {
                            Identifier = dataReader.ReadString(),
                            Revision = dataReader.ReadUInt32(),
                            HasData = dataReader.ReadBoolean()
                        });
                    }
                    return new MapTypesChunk(typeList);
                }
            }
        }
    }
}
