/*
 * Base for the parsers MapImporter tries on each chunk. PeekIdentifier looks ahead at the next
 * identifier without consuming it, CanParse matches it against the parser's own Identifier, and
 * ParseBasicChunk reads the shared length and identifier header plus the payload for Parse to
 * decode.
 */
using System;
using System.IO;
using System.Text;

namespace Cuby
{
    public abstract class MapChunkParser
    {
        protected abstract string Identifier { get; }

        static public string PeekIdentifier(BinaryReader InReader)
        {
            if (InReader == null) throw new ArgumentNullException("InReader");

            // Reads 8 bytes and steps back, so the stream ends where it started; the identifier is
            // bytes 4 to 7, after the length.
            byte[] peekData = InReader.ReadBytes(MapChunk.MIN_SIZE);
            InReader.BaseStream.Position -= MapChunk.MIN_SIZE;

            return Encoding.Default.GetString(peekData, MapChunk.IDENTIFIER_SIZE, MapChunk.IDENTIFIER_SIZE);
        }

        public abstract MapChunk Parse(Map InMap, BinaryReader InReader);

        public virtual bool CanParse(string InIdentifier)
        {
            // An empty Identifier never matches; the unknown-chunk parser overrides this method
            // instead.
            return !String.IsNullOrEmpty(Identifier) && InIdentifier == Identifier;
        }

        protected void ParseBasicChunk(BinaryReader InReader, out Int32 OutLength, out string OutIdentifier, out byte[] OutData)
        {
            OutLength = InReader.ReadInt32();
            OutIdentifier = Encoding.Default.GetString(InReader.ReadBytes(MapChunk.IDENTIFIER_SIZE));

            // The length is checked against the bytes left in the whole stream, so a negative or
            // oversized length is rejected before the payload is read.
            long remaining = InReader.BaseStream.Length - InReader.BaseStream.Position;
            if (OutLength < 0 || OutLength > remaining)
            {
                throw new MapBadFormatException("Length");
            }

            OutData = InReader.ReadBytes(OutLength);
        }

        protected MapChunkParser()
        {}
    }
}
