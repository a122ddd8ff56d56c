/*
 * Exposes three GDI exports as static wrappers that forward to delegate fields of the nested
 * Methods class. A field that is still null makes its wrapper throw NullReferenceException. The
 * usual order is ChoosePixelFormat, then SetPixelFormat with its result, then SwapBuffers each
 * frame.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics.Platform.GDI32
{
    public static class GDI32
    {
        public const string LIB_GDI = "GDI32.dll";

        /// <summary>
        /// Returns the index of the closest matching pixel format for the descriptor, or 0 when
        /// none matches.
        /// </summary>
        public static int ChoosePixelFormat(IntPtr InDeviceContext, ref PixelFormatDescriptor InDesc)
            => Methods.ChoosePixelFormat(InDeviceContext, ref InDesc);

        public static bool SetPixelFormat(IntPtr InDeviceContext, int InPixelFormat, ref PixelFormatDescriptor InDesc)
            => Methods.SetPixelFormat(InDeviceContext, InPixelFormat, ref InDesc);

        /// <summary>
        /// Presents the back buffer, and only works once a pixel format has been set on this device
        /// context.
        /// </summary>
        public static bool SwapBuffers(IntPtr InDeviceContext)
            => Methods.SwapBuffers(InDeviceContext);

        public abstract class Methods : LibraryMethodCollection
        {
            [Library(LIB_GDI)]
            internal static ChoosePixelFormatDelegate ChoosePixelFormat;
            [Library(LIB_GDI)]
            internal static SetPixelFormatDelegate SetPixelFormat;
            [Library(LIB_GDI)]
            internal static SwapBuffersDelegate SwapBuffers;

            protected Methods()
                : base()
            { }

            internal delegate int ChoosePixelFormatDelegate(IntPtr InDeviceContext, ref PixelFormatDescriptor InDesc);
            internal delegate bool SetPixelFormatDelegate(IntPtr InDeviceContext, int InPixelFormat, ref PixelFormatDescriptor InDesc);
            internal delegate bool SwapBuffersDelegate(IntPtr InDeviceContext);
        }
    }
}
