/*
 * String helpers: culture-dependent conversion to a requested numeric type, slash normalization
 * for file names and directory paths, password-based encryption through SymmetricEncryptor,
 * removal of four-character escape sequences, and invariant float parsing.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace dalbeVia.Core
{
    public static class Core_StringExtensions
    {
        const string PATH_SEPARATOR = "/";

        /// <summary>
        /// Returns the text unchanged for string, the parsed value boxed as the requested type, or
        /// null when parsing fails or the type is not listed (decimal or bool, for example).
        /// TryParse uses the current culture, so whether "1.5" parses as float depends on it.
        /// </summary>
        public static object ToNumber(this string InText, Type InType)
        {
            if (InType == typeof(string))
            {
                return InText;
            }
            else if (InType == typeof(float))
            {
                if (float.TryParse(InText, out float OutNumberF))
                {
                    return OutNumberF;
                }
            }
            else if (InType == typeof(double))
            {
                if (double.TryParse(InText, out double OutNumberD))
                {
                    return OutNumberD;
                }
            }
            else if (InType == typeof(ulong))
            {
                if (ulong.TryParse(InText, out ulong OutNumberUL))
                {
                    return OutNumberUL;
                }
            }
            else if (InType == typeof(uint))
            {
                if (uint.TryParse(InText, out uint OutNumberUI))
                {
                    return OutNumberUI;
                }
            }
            else if (InType == typeof(ushort))
            {
                if (ushort.TryParse(InText, out ushort OutNumberUS))
                {
                    return OutNumberUS;
                }
            }
            else if (InType == typeof(byte))
            {
                if (byte.TryParse(InText, out byte OutNumberB))
                {
                    return OutNumberB;
                }
            }
            else if (InType == typeof(long))
            {
                if (long.TryParse(InText, out long OutNumberL))
                {
                    return OutNumberL;
                }
            }
            else if (InType == typeof(int))
            {
                if (int.TryParse(InText, out int OutNumberI))
                {
                    return OutNumberI;
                }
            }
            else if (InType == typeof(short))
            {
                if (short.TryParse(InText, out short OutNumberS))
                {
                    return OutNumberS;
                }
            }
            else if (InType == typeof(sbyte))
            {
                if (sbyte.TryParse(InText, out sbyte OutNumberSB))
                {
                    return OutNumberSB;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces windows file seperators with forward slashes.
        /// </summary>
        public static string ToFileName(this string InText)
        {
            return InText.Replace(@"\", PATH_SEPARATOR);
        }
        /// <summary>
        /// Replaces windows file seperators with forward slashes and ensures that the path ends with a forward slash.
        /// </summary>
        public static string ToPath(this string InText)
        {
            // Example: @"data\maps" becomes "data/maps/", and an empty string becomes "/".
            InText = InText.Replace(@"\", PATH_SEPARATOR);
            if (!InText.EndsWith(PATH_SEPARATOR))
            {
                return InText + PATH_SEPARATOR;
            }
            return InText;
        }

        /// <summary>
        /// Both directions delegate to SymmetricEncryptor with RijndaelManaged as the algorithm
        /// type.
        /// </summary>
        public static string Encrypt(this string InText, string InPassword)
        {
            return SymmetricEncryptor.Encrypt<RijndaelManaged>(InText, InPassword);
        }
        public static string Decrypt(this string InText, string InPassword)
        {
            return SymmetricEncryptor.Decrypt<RijndaelManaged>(InText, InPassword);
        }
        public static string StripColorCodes(this string InText)
        {
            // Each ESC is removed with the three characters after it, so ESC "[1m" followed by
            // "Hi" leaves "Hi"; with three or fewer after it the text is cut at the ESC. Stepping
            // i back rechecks the character shifted into position i.
            for (int i = 0; i < InText.Length; i++)
            {
                if (InText[i] == '\x001b')
                {
                    if (i + 4 >= InText.Length)
                    {
                        InText = InText.Substring(0, i);
                    }
                    else
                    {
                        InText = InText.Substring(0, i) + InText.Substring(i + 4);
                    }

                    i--;
                }
            }
            return InText;
        }
        /// <summary>
        /// Parses with '.' as decimal separator whatever the thread culture; invalid text throws
        /// FormatException rather than yielding a default.
        /// </summary>
        public static float ToInvariantSingle(this string InText)
        {
            return float.Parse(InText, CultureInfo.InvariantCulture);
        }
    }
}
