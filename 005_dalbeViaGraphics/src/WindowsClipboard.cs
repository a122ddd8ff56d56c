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
            if (!User32.OpenClipboard(new DALBEVIA(IntPtr.Zero)))
                throw new Exception();

            // Null clipboard data gives a null string. The string is copied before CloseClipboard,
            // after which the handle may no longer be valid.
            String Text = Marshal.PtrToStringUni((IntPtr)User32.GetClipboardData(EWindowsClipboardDataFormat.UnicodeText));

            User32.CloseClipboard();
            return Text;
        }
        /// <summary>
        /// Sets clipboard text content.
        /// </summary>
        /// <param name="InText">Clipboard text.</param>
        public override void SetText(String InText)
        {
            if (!User32.OpenClipboard(new DALBEVIA(IntPtr.Zero)))
                throw new Exception();

            // Once SetClipboardData succeeds, the system owns this global memory, so it is not
            // freed here.
            HANDLE UnicodeTextPtr = new HANDLE(Marshal.StringToHGlobalUni(InText));
            User32.SetClipboardData(EWindowsClipboardDataFormat.UnicodeText, UnicodeTextPtr);

            User32.CloseClipboard();
        }
    }
}
