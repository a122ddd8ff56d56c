/*
 * Streams a file from disk into SHA-512 and closes it afterward, even if hashing throws.
 */
using System.IO;
using System.Security.Cryptography;

namespace dalbeVia.Core
{
    public static class Hashing
    {
        public static byte[] SHA512_File(string InFileName)
        {
            using (FileStream Stream = File.OpenRead(InFileName))
            {
                return SHA512.HashData(Stream);
            }
        }
    }
}
