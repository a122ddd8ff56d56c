/*
 * Wraps the Unicode ExtractIconExW export through a delegate field, so icon handles can be read
 * out of an executable, library or icon file.
 */
using System;
using System.Runtime.InteropServices;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.Shell32
{
    public static class Shell32
    {
        public const string LIB_SHELL = "Shell32.dll";

        /// <summary>
        /// Fills up to InIcons entries of each array and returns the number extracted. With
        /// InIconIndex -1 and both arrays null, it returns the file's icon count instead.
        /// </summary>
        public static uint ExtractIconExW(string InFileName, int InIconIndex, IntPtr[] OutIconLarge, IntPtr[] OutIconSmall, uint InIcons)
            => Methods.ExtractIconExW(InFileName, InIconIndex, OutIconLarge, OutIconSmall, InIcons);

        public abstract class Methods : LibraryMethodCollection
        {
            [Library(LIB_SHELL)]
            internal static ExtractIconExW_Delegate ExtractIconExW;
            
            protected Methods()
                : base()
            { }

            internal delegate uint ExtractIconExW_Delegate([MarshalAs(UnmanagedType.LPTStr)] string InFileName, int InIconIndex, IntPtr[] OutIconLarge, IntPtr[] OutIconSmall, uint InIcons);
        }
    }
}
