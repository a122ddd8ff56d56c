using System;
using System.Collections.Generic;

namespace dalbeVia.Core
{
    /// <summary>
    /// Provides Maps for fast and convenient access to Enums.
    /// </summary>
    public static class EnumMapper
    {
        private static readonly Dictionary<Type, Dictionary<string, int>> StringsToEnums = new Dictionary<Type, Dictionary<string, int>>();
        private static readonly string[] FlagSplit = new string[] { ", " };

        /// <summary>
        /// Maps a string or flag string to an enum value of the type T.
        /// </summary>
        /// <typeparam name="T">Any Enum</typeparam>
        /// <param name="InValue">String or Flag String.</param>
        public static T Get<T>(object InValue) where T : struct, IConvertible
        {
            if (InValue == null)
            {
                throw new ArgumentNullException(nameof(InValue));
            }

            // The name-to-value map is built on the first call for each enum type, then reused.
            if (!StringsToEnums.TryGetValue(typeof(T), out Dictionary<string, int> Enums))
            {
                Array InEnums = Enum.GetValues(typeof(T));
                Enums = new Dictionary<string, int>();

                foreach (object InEnum in InEnums)
                {
                    string s = InEnum.ToString();
                    // Aliased members share one value and therefore one ToString name, so only the
                    // first is added.
                    if (!Enums.ContainsKey(s))
                    {
                        // The unboxing cast requires an int-backed enum. Other underlying types
                        // throw InvalidCastException.
                        Enums.Add(s, (int)InEnum);
                    }
                }

                StringsToEnums.Add(typeof(T), Enums);
            }

            // Splits the "A, B" text of a flags value and adds the matching values. Unknown names
            // are skipped, so "Read, Nope" gives Read's value and text with no match gives 0.
            string[] InStrings = InValue.ToString().Split(FlagSplit, StringSplitOptions.RemoveEmptyEntries);
            int InValue2 = 0;

            foreach (string InString in InStrings)
            {
                if (Enums.TryGetValue(InString, out int Value))
                {
                    InValue2 += Value;
                }
            }

            return (T)(object)InValue2;
        }
    }
}
