/*
 * Formats bytes as lowercase hex text and compares two byte arrays element by element.
 */
using System;

namespace dalbeVia.Core
{
    public static class Core_ByteArrayExtensions
    {
        public static string ToHexText(this byte[] InBytes)
        {
            return ToHexText(InBytes, 0, InBytes.Length);
        }
        public static string ToHexText(this byte[] InBytes, int InStart)
        {
            return ToHexText(InBytes, InStart, InBytes.Length - InStart);
        }
        /// <summary>
        /// Each byte becomes two characters, high nibble first. The start must lie inside the
        /// array, so a zero-length array is rejected even with a count of zero.
        /// </summary>
        public static string ToHexText(this byte[] InBytes, int InStart, int InCount)
        {
            if (InBytes == null)
            {
                throw new ArgumentNullException(nameof(InBytes));
            }
            if (InStart < 0 || InStart >= InBytes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(InStart));
            }
            if (InCount < 0 || InStart + InCount > InBytes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(InCount));
            }

            //https://stackoverflow.com/questions/311165/how-do-you-convert-a-byte-array-to-a-hexadecimal-string-and-vice-versa
            char[] bytesAsHexan = new char[InCount * 2];
            for (int i = InStart, ix = InStart + InCount; i < ix; ++i)
            {
                // Branch-free digit choice: (b - 10) >> 31 is -1 for b below 10 and 0 otherwise,
                // so -39 applies only to digits. For b = 12 the char is 87 + 12 = 99, 'c'; for b =
                // 3 it is 87 + 3 - 39 = 51, '3'.
                int b = InBytes[i] >> 4;
                bytesAsHexan[(i - InStart) * 2] = (char)(87 + b + (((b - 10) >> 31) & -39));

                b = InBytes[i] & 0xF;
                bytesAsHexan[(i - InStart) * 2 + 1] = (char)(87 + b + (((b - 10) >> 31) & -39));
            }
            return new string(bytesAsHexan);
        }
        /// <summary>
        /// Both arrays must be non-null; arrays of different length are unequal, otherwise it
        /// returns false at the first differing byte.
        /// </summary>
        public static bool ElementsEquals(this byte[] InBytes, byte[] InOtherBytes)
        {
            if (InBytes == null)
            {
                throw new ArgumentNullException(nameof(InBytes));
            }
            if (InOtherBytes == null)
            {
                throw new ArgumentNullException(nameof(InOtherBytes));
            }

            if (InOtherBytes.Length != InBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < InBytes.Length; i++)
            {
                if (InOtherBytes[i] != InBytes[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
