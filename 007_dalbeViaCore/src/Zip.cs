using System.IO;
using System.IO.Compression;

namespace dalbeVia.Core
{
    /// <summary>
    /// Deflate compression from the current position of the source to the destination. With
    /// InZlibFraming the data has a zlib header and Adler-32 trailer, else it is raw deflate.
    /// Both streams stay open.
    /// </summary>
    public static class Zip
    {
        public static void Compress(Stream InSource, Stream InDestination, bool InZlibFraming = true)
        {
            using (Stream Deflater = InZlibFraming
                ? new ZLibStream(InDestination, CompressionLevel.Optimal, true)
                : new DeflateStream(InDestination, CompressionLevel.Optimal, true))
            {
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
