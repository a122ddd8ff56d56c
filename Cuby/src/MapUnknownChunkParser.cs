/*
 * Catch-all parser that accepts any identifier and consumes the chunk's header and payload so
 * loading can continue, keeping only the identifier.
 */
using System;
using System.IO;

namespace Cuby
{
    public class MapUnknownChunkParser : MapChunkParser
    {
        protected override string Identifier
        {
            get
            {
                return String.Empty;
            }
        }

        public override MapChunk Parse(Map InMap, BinaryReader InReader)
        {
            Int32 length;
            string identifier;
            byte[] data;

            ParseBasicChunk(InReader, out length, out identifier, out data);

            return new MapUnknownChunk(identifier);
        }

        /// <summary>
        /// Overridden because the base check rejects this parser's empty Identifier.
        /// </summary>
        public override bool CanParse(string InIdentifier)
        {
            return true;
        }
    }
}
