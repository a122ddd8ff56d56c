/*
 * IDAT chunk holding raw block data, each entry written as an Int32 byte count followed by that
 * many bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public class MapDataChunk : MapChunk
    {
        public const string IDENTIFIER = "IDAT";

        public List<MapBlockData> DataList { get; private set; }

        public MapDataChunk(List<MapBlockData> InDataList) : base(IDENTIFIER)
        {
            if (InDataList == null) throw new ArgumentNullException("InDataList");

            DataList = InDataList;
        }

        protected override Stream GetDataStream()
        {
            MemoryStream dataStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(dataStream);

            foreach (var data in DataList)
            {
                // A 3-byte entry is written as 4 bytes of length then 3 bytes, 7 in all.
                writer.Write(data.Data.Length);
                writer.Write(data.Data);
            }
            // Returned positioned at its end; WriteTo rewinds it.
            return dataStream;
        }
    }
}
