/*
 * Base class of every map chunk: a chunk is written as a 4-byte payload length, the identifier and
 * then the payload bytes the subclass provides from GetDataStream.
 */
using System;
using System.IO;

namespace Cuby
{
    public abstract class MapChunk
    {
        /// <summary>
        /// 8 bytes: the Int32 length plus the 4-byte identifier, the smallest possible chunk.
        /// </summary>
        public const byte MIN_SIZE = sizeof(int) + IDENTIFIER_SIZE;
        public const byte IDENTIFIER_SIZE = 4;

        public string Identifier { get; private set; }

        public void WriteTo(BinaryWriter InWriter)
        {
            // The stream is disposed after copying; a null stream writes nothing at all, not even
            // a header.
            using (Stream dataStream = GetDataStream())
            {
                if (dataStream != null)
                {
                    // Rewound because subclasses return the stream positioned after their writes.
                    dataStream.Position = 0;

                    // The length covers only the payload, which is what ParseBasicChunk reads
                    // back; a header chunk writes 16 here.
                    InWriter.Write((Int32)dataStream.Length);
                    InWriter.Write(Identifier.ToCharArray());

                    dataStream.CopyTo(InWriter.BaseStream);
                }
            }
        }

        protected abstract Stream GetDataStream();

        protected MapChunk(string InIdentifier)
        {
            Identifier = InIdentifier;
        }
    }
}
