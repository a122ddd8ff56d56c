/*
 * Wraps two libXi calls through delegate fields and adds helpers for the byte-array event masks
 * that XISelectEvents reads. In these masks, event number n is bit n mod 8 of byte n / 8.
 */
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.Graphics.Platform.XInput
{
    public static class XInput
    {
        public const string LIB_XINPUT = "libXi.so.6";
        public const string EXTENSION_NAME = "XInputExtension";

        public const int ALL_DEVICES = 0;
        public const int ALL_MASTER_DEVICES = 1;

        public static int QueryVersion(XDisplay InDisplay, ref int InOutMajor, ref int InOutMinor)
            => Methods.XIQueryVersion(InDisplay, ref InOutMajor, ref InOutMinor);

        /// <summary>
        /// The native mask count is the array length, so a null array throws before the call.
        /// </summary>
        public static int SelectEvents(XDisplay InDisplay, XWindow InWindow, XIEventMask[] InMasks)
            => Methods.XISelectEvents(InDisplay, InWindow, InMasks, InMasks.Length);

        /// <summary>
        /// Gives the bytes needed to hold the event's bit: events 0 to 7 need 1 byte, event 8 needs
        /// 2, and event 17 needs 3.
        /// </summary>
        public static int MaskLen(EXIEventType InEvent)
            => ((int)InEvent >> 3) + 1;

        /// <summary>
        /// For event 10 this tests bit 0x04 of byte 1.
        /// </summary>
        public static bool MaskIsSet(nint InPtr, int InEvent)
            => (Marshal.ReadByte(InPtr, InEvent >> 3) & (1 << (InEvent & 7))) > 0;

        /// <summary>
        /// ORs the bit in so earlier bits survive. The buffer must already be zeroed and at least
        /// MaskLen bytes long, and event 10 sets 0x04 in byte 1.
        /// </summary>
        public static void SetMask(nint InPtr, EXIEventType InEvent)
        {
            int offset = (int)InEvent >> 3;
            Marshal.WriteByte(InPtr, offset, (byte)(Marshal.ReadByte(InPtr, offset) | (1 << ((int)InEvent & 7))));
        }

        #region Library Methods
        public abstract class Methods : LibraryMethodCollection
        {
            [Library(LIB_XINPUT)]
            internal static XIQueryVersionDelegate XIQueryVersion;
            [Library(LIB_XINPUT)]
            internal static XISelectEventsDelegate XISelectEvents;

            protected Methods()
                : base()
            { }

            internal delegate int XIQueryVersionDelegate(nint InDisplay, ref int InOutMajor, ref int InOutMinor);
            internal delegate int XISelectEventsDelegate(nint InDisplay, nint InWindow, XIEventMask[] InMasks, int InNumMasks);
        }
        #endregion
    }
}
