/*
 * Forwards GetLastError to a delegate field of the nested Methods class and returns the calling
 * thread's last Win32 error code.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.Kernel32
{
    public static class Kernel32
    {
        public const string LIB_KERNEL = "Kernel32.dll";

        public static int GetLastError()
            => Methods.GetLastError();

        public abstract class Methods : LibraryMethodCollection
        {
            /// <summary>
            /// Stays null until assigned, and invoking it then throws.
            /// </summary>
            [Library(LIB_KERNEL)]
            internal static GetLastErrorDelegate GetLastError;

            protected Methods()
                : base()
            { }

            internal delegate int GetLastErrorDelegate();
        }
    }
}
