/*
 * Computes an Adler-32 checksum through the HashAlgorithm pipeline. Initialize resets the two
 * running sums, HashCore folds each byte into them modulo 65521, and HashFinal puts B in the high
 * half and A in the low half.
 */
using System.Security.Cryptography;

namespace dalbeVia.Core
{
    /// <summary>
    /// Adler-32 as the zlib trailer uses it; the hash is the four bytes big-endian.
    /// </summary>
    public class Adler32 : HashAlgorithm
    {
        private const uint MOD_ADLER = 65521;
        private uint _A;
        private uint _B;

        public Adler32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            _A = 1;
            _B = 0;
        }

        protected override void HashCore(byte[] InArray, int InStart, int InSize)
        {
            for (int i = InStart; i < InStart + InSize; i++)
            {
                _A = (_A + InArray[i]) % MOD_ADLER;
                _B = (_B + _A) % MOD_ADLER;
            }
        }

        protected override byte[] HashFinal()
        {
            // For the single byte "a" (97), A becomes 98 and B becomes 98, so Value is 0x00620062.
            uint Value = (_B << 16) | _A;
            return new[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
        }
    }
}
