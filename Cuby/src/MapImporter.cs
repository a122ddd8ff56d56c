/*
 * Loads a Map from a stream as a sequence of chunks. For each chunk it peeks the identifier,
 * passes the stream to the first registered parser whose CanParse accepts it, and adds the parsed
 * chunk to the map. Parsers receive the partly built map, so a later chunk can read one loaded
 * earlier.
 */
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
    public sealed class MapImporter
    {
        /// <summary>
        /// Tried in registration order, so the first parser that accepts an identifier wins.
        /// </summary>
        private readonly List<MapChunkParser> _Parsers;

        public MapImporter(
            MapHeaderChunkParser InHeaderParser,
            MapTypesChunkParser InTypesParser,
            MapDataChunkParser InDataParser,
            MapBlockChunkParser InBlockParser,
            MapUnknownChunkParser InUnknownParser)
        {
            _Parsers = new List<MapChunkParser>();

            // Null parsers are skipped; the catch-all unknown parser is added last so it only
            // receives identifiers the others reject.
            if (InHeaderParser != null) _Parsers.Add(InHeaderParser);
            if (InTypesParser != null) _Parsers.Add(InTypesParser);
            if (InDataParser != null) _Parsers.Add(InDataParser);
            if (InBlockParser != null) _Parsers.Add(InBlockParser);
            if (InUnknownParser != null) _Parsers.Add(InUnknownParser);
        }

        public Map Load(Stream InData)
        {
            if (InData == null) throw new System.ArgumentNullException("InData");

            Map map = new Map();

            // Disposing the BinaryReader also closes InData.
            using (BinaryReader reader = new BinaryReader(InData))
            {
                long bytesToRead;
                while((bytesToRead = reader.BaseStream.Length - reader.BaseStream.Position) > 0)
                {
                    // Fewer than 8 remaining bytes cannot hold a chunk header, so trailing bytes
                    // fail the load.
                    if(bytesToRead < MapChunk.MIN_SIZE)
                    {
                        throw new MapBadFormatException("BytesToRead");
                    }

                    string identifier = MapChunkParser.PeekIdentifier(reader);

                    // Find suitable chunk parser
                    foreach (var parser in _Parsers)
                    {
                        if (parser.CanParse(identifier))
                        {
                            var chunk = parser.Parse(map, reader);
                            // A null chunk is not added, but the parser has already consumed its
                            // bytes.
                            if (chunk == null)
                            {
                                break;
                            }
                            map.Chunks.Add(chunk);
                            break;
                        }
                    }
                }
            }
            return map;
        }
    }
}
