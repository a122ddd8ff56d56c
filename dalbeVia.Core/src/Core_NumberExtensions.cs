using System;

namespace dalbeVia.Core
{
    public static class Core_NumberExtensions
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        public static string ToSizeText(this int InBytes, int InDecimals = 2, bool InSpace = true) => ToSizeText((long)InBytes, InDecimals, InSpace);

        /// <summary>
        /// A byte count in the largest unit that keeps the number at 1 or more, steps of 1024,
        /// e.g. 1536 gives "1.5 KB" ("1.5KB" without the space).
        /// </summary>
        public static string ToSizeText(this long InBytes, int InDecimals = 2, bool InSpace = true)
        {
            double Value = InBytes;
            int Unit = 0;
            while (Math.Abs(Value) >= 1024 && Unit < SizeUnits.Length - 1)
            {
                Value /= 1024;
                Unit++;
            }
            return Math.Round(Value, InDecimals).ToString(AppManager.CI) + (InSpace ? " " : string.Empty) + SizeUnits[Unit];
        }
    }
}
