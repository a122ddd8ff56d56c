using System.IO;
using System.IO.Compression;

namespace dalbeVia.Core
{
    /// <summary>
    /// Deflate compression of the whole source (callers hand over a stream they have just written)
    /// to the destination; decompression reads from the current position. With InZlibFraming the
    /// data has a zlib header and Adler-32 trailer, else it is raw deflate. Both streams stay open.
    /// </summary>
    public static class Zip
    {
        public static void Compress(Stream InSource, Stream InDestination, bool InZlibFraming = true)
        {
            using (Stream Deflater = InZlibFraming
                ? new ZLibStream(InDestination, CompressionLevel.Optimal, true)
                : new DeflateStream(InDestination, CompressionLevel.Optimal, true))
            {
                InSource.Position = 0;
                InSource.CopyTo(Deflater);
            }
        }

        public static void Decompress(Stream InSource, Stream InDestination, bool InZlibFraming = true)
        {
            using (Stream Inflater = InZlibFraming
                ? new ZLibStream(InSource, CompressionMode.Decompress, true)
                : new DeflateStream(InSource, CompressionMode.Decompress, true))
            {
                Inflater.CopyTo(InDestination);
            }
        }
    }
}
