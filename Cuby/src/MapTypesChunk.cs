/*
 * ITYP chunk listing the block types; a block's TypeIndex is a position in TypeList, and each type
 * is written as identifier, revision and data flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public class MapTypesChunk : MapChunk
    {
        public const string IDENTIFIER = "ITYP";

        public List<MapBlockType> TypeList { get; private set; }

        public MapTypesChunk(List<MapBlockType> InTypes) : base(IDENTIFIER)
        {
            if (InTypes == null) throw new ArgumentNullException("InTypes");

            TypeList = InTypes;
        }

        protected override Stream GetDataStream()
        {
            MemoryStream dataStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(dataStream);

            foreach (var type in TypeList)
            {
                // Write order must match MapTypesChunkParser's reads: identifier, revision, data
                // flag.
                writer.Write(type.Identifier);
                writer.Write(type.Revision);
                writer.Write(type.HasData);
            }
            return dataStream;
        }
    }
}
