/*
 * Reads and writes 32- and 16-bit integers in big-endian byte order by reversing the bytes
 * BitConverter produces or consumes.
 */
using System;
using System.IO;
using System.Text;

namespace dalbeVia.Core
{
    public static class Core_BinaryReaderExtensions
    {
        /// <summary>
        /// Example: bytes 00 00 01 02 are reversed to 02 01 00 00, which BitConverter on a
        /// little-endian host reads as 258; with fewer than four bytes left BitConverter throws
        /// ArgumentException.
        /// </summary>
        public static int ReadBigEndianInt32(this BinaryReader InReader)
        {
            byte[] Data = InReader.ReadBytes(4);
            Array.Reverse(Data);
            return BitConverter.ToInt32(Data, 0);
        }
        public static short ReadBigEndianInt16(this BinaryReader InReader)
        {
            byte[] Data = InReader.ReadBytes(2);
            Array.Reverse(Data);
            return BitConverter.ToInt16(Data, 0);
        }

        public static void WriteBigEndianInt32(this BinaryWriter InWriter, int InNum)
        {
            byte[] Data = BitConverter.GetBytes(InNum);
            Array.Reverse(Data);
            InWriter.Write(Data);
        }
        public static void WriteBigEndianInt16(this BinaryWriter InWriter, short InNum)
        {
            byte[] Data = BitConverter.GetBytes(InNum);
            Array.Reverse(Data);
            InWriter.Write(Data);
        }
    }
}
