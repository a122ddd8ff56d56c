/*
 * Wraps user32 window, message, cursor, raw input, clipboard and monitor calls as static methods
 * that forward to delegate fields of the nested Methods class. Returned pointers are wrapped in
 * HWND, HDC, HCURSOR or HANDLE, and any field still null makes its wrapper throw
 * NullReferenceException. Most wrappers only forward: GetWindowText queries the length before
 * reading, ClipCursor copies a rectangle into unmanaged memory, and the word helpers split packed
 * message parameters. Paired calls must stay paired: GetDC with ReleaseDC, OpenClipboard with
 * CloseClipboard, and RegisterClassEx with UnregisterClass.
 */
using dalbeVia.Core;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace dalbeVia.Graphics.Platform.User32
{
    public static class User32
    {
        public const string LIB_USER = "User32.dll";

        /// <summary>
        /// Each context obtained here must be handed back through ReleaseDC with the same window. A
        /// zero handle means the call failed.
        /// </summary>
        public static HDC GetDC(HWND InWindow)
            => new(Methods.GetDC(InWindow));

        public static bool ReleaseDC(HWND InWindow, HDC InDeviceContext)
            => Methods.ReleaseDC(InWindow, InDeviceContext);

        /// <summary>
        /// The EDefaultMonitor flags choose what a point outside every monitor yields: zero, the
        /// nearest monitor or the primary monitor.
        /// </summary>
        public static nint MonitorFromPoint(Point InPoint, EDefaultMonitor InFlags)
            => Methods.MonitorFromPoint(InPoint, InFlags);

        public static nint MonitorFromWindow(HWND InWindow, EDefaultMonitor InFlags)
            => Methods.MonitorFromWindow(InWindow, InFlags);

        /// <summary>
        /// The caller must set the structure's size member before the call, because the native
        /// function reads it to decide how much to fill.
        /// </summary>
        public static bool GetMonitorInfo(nint InMonitor, ref MONITORINFO InOutInfo)
            => Methods.GetMonitorInfoW(InMonitor, ref InOutInfo);

        /// <summary>
        /// Gives default handling for any message the window procedure does not process itself. The
        /// procedure should return this value as its own result.
        /// </summary>
        public static nint DefWindowProc(HWND InWindow, EWindowMessage InMessage, WPARAM InWParam, LPARAM InLParam)
            => Methods.DefWindowProcW(InWindow, InMessage, InWParam, InLParam);

        /// <summary>
        /// Calls the window procedure of the message's target window. In a loop it comes after
        /// TranslateMessage.
        /// </summary>
        public static int DispatchMessage(ref MSG InMessage)
            => Methods.DispatchMessageW(ref InMessage);

        /// <summary>
        /// Blocks until a message arrives and returns false once WM_QUIT is retrieved, which
        /// usually ends the message loop. A zero window with both filters zero accepts every
        /// message of the thread.
        /// </summary>
        public static bool GetMessage(out MSG OutMessage, HWND InWindow, uint InMsgFilterMin, uint InMsgFilterMax)
            => Methods.GetMessageW(out OutMessage, InWindow, InMsgFilterMin, InMsgFilterMax);

        /// <summary>
        /// Unlike GetMessage, returns at once, with false when no matching message is waiting.
        /// ERemoveMessage decides whether the message stays queued.
        /// </summary>
        public static bool PeekMessage(out MSG OutMessage, HWND InWindow, uint InMsgFilterMin, uint InMsgFilterMax, ERemoveMessage InRemoveMsg)
            => Methods.PeekMessageW(out OutMessage, InWindow, InMsgFilterMin, InMsgFilterMax, InRemoveMsg);

        /// <summary>
        /// Generates character messages from key messages, so it must run before DispatchMessage
        /// for text input to reach the window.
        /// </summary>
        public static bool TranslateMessage(ref MSG InMessage)
            => Methods.TranslateMessage(ref InMessage);

        /// <summary>
        /// Queues the message and returns without waiting for it to be handled.
        /// </summary>
        public static bool PostMessage(HWND InWindow, EWindowMessage InMessage, WPARAM InWParam, LPARAM InLParam)
            => Methods.PostMessageW(InWindow, InMessage, InWParam, InLParam);

        /// <summary>
        /// Posts WM_QUIT with the exit code, which makes a later GetMessage return false.
        /// </summary>
        public static void PostQuitMessage(int InExitCode)
            => Methods.PostQuitMessage(InExitCode);

        /// <summary>
        /// The class name is pointer-sized so the atom from RegisterClassEx can be passed in place
        /// of a string. The result is wrapped even when it is zero, which signals failure.
        /// </summary>
        public static HWND CreateWindowEx(int InExStyle, nint InClassName, string InWindowName, EWindowStyle InStyle, int InX, int InY, int InWidth, int InHeight, nint InParent, nint InMenu, HINSTANCE InInstance, nint InParam)
            => new HWND(Methods.CreateWindowExW(InExStyle, InClassName, InWindowName, InStyle, InX, InY, InWidth, InHeight, InParent, InMenu, InInstance, InParam));

        /// <summary>
        /// Returns the previous class value stored at that index, or zero on failure.
        /// </summary>
        public static nint SetClassLongPtr(HWND InWindow, EClassLong InIndex, nint InNewLong)
            => Methods.SetClassLongPtrW(InWindow, InIndex, InNewLong);

        /// <summary>
        /// Returns the previous value at the index. Zero can also be a genuine prior value, so
        /// GetLastError is needed to tell success from failure.
        /// </summary>
        public static nint SetWindowLongPtr(HWND InWindow, EWindowLong InIndex, nint InNewLong)
            => Methods.SetWindowLongPtrW(InWindow, InIndex, InNewLong);

        public static nint ShowWindow(HWND InWindow, EShowWindowMode InMode)
            => Methods.ShowWindow(InWindow, InMode);

        /// <summary>
        /// Returns the class atom, or 0 on failure, and that atom can serve as CreateWindowEx's
        /// class name.
        /// </summary>
        public static ushort RegisterClassEx(ref WNDCLASSEX InWindowClass)
            => Methods.RegisterClassExW(ref InWindowClass);

        /// <summary>
        /// Fails while any window of the class still exists, so destroy those windows first.
        /// </summary>
        public static bool UnregisterClass(string InClassName, nint InInstance)
            => Methods.UnregisterClassW(InClassName, InInstance);

        /// <summary>
        /// Grows a client-area rectangle in place to the full window size for the given style, so a
        /// window can be created with an exact client size.
        /// </summary>
        public static bool AdjustWindowRect(ref Rectangle InOutRect, EWindowStyle InStyle, bool InHasMenu)
            => Methods.AdjustWindowRect(ref InOutRect, InStyle, InHasMenu);

        public static bool SetWindowPos(HWND InWindow, HWND InWindowInsertAfter, int InX, int InY, int InWidth, int InHeight, ESetWindowPosFlags InFlags)
            => Methods.SetWindowPos(InWindow, InWindowInsertAfter, InX, InY, InWidth, InHeight, InFlags);

        /// <summary>
        /// Passing zero for both update arguments redraws the whole client area.
        /// </summary>
        public static bool RedrawWindow(HWND InWindow, nint InUpdateRect, nint InUpdateRegion, ERedrawWindowFlags InFlags)
            => Methods.RedrawWindow(InWindow, InUpdateRect, InUpdateRegion, InFlags);

        public static bool DestroyWindow(HWND InWindow)
            => Methods.DestroyWindow(InWindow);

        public static bool IsZoomed(HWND InWindow)
            => Methods.IsZoomed(InWindow);

        public static bool IsIconic(HWND InWindow)
            => Methods.IsIconic(InWindow);

        /// <summary>
        /// Reads the title in two steps. GetWindowTextLengthW gives the length without the
        /// terminator, a StringBuilder of that capacity is made, and GetWindowTextW may then write
        /// Capacity + 1 characters so the terminator fits. For the title "Hello", length is 5 and
        /// the call allows 6. The return value is the number of characters copied, which is 0 for
        /// an empty title or on failure.
        /// </summary>
        public static int GetWindowText(HWND InWindow, out string OutText)
        {
            int length = Methods.GetWindowTextLengthW(InWindow);

            StringBuilder str;
            int result;

            str = new StringBuilder(length);
            result = Methods.GetWindowTextW(InWindow, str, str.Capacity + 1);
            OutText = str.ToString();
            return result;
        }

        public static bool SetWindowText(HWND InWindow, string InText)
            => Methods.SetWindowTextW(InWindow, InText);

        public static uint MapVirtualKey(uint InCode, EKeyMapType InMapType)
            => Methods.MapVirtualKeyW(InCode, InMapType);

        /// <summary>
        /// The AND and XOR planes are one-bit-per-pixel bitmaps, and each pixel's pair of bits
        /// picks transparent, inverted, black or white.
        /// </summary>
        public static HCURSOR CreateCursor(HINSTANCE InInstance, int InXHotSpot, int InYHotSpot, int InWidth, int InHeight, byte[] InANDPlane, byte[] InXORPlane)
            => new HCURSOR(Methods.CreateCursor(InInstance, InXHotSpot, InYHotSpot, InWidth, InHeight, InANDPlane, InXORPlane));

        public static HCURSOR LoadCursor(HINSTANCE InInstance, string InCursorName)
            => new HCURSOR(Methods.LoadCursorW(InInstance, InCursorName));

        /// <summary>
        /// Returns the cursor that was active before the call, wrapped in HCURSOR, so it can be
        /// restored later.
        /// </summary>
        public static HCURSOR SetCursor(HCURSOR InCursor)
            => new HCURSOR(Methods.SetCursor(InCursor));

        /// <summary>
        /// Copies the rectangle into a fresh AllocHGlobal block because the native call takes a
        /// pointer. StructureToPtr gets false because the new block holds nothing to release, and
        /// the block is freed once the call returns. The rectangle is only read and is never
        /// written back.
        /// </summary>
        public static bool ClipCursor(ref Rectangle InRect)
        {
            IntPtr rectPtr;
            bool result;

            rectPtr = Marshal.AllocHGlobal(Marshal.SizeOf(InRect));
            Marshal.StructureToPtr(InRect, rectPtr, false);
            result = Methods.ClipCursor(rectPtr);
            Marshal.FreeHGlobal(rectPtr);
            return result;
        }

        /// <summary>
        /// Pointer overload where IntPtr.Zero removes any clipping, which the rectangle overload
        /// cannot express.
        /// </summary>
        public static bool ClipCursor(IntPtr InRect)
            => Methods.ClipCursor(InRect);

        /// <summary>
        /// Gives the position in screen coordinates.
        /// </summary>
        public static bool GetCursorPos(out Point OutPosition)
            => Methods.GetCursorPos(out OutPosition);

        public static bool SetCursorPos(int InX, int InY)
            => Methods.SetCursorPos(InX, InY);

        /// <summary>
        /// InSize is the size of one RAWINPUTDEVICE, not of the whole array, and InNumDevices
        /// should match the array length.
        /// </summary>
        public static bool RegisterRawInputDevices(RAWINPUTDEVICE[] InDevices, uint InNumDevices, uint InSize)
            => Methods.RegisterRawInputDevices(InDevices, InNumDevices, InSize);

        /// <summary>
        /// InOutSize carries the buffer size in and the needed or written size out. The return
        /// value is the number of bytes copied, or (uint)-1 on error.
        /// </summary>
        public static uint GetRawInputData(HRAWINPUT InRawInput, ERawInputCommand InCommand, out RAWINPUT OutInput, ref uint InOutSize, uint InSizeHeader)
            => Methods.GetRawInputData(InRawInput, InCommand, out OutInput, ref InOutSize, InSizeHeader);

        /// <summary>
        /// Both clipboard data calls work only between OpenClipboard and CloseClipboard. Once
        /// SetClipboardData succeeds, the system owns the memory handle.
        /// </summary>
        public static HANDLE GetClipboardData(EWindowsClipboardDataFormat InFormat)
            => new HANDLE(Methods.GetClipboardData(InFormat));

        public static HANDLE SetClipboardData(EWindowsClipboardDataFormat InFormat, HANDLE InMem)
            => new HANDLE(Methods.SetClipboardData(InFormat, InMem));

        public static bool OpenClipboard(HWND InWindowNewOwner)
            => Methods.OpenClipboard(InWindowNewOwner);

        public static bool CloseClipboard()
            => Methods.CloseClipboard();

        public static int GetSystemMetrics(int InIndex)
            => Methods.GetSystemMetrics(InIndex);

        /// <summary>
        /// Gives the interval in milliseconds.
        /// </summary>
        public static int GetDoubleClickTime()
            => Methods.GetDoubleClickTime();

        /// <summary>
        /// Sign-extends the low 16 bits so coordinates left of or above the origin stay negative.
        /// For lParam 0x00C80064, x is 100 and y is 200, and a low word of 0xFFFF gives x -1.
        /// </summary>
        public static int GetXParam(nint InPtr)
            => (short)LoWord(InPtr);

        /// <summary>
        /// HiWord shifts down 16 bits, and the short cast keeps only the next 16 bits, so on 64-bit
        /// values everything above bit 31 drops out.
        /// </summary>
        public static int GetYParam(nint InPtr)
            => (short)HiWord(InPtr);

        /// <summary>
        /// Masks to 16 bits, so the result is always between 0 and 65535.
        /// </summary>
        public static int LoWord(nint InPtr)
            => (int)(InPtr & 0xFFFF);

        /// <summary>
        /// Shifts down 16 bits without masking. Callers that want exactly bits 16 to 31 cast the
        /// result to short or ushort, as GetYParam does.
        /// </summary>
        public static int HiWord(nint InPtr)
            => (int)((long)InPtr >> 16);

        #region Library methods
        /// <summary>
        /// Abstract with a protected constructor, so it only groups the static delegate fields and
        /// cannot be instantiated except through a subclass.
        /// </summary>
        public abstract class Methods : LibraryMethodCollection
        {
            /// <summary>
            /// Fields with a W suffix bind the Unicode exports, which the LPTStr string parameters
            /// below match on Windows.
            /// </summary>
            [Library(LIB_USER)]
            internal static GetDC_Delegate GetDC;
            [Library(LIB_USER)]
            internal static ReleaseDC_Delegate ReleaseDC;
            [Library(LIB_USER)]
            internal static MonitorFromPoint_Delegate MonitorFromPoint;
            [Library(LIB_USER)]
            internal static MonitorFromWindow_Delegate MonitorFromWindow;
            [Library(LIB_USER)]
            internal static GetMonitorInfoW_Delegate GetMonitorInfoW;
            [Library(LIB_USER)]
            internal static DefWindowProcW_Delegate DefWindowProcW;
            [Library(LIB_USER)]
            internal static DispatchMessageW_Delegate DispatchMessageW;
            [Library(LIB_USER)]
            internal static GetMessageW_Delegate GetMessageW;
            [Library(LIB_USER)]
            internal static PeekMessageW_Delegate PeekMessageW;
            [Library(LIB_USER)]
            internal static TranslateMessage_Delegate TranslateMessage;
            [Library(LIB_USER)]
            internal static PostMessageW_Delegate PostMessageW;
            [Library(LIB_USER)]
            internal static PostQuitMessage_Delegate PostQuitMessage;
            [Library(LIB_USER)]
            internal static CreateWindowExW_Delegate CreateWindowExW;
            [Library(LIB_USER)]
            internal static SetClassLongPtr_Delegate SetClassLongPtrW;
            [Library(LIB_USER)]
            internal static SetWindowLongPtrW_Delegate SetWindowLongPtrW;
            [Library(LIB_USER)]
            internal static ShowWindow_Delegate ShowWindow;
            [Library(LIB_USER)]
            internal static RegisterClassExW_Delegate RegisterClassExW;
            [Library(LIB_USER)]
            internal static UnregisterClassW_Delegate UnregisterClassW;
            [Library(LIB_USER)]
            internal static AdjustWindowRect_Delegate AdjustWindowRect;
            [Library(LIB_USER)]
            internal static SetWindowPos_Delegate SetWindowPos;
            [Library(LIB_USER)]
            internal static RedrawWindow_Delegate RedrawWindow;
            [Library(LIB_USER)]
            internal static DestroyWindow_Delegate DestroyWindow;
            [Library(LIB_USER)]
            internal static IsZoomed_Delegate IsZoomed;
            [Library(LIB_USER)]
            internal static IsIconic_Delegate IsIconic;
            [Library(LIB_USER)]
            internal static GetWindowTextLengthW_Delegate GetWindowTextLengthW;
            [Library(LIB_USER)]
            internal static GetWindowTextW_Delegate GetWindowTextW;
            [Library(LIB_USER)]
            internal static SetWindowTextW_Delegate SetWindowTextW;
            [Library(LIB_USER)]
            internal static MapVirtualKeyW_Delegate MapVirtualKeyW;
            [Library(LIB_USER)]
            internal static CreateCursor_Delegate CreateCursor;
            [Library(LIB_USER)]
            internal static LoadCursorW_Delegate LoadCursorW;
            [Library(LIB_USER)]
            internal static SetCursor_Delegate SetCursor;
            [Library(LIB_USER)]
            internal static ClipCursor_Delegate ClipCursor;
            [Library(LIB_USER)]
            internal static GetCursorPos_Delegate GetCursorPos;
            [Library(LIB_USER)]
            internal static SetCursorPos_Delegate SetCursorPos;
            [Library(LIB_USER)]
            internal static RegisterRawInputDevices_Delegate RegisterRawInputDevices;
            [Library(LIB_USER)]
            internal static GetRawInputData_Delegate GetRawInputData;
            [Library(LIB_USER)]
            internal static GetClipboardData_Delegate GetClipboardData;
            [Library(LIB_USER)]
            internal static SetClipboardData_Delegate SetClipboardData;
            [Library(LIB_USER)]
            internal static OpenClipboard_Delegate OpenClipboard;
            [Library(LIB_USER)]
            internal static CloseClipboard_Delegate CloseClipboard;
            [Library(LIB_USER)]
            internal static GetSystemMetrics_Delegate GetSystemMetrics;
            [Library(LIB_USER)]
            internal static GetDoubleClickTime_Delegate GetDoubleClickTime;

            protected Methods()
                : base()
            {
            }

            /// <summary>
            /// Handles cross as IntPtr, and bool results use the default four-byte BOOL
            /// marshalling, so any nonzero native result maps to true.
            /// </summary>
            internal delegate bool AdjustWindowRect_Delegate(ref Rectangle InOutRect, EWindowStyle InStyle, bool InHasMenu);
            internal delegate bool ClipCursor_Delegate(IntPtr InRect);
            internal delegate bool CloseClipboard_Delegate();
            internal delegate IntPtr CreateCursor_Delegate(IntPtr InInstance, int InXHotSpot, int InYHotSpot, int InWidth, int InHeight, byte[] InANDPlane, byte[] InXORPlane);
            internal delegate IntPtr CreateWindowExW_Delegate(int InExStyle, IntPtr InClassName, [MarshalAs(UnmanagedType.LPTStr)] string InWindowName, EWindowStyle InStyle, int InX, int InY, int InWidth, int InHeight, IntPtr InParent, IntPtr InMenu, IntPtr InInstance, IntPtr InParam);
            internal delegate IntPtr DefWindowProcW_Delegate(IntPtr InWindow, EWindowMessage InMessage, IntPtr InWParam, IntPtr InLParam);
            internal delegate bool DestroyWindow_Delegate(IntPtr InWindow);
            internal delegate int DispatchMessageW_Delegate(ref MSG InMessage);
            internal delegate IntPtr GetClipboardData_Delegate(EWindowsClipboardDataFormat InFormat);
            internal delegate bool GetCursorPos_Delegate(out Point OutPosition);
            internal delegate IntPtr GetDC_Delegate(IntPtr InWindow);
            internal delegate int GetDoubleClickTime_Delegate();
            internal delegate bool GetMessageW_Delegate(out MSG OutMessage, IntPtr InWindow, uint InMsgFilterMin, uint InMsgFilterMax);
            internal delegate bool GetMonitorInfoW_Delegate(IntPtr InMonitor, ref MONITORINFO InOutInfo);
            internal delegate uint GetRawInputData_Delegate(IntPtr InRawInput, ERawInputCommand InCommand, out RAWINPUT OutInput, ref uint InOutSize, uint InSizeHeader);
            internal delegate int GetSystemMetrics_Delegate(int InIndex);
            internal delegate int GetWindowTextLengthW_Delegate(IntPtr InWindow);
            /// <summary>
            /// The StringBuilder is marshalled as an in-out buffer whose capacity bounds what
            /// native code may write, which is why GetWindowText sizes it first.
            /// </summary>
            internal delegate int GetWindowTextW_Delegate(IntPtr InWindow, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder OutText, int InLength);
            internal delegate bool IsIconic_Delegate(IntPtr InWindow);
            internal delegate bool IsZoomed_Delegate(IntPtr InWindow);
            internal delegate IntPtr LoadCursorW_Delegate(IntPtr InInstance, [MarshalAs(UnmanagedType.LPTStr)] string InCursorName);
            internal delegate uint MapVirtualKeyW_Delegate(uint InCode, EKeyMapType InMapType);
            internal delegate IntPtr MonitorFromPoint_Delegate(Point InPoint, EDefaultMonitor InFlags);
            internal delegate IntPtr MonitorFromWindow_Delegate(IntPtr InWindow, EDefaultMonitor InFlags);
            internal delegate bool OpenClipboard_Delegate(IntPtr InWindowNewOwner);
            internal delegate bool PeekMessageW_Delegate(out MSG OutMessage, IntPtr InWindow, uint InMsgFilterMin, uint InMsgFilterMax, ERemoveMessage InRemoveMsg);
            internal delegate bool PostMessageW_Delegate(IntPtr InWindow, EWindowMessage InMessage, IntPtr InWParam, IntPtr InLParam);
            internal delegate void PostQuitMessage_Delegate(int InExitCode);
            internal delegate bool RedrawWindow_Delegate(IntPtr InWindow, IntPtr InUpdateRect, IntPtr InUpdateRegion, ERedrawWindowFlags InFlags);
            /// <summary>
            /// The ushort result is the class atom.
            /// </summary>
            internal delegate ushort RegisterClassExW_Delegate(ref WNDCLASSEX InWindowClass);
            internal delegate bool RegisterRawInputDevices_Delegate(RAWINPUTDEVICE[] InDevices, uint InNumDevices, uint InSize);
            internal delegate bool ReleaseDC_Delegate(IntPtr InWindow, IntPtr InDeviceContext);
            internal delegate IntPtr SetClassLongPtr_Delegate(IntPtr InWindow, EClassLong InIndex, IntPtr InNewLong);
            internal delegate IntPtr SetClipboardData_Delegate(EWindowsClipboardDataFormat InFormat, IntPtr InMem);
            internal delegate bool SetCursorPos_Delegate(int InX, int InY);
            internal delegate IntPtr SetCursor_Delegate(IntPtr InCursor);
            internal delegate IntPtr SetWindowLongPtrW_Delegate(IntPtr InWindow, EWindowLong InIndex, IntPtr InNewLong);
            internal delegate bool SetWindowPos_Delegate(IntPtr InWindow, IntPtr InWindowInsertAfter, int InX, int InY, int InWidth, int InHeight, ESetWindowPosFlags InFlags);
            internal delegate bool SetWindowTextW_Delegate(IntPtr InWindow, [MarshalAs(UnmanagedType.LPTStr)] string InText);
            internal delegate IntPtr ShowWindow_Delegate(IntPtr InWindow, EShowWindowMode InMode);
            internal delegate bool TranslateMessage_Delegate(ref MSG InMessage);
            internal delegate bool UnregisterClassW_Delegate([MarshalAs(UnmanagedType.LPTStr)] string InClassName, IntPtr InInstance);
        }
        #endregion
    }
}
