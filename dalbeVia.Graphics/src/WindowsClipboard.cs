using System;
using System.Runtime.InteropServices;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.User32;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Uses the Win32 clipboard with CF_UNICODETEXT only; each call opens and closes it, so it is
    /// not held between calls.
    /// </summary>
    internal sealed class WindowsClipboard : Clipboard
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsClipboard"/> class.
        /// </summary>
        public WindowsClipboard()
        {
            if (LibraryManager.Default == null || !LibraryManager.Default.Load<User32.Methods>())
                throw new LibraryException("User32");
        }


        /// <summary>
        /// Gets clipboard text content if present.
        /// </summary>
        /// <returns>Clipboard text.</returns>
        public override String GetText()
        {
            // A null owner window binds the open clipboard to the current task; it fails if
            // another window holds it.
            if (!User32.OpenClipboard(new HWND(IntPtr.Zero)))
                throw new Exception();

            // Null clipboard data gives a null string. The string is copied before CloseClipboard,
            // after which the handle may no longer be valid.
            IntPtr DataHandle = (IntPtr)User32.GetClipboardData(EWindowsClipboardDataFormat.UnicodeText);
            IntPtr DataPtr = DataHandle == IntPtr.Zero ? IntPtr.Zero : GlobalLock(DataHandle);
            String Text = Marshal.PtrToStringUni(DataPtr);
            if (DataPtr != IntPtr.Zero)
                GlobalUnlock(DataHandle);

            User32.CloseClipboard();
            return Text;
        }
        /// <summary>
        /// Sets clipboard text content.
        /// </summary>
        /// <param name="InText">Clipboard text.</param>
        public override void SetText(String InText)
        {
            if (!User32.OpenClipboard(new HWND(IntPtr.Zero)))
                throw new Exception();

            EmptyClipboard();

            // Once SetClipboardData succeeds, the system owns this global memory, so it is only
            // freed here when the call fails.
            HANDLE UnicodeTextPtr = new HANDLE(Marshal.StringToHGlobalUni(InText));
            if ((IntPtr)User32.SetClipboardData(EWindowsClipboardDataFormat.UnicodeText, UnicodeTextPtr) == IntPtr.Zero)
                Marshal.FreeHGlobal(UnicodeTextPtr);

            User32.CloseClipboard();
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("user32.dll")]
        private static extern bool EmptyClipboard();
    }
}
