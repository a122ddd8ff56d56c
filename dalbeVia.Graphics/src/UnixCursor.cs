/*
 * Implements cursors on X11 through a private display connection. Each standard cursor is created
 * from the X cursor font on first access and cached; kinds X11 lacks return another cursor's
 * handle, mostly SizeAll. Font and hidden cursors go into one set and image cursors from
 * PlatformRegisterType into another, so UnregisterType frees only the custom ones while SetType
 * accepts both. Dispose frees every handle in both sets before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.Graphics
{
    internal sealed class UnixCursor : Cursor
    {
        CursorType _Hidden;
        CursorType _Arrow;
        CursorType _Cross;
        CursorType _Hand;
        CursorType _Help;
        CursorType _IBeam;
        CursorType _No;
        CursorType _SizeAll;
        CursorType _SizeNESW;
        CursorType _SizeNS;
        CursorType _SizeNWSE;
        CursorType _SizeWE;
        CursorType _UpArrow;
        CursorType _WaitCursor;


        /// <summary>
        /// Built-in cursors, freed only on Dispose.
        /// </summary>
        HashSet<XCursor> _RegisteredCursors;
        /// <summary>
        /// Cursors made from images; UnregisterType frees and removes them one at a time.
        /// </summary>
        HashSet<XCursor> _CustomRegisteredCursors;


        XDisplay _XDisplay;
        XWindow _XRootWindow;


        /// <summary>
        /// Each getter creates its cursor once and caches it, so repeated reads return the same
        /// CursorType.
        /// </summary>
        public override CursorType Hidden { get { if (_Hidden == null) _Hidden = RegisterHiddenCursor(); return _Hidden; } }
        public override CursorType Arrow { get { if (_Arrow == null) _Arrow = RegisterFontCursor(EXFontCursor.TopLeftArrow); return _Arrow; } }
        public override CursorType Cross { get { if (_Cross == null) _Cross = RegisterFontCursor(EXFontCursor.Crosshair); return _Cross; } }
        public override CursorType Hand { get { if (_Hand == null) _Hand = RegisterFontCursor(EXFontCursor.Hand1); return _Hand; } }
        public override CursorType Help { get { if (_Help == null) _Help = RegisterFontCursor(EXFontCursor.QuestionArrow); return _Help; } }
        public override CursorType IBeam { get { if (_IBeam == null) _IBeam = RegisterFontCursor(EXFontCursor.XTerm); return _IBeam; } }
        public override CursorType No { get { if (_No == null) _No = RegisterFontCursor(EXFontCursor.Circle); return _No; } }
        public override CursorType SizeAll { get { if (_SizeAll == null) _SizeAll = RegisterFontCursor(EXFontCursor.Fleur); return _SizeAll; } }
        /// <summary>
        /// Diagonal resizing uses corner glyphs: top-right for NESW, top-left for NWSE.
        /// </summary>
        public override CursorType SizeNESW { get { if (_SizeNESW == null) _SizeNESW = RegisterFontCursor(EXFontCursor.TopRightCorner); return _SizeNESW; } }
        public override CursorType SizeNS { get { if (_SizeNS == null) _SizeNS = RegisterFontCursor(EXFontCursor.SBVDoubleArrow); return _SizeNS; } }
        public override CursorType SizeNWSE { get { if (_SizeNWSE == null) _SizeNWSE = RegisterFontCursor(EXFontCursor.TopLeftCorner); return _SizeNWSE; } }
        public override CursorType SizeWE { get { if (_SizeWE == null) _SizeWE = RegisterFontCursor(EXFontCursor.SBHDoubleArrow); return _SizeWE; } }
        public override CursorType UpArrow { get { if (_UpArrow == null) _UpArrow = RegisterFontCursor(EXFontCursor.CenterPtr); return _UpArrow; } }
        public override CursorType WaitCursor { get { if (_WaitCursor == null) _WaitCursor = RegisterFontCursor(EXFontCursor.Watch); return _WaitCursor; } }
        /// <summary>
        /// Aliases return the target's cached instance, so, for example, Default and Arrow are the
        /// same handle.
        /// </summary>
        public override CursorType AppStarting { get { return WaitCursor; } }
        public override CursorType Default { get { return Arrow; } }
        public override CursorType HSplit { get { return SizeNS; } }
        public override CursorType NoMove2D { get { return SizeAll; } }
        public override CursorType NoMoveHoriz { get { return SizeAll; } }
        public override CursorType NoMoveVert { get { return SizeAll; } }
        public override CursorType PanEast { get { return SizeAll; } }
        public override CursorType PanNE { get { return SizeAll; } }
        public override CursorType PanNorth { get { return SizeAll; } }
        public override CursorType PanNW { get { return SizeAll; } }
        public override CursorType PanSE { get { return SizeAll; } }
        public override CursorType PanSouth { get { return SizeAll; } }
        public override CursorType PanSW { get { return SizeAll; } }
        public override CursorType PanWest { get { return SizeAll; } }
        public override CursorType VSplit { get { return SizeWE; } }
        public override Point Position
        {
            // The position is read relative to the root window, so the returned point is in screen
            // coordinates.
            get { IntPtr Root, Child; Int32 RootX, RootY, WinX, WinY, Mask; X11.QueryPointer(_XDisplay, _XRootWindow, out Root, out Child, out RootX, out RootY, out WinX, out WinY, out Mask); return new Point(RootX, RootY); }
            // Source window None makes the warp unconditional and the root destination makes the
            // offsets absolute; Flush sends it at once.
            set { X11.WarpPointer(_XDisplay, new XWindow(IntPtr.Zero), _XRootWindow, 0, 0, 0, 0, value.X, value.Y); X11.Flush(_XDisplay); }
        }
        /// <summary>
        /// Always empty on this platform.
        /// </summary>
        public override Size Size { get { return Size.Empty; } }


        /// <summary>
        /// Initializes a new instance of the <see cref="UnixCursor"/> class.
        /// </summary>
        public UnixCursor()
        {
            if (LibraryManager.Default == null || !LibraryManager.Default.Load<X11.Methods>())
                throw new LibraryException("X11");


            _RegisteredCursors = new HashSet<XCursor>();
            _CustomRegisteredCursors = new HashSet<XCursor>();


            _XDisplay = X11.OpenDisplay(IntPtr.Zero);
            // Throws when OpenDisplay returns no connection.
            if (_XDisplay == IntPtr.Zero)
                throw new InvalidOperationException("_XDisplay");
            _XRootWindow = X11.RootWindow(_XDisplay, X11.DefaultScreen(_XDisplay));
        }


        /// <summary>
        /// Unregisters custom cursor from window system.
        /// </summary>
        /// <param name="InType"></param>
        public override void UnregisterType(CursorType InType)
        {
            if (_XDisplay == IntPtr.Zero)
                throw new InvalidOperationException("_XDisplay");
            if (InType == null)
                throw new ArgumentNullException(nameof(InType));


            XCursor HashType = new XCursor((IntPtr)InType);
            // Built-in cursors are not in this set, so unregistering one throws and the cached
            // handles stay valid.
            if (!_CustomRegisteredCursors.Contains(HashType))
                throw new KeyNotFoundException(nameof(InType));


            X11.FreeCursor(_XDisplay, HashType);
            // Removing after freeing keeps Dispose from freeing the same cursor twice.
            _CustomRegisteredCursors.Remove(HashType);
        }
        /// <summary>
        /// Applies Cursor to specified window.
        /// </summary>
        /// <param name="InWindow">Window to change the cursor of.</param>
        /// <param name="InType">Cursor type to apply to the window.</param>
        public override void SetType(IntPtr InWindow, CursorType InType)
        {
            if (InWindow == IntPtr.Zero)
                throw new ArgumentException(nameof(InWindow));
            if (InType == null)
                throw new ArgumentNullException(nameof(InType));

            XCursor HashType = new XCursor((IntPtr)InType);
            // Only handles held by this instance are accepted; a CursorType from another instance
            // or an unregistered custom cursor throws.
            if (!_RegisteredCursors.Contains(HashType)
            &&  !_CustomRegisteredCursors.Contains(HashType))
                throw new KeyNotFoundException(nameof(InType));

            XWindow Window = new XWindow(InWindow);
            // DefineCursor attaches the cursor to the window on this connection; Flush pushes it
            // to the server at once instead of waiting for the next request.
            X11.DefineCursor(_XDisplay, Window, HashType);
            X11.Flush(_XDisplay);
        }

        /// <summary>
        /// Frees all unmanaged resources.
        /// </summary>
        /// <param name="InDisposing">If true, frees managed resources as well.</param>
        protected override void Dispose(Boolean InDisposing)
        {
            // Native handles are released even when not disposing; cursors are freed before
            // CloseDisplay because FreeCursor needs the open connection.
            if (_XDisplay != IntPtr.Zero)
            {
                foreach (XCursor Cursor in _RegisteredCursors)
                    X11.FreeCursor(_XDisplay, Cursor);
                foreach (XCursor Cursor in _CustomRegisteredCursors)
                    X11.FreeCursor(_XDisplay, Cursor);


                X11.CloseDisplay(_XDisplay);
            }

            if (InDisposing)
            {
                _RegisteredCursors.Clear();
                _CustomRegisteredCursors.Clear();

                _XDisplay = null;
                _XRootWindow = null;
            }
        }
        /// <summary>
        /// Sets custom cursor in the window system.
        /// </summary>
        /// <param name="InDataPtr">Cursor pixel data pointer for specified size.</param>
        /// <param name="InSize">Cursor size.</param>
        /// <returns>New <see cref="CursorType"/> representing the custom cursor type.</returns>
        protected override CursorType PlatformRegisterType(IntPtr InDataPtr, Size InSize)
        {
            // Really stupid hack.
            IntPtr ColorHack = Marshal.AllocHGlobal(Marshal.SizeOf(XColor.Black));
            // The colour is copied to unmanaged memory because CreatePixmapCursor takes colours by
            // pointer.
            Marshal.StructureToPtr(XColor.Black, ColorHack, false);

            // Builds a depth-1 pixmap of InSize from the locked pixel data.
            XPixmap Pixmap = X11.CreateBitmapFromData(_XDisplay, _XRootWindow, InDataPtr, (UInt32)InSize.Width, (UInt32)InSize.Height);
            // Foreground and background use the same allocated colour buffer, set to black; with
            // source equal to mask the background is never shown. Hotspot is at 0,0.
            XCursor RootCursor = X11.CreatePixmapCursor(_XDisplay, Pixmap, Pixmap, ColorHack, ColorHack, 0, 0);
            // The server keeps what it needs for the cursor, so the pixmap and the colour buffer
            // can be freed right after creation.
            X11.FreePixmap(_XDisplay, Pixmap);


            Marshal.FreeHGlobal(ColorHack);
            // Tracked as custom so it can be unregistered and is freed on Dispose.
            _CustomRegisteredCursors.Add(RootCursor);
            return new CursorType(RootCursor);
        }


        private CursorType RegisterHiddenCursor()
        {
            // Eight zero bytes; a 1x1 bitmap reads only its first bit, so the mask is empty and
            // the cursor shows nothing.
            Byte[] EmptyData = new Byte[1 * 1 * 8];
            IntPtr EmptyDataPtr = Marshal.AllocHGlobal(EmptyData.Length);

            // Really stupid hack.
            IntPtr ColorHack = Marshal.AllocHGlobal(Marshal.SizeOf(XColor.Black));


            // The zeroed managed array is copied into native memory for Xlib.
            Marshal.Copy(EmptyData, 0, EmptyDataPtr, EmptyData.Length);
            XPixmap Pixmap = X11.CreateBitmapFromData(_XDisplay, _XRootWindow, EmptyDataPtr, 1, 1);

            XCursor RootCursor = X11.CreatePixmapCursor(_XDisplay, Pixmap, Pixmap, ColorHack, ColorHack, 0, 0);
            X11.FreePixmap(_XDisplay, Pixmap);


            Marshal.FreeHGlobal(EmptyDataPtr);
            Marshal.FreeHGlobal(ColorHack);
            // Stored with the built-in cursors, so UnregisterType rejects it.
            _RegisteredCursors.Add(RootCursor);

            return new CursorType(RootCursor);
        }
        private CursorType RegisterFontCursor(EXFontCursor InCursor)
        {
            // Creates a cursor from a glyph of the standard X cursor font and tracks it with the
            // built-ins.
            XCursor Cursor = X11.CreateFontCursor(_XDisplay, InCursor);
            _RegisteredCursors.Add(Cursor);
            return new CursorType(Cursor);
        }
    }
}
