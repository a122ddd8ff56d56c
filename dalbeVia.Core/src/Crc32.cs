/*
 * Computes a reflected CRC-32 through the HashAlgorithm pipeline, using a 256-entry lookup table
 * built once when the type initializes. Initialize sets the register to all ones, HashCore
 * consumes one byte per table lookup, and HashFinal inverts the register and emits it big-endian.
 */
using System.Security.Cryptography;

namespace dalbeVia.Core
{
    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320) as PNG chunks use it; the hash is the four bytes big-endian.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();
        private uint _Crc;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize() => _Crc = 0xFFFFFFFF;

        protected override void HashCore(byte[] InArray, int InStart, int InSize)
        {
            for (int i = InStart; i < InStart + InSize; i++)
                _Crc = Table[(_Crc ^ InArray[i]) & 0xFF] ^ (_Crc >> 8);
        }

        protected override byte[] HashFinal()
        {
            uint Value = _Crc ^ 0xFFFFFFFF;
            return new[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
        }

        private static uint[] CreateTable()
        {
            uint[] NewTable = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                NewTable[n] = c;
            }
            return NewTable;
        }
    }
}
