/*
 * Supplies the Windows implementation of the cursor abstraction. Standard cursors are loaded by
 * integer resource id on first access and then cached. Cursor kinds with no Windows equivalent map
 * to one of the cached cursors. Custom RGBA images are reduced to monochrome AND/XOR planes for
 * CreateCursor. Created handles are tracked in two sets, one for system and hidden cursors and one
 * for custom cursors. The constructor fails unless the User32 bindings load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics.Platform.User32;

namespace dalbeVia.Graphics
{
    internal sealed class WindowsCursor : Cursor
    {
        /// <summary>
        /// Each cached cursor stays null until its property is first read; after that the same
        /// CursorType is returned.
        /// </summary>
        private CursorType? _Hidden;
        private CursorType? _AppStarting;
        private CursorType? _Arrow;
        private CursorType? _Cross;
        private CursorType? _Hand;
        private CursorType? _Help;
        private CursorType? _IBeam;
        private CursorType? _No;
        private CursorType? _SizeAll;
        private CursorType? _SizeNESW;
        private CursorType? _SizeNS;
        private CursorType? _SizeNWSE;
        private CursorType? _SizeWE;
        private CursorType? _UpArrow;
        private CursorType? _WaitCursor;
        /// <summary>
        /// Holds handles from LoadCursor and the hidden cursor; custom images are kept apart in the
        /// set below.
        /// </summary>
        private HashSet<HCURSOR> _RegisteredCursors;
        private HashSet<HCURSOR> _CustomRegisteredCursors;

        /// <summary>
        /// Default shares the cached Arrow instance rather than loading a cursor of its own.
        /// </summary>
        public override CursorType Default
        {
            get { return Arrow; }
        }

        public override CursorType AppStarting
        {
            get
            {
                // Loads the system cursor on first access only; later reads return the cached
                // instance.
                if (_AppStarting == null)
                    _AppStarting = RegisterStandardCursor(EStandardCursor.AppStarting);

                return _AppStarting;
            }
        }

        public override CursorType Arrow
        {
            get
            {
                if (_Arrow == null)
                    _Arrow = RegisterStandardCursor(EStandardCursor.Arrow);

                return _Arrow;
            }
        }

        public override CursorType Cross
        {
            get
            {
                if (_Cross == null)
                    _Cross = RegisterStandardCursor(EStandardCursor.Cross);

                return _Cross;
            }
        }

        public override CursorType Hand
        {
            get
            {
                if (_Hand == null)
                    _Hand = RegisterStandardCursor(EStandardCursor.Hand);

                return _Hand;
            }
        }

        public override CursorType Help
        {
            get
            {
                if (_Help == null)
                    _Help = RegisterStandardCursor(EStandardCursor.Help);

                return _Help;
            }
        }

        public override CursorType Hidden
        {
            get
            {
                // The hidden cursor is built with CreateCursor rather than loaded, because no
                // standard cursor is blank.
                if (_Hidden == null)
                    _Hidden = RegisterHiddenCursor();

                return _Hidden;
            }
        }

        /// <summary>
        /// HSplit maps to the north-south sizing cursor, and VSplit maps to the west-east one.
        /// </summary>
        public override CursorType HSplit
        {
            get { return SizeNS; }
        }

        public override CursorType IBeam
        {
            get
            {
                if (_IBeam == null)
                    _IBeam = RegisterStandardCursor(EStandardCursor.IBeam);

                return _IBeam;
            }
        }

        public override CursorType No
        {
            get
            {
                if (_No == null)
                    _No = RegisterStandardCursor(EStandardCursor.No);

                return _No;
            }
        }

        /// <summary>
        /// The no-move and pan kinds all share the single cached SizeAll cursor.
        /// </summary>
        public override CursorType NoMove2D
        {
            get { return SizeAll; }
        }

        public override CursorType NoMoveHoriz
        {
            get { return SizeAll; }
        }

        public override CursorType NoMoveVert
        {
            get { return SizeAll; }
        }

        public override CursorType PanEast
        {
            get { return SizeAll; }
        }

        public override CursorType PanNE
        {
            get { return SizeAll; }
        }

        public override CursorType PanNorth
        {
            get { return SizeAll; }
        }

        public override CursorType PanNW
        {
            get { return SizeAll; }
        }

        public override CursorType PanSE
        {
            get { return SizeAll; }
        }

        public override CursorType PanSouth
        {
            get { return SizeAll; }
        }

        public override CursorType PanSW
        {
            get { return SizeAll; }
        }

        public override CursorType PanWest
        {
            get { return SizeAll; }
        }

        public override Point Position
        {
            get
            {
                // The success result of GetCursorPos is discarded, and the out point is returned
                // as is.
                _ = User32.GetCursorPos(out Point point);
                return point;
            }

            set { User32.SetCursorPos(value.X, value.Y); }
        }

        public override Size Size
        {
            // Always reports an empty size, whatever cursor is in use.
            get { return Size.Empty; }
        }

        public override CursorType SizeAll
        {
            get
            {
                if (_SizeAll == null)
                    _SizeAll = RegisterStandardCursor(EStandardCursor.SizeAll);

                return _SizeAll;
            }
        }

        public override CursorType SizeNESW
        {
            get
            {
                if (_SizeNESW == null)
                    _SizeNESW = RegisterStandardCursor(EStandardCursor.SizeNESW);

                return _SizeNESW;
            }
        }

        public override CursorType SizeNS
        {
            get
            {
                if (_SizeNS == null)
                    _SizeNS = RegisterStandardCursor(EStandardCursor.SizeNS);

                return _SizeNS;
            }
        }

        public override CursorType SizeNWSE
        {
            get
            {
                if (_SizeNWSE == null)
                    _SizeNWSE = RegisterStandardCursor(EStandardCursor.SizeNWSE);

                return _SizeNWSE;
            }
        }

        public override CursorType SizeWE
        {
            get
            {
                if (_SizeWE == null)
                    _SizeWE = RegisterStandardCursor(EStandardCursor.SizeWE);

                return _SizeWE;
            }
        }

        public override CursorType UpArrow
        {
            get
            {
                if (_UpArrow == null)
                    _UpArrow = RegisterStandardCursor(EStandardCursor.UpArrow);

                return _UpArrow;
            }
        }

        public override CursorType VSplit
        {
            get { return SizeWE; }
        }

        public override CursorType WaitCursor
        {
            get
            {
                if (_WaitCursor == null)
                    _WaitCursor = RegisterStandardCursor(EStandardCursor.Wait);

                return _WaitCursor;
            }
        }

        public WindowsCursor()
        {
            // User32 must load before any property or registration calls into it, so a failed load
            // stops construction with a LibraryException.
            if (LibraryManager.Default == null ||
                !LibraryManager.Default.Load<User32.Methods>()) throw new LibraryException(nameof(User32));

            _RegisteredCursors = new HashSet<HCURSOR>();
            _CustomRegisteredCursors = new HashSet<HCURSOR>();
        }

        public override void UnregisterType(CursorType InType) { }

        public override void SetType(nint InWindow, CursorType InType) { }

        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
            {
                _RegisteredCursors.Clear();
                _CustomRegisteredCursors.Clear();
            }
        }

        /// <summary>
        /// CreateCursor takes monochrome AND and XOR planes with rows padded to 16 bits, so the
        /// RGBA pixels are reduced: alpha below half is transparent, any other pixel is white or
        /// black by its brightness. The hotspot is at 0,0.
        /// </summary>
        protected override CursorType PlatformRegisterType(IntPtr InDataPtr, Size InSize)
        {
            // Rows are padded to 16 bits and measured in bytes: a width of 20 gives (20 + 15) / 16
            // = 2 words, which is 4 bytes per row.
            int Stride = (InSize.Width + 15) / 16 * 2;
            byte[] Pixels = new byte[InSize.Width * InSize.Height * 4];
            byte[] ANDPlane = new byte[Stride * InSize.Height];
            byte[] XORPlane = new byte[Stride * InSize.Height];

            // InDataPtr must point to at least Width * Height * 4 bytes of RGBA data, since that
            // many bytes are copied.
            Marshal.Copy(InDataPtr, Pixels, 0, Pixels.Length);

            for (int Y = 0; Y < InSize.Height; Y++)
            {
                for (int X = 0; X < InSize.Width; X++)
                {
                    int Pixel = (Y * InSize.Width + X) * 4;
                    // Bits run from the most significant end of each byte: X = 10 falls in byte 1
                    // of the row, with mask 0x80 >> 2 = 0x20.
                    int Index = Y * Stride + X / 8;
                    byte Bit = (byte)(0x80 >> (X & 7));

                    // Alpha below 128 sets only the AND bit, which leaves the screen pixel
                    // unchanged. Otherwise an RGB sum of at least 384 sets the XOR bit, giving
                    // white; for example, 200 + 200 + 0 = 400. A lower sum leaves both bits clear,
                    // giving black.
                    if (Pixels[Pixel + 3] < 128)
                        ANDPlane[Index] |= Bit;
                    else if (Pixels[Pixel] + Pixels[Pixel + 1] + Pixels[Pixel + 2] >= 3 * 128)
                        XORPlane[Index] |= Bit;
                }
            }

            // Both hotspot coordinates are 0, so the click point is the image's top-left pixel.
            HCURSOR tCursor = User32.CreateCursor(new HINSTANCE(IntPtr.Zero), 0, 0, InSize.Width, InSize.Height, ANDPlane, XORPlane);

            _CustomRegisteredCursors.Add(tCursor);
            return new CursorType(tCursor);
        }

        private CursorType RegisterHiddenCursor()
        {
            // The AND bits are all set and the XOR bits all clear, which under Win32's monochrome
            // cursor rules leaves the screen pixel unchanged, so nothing visible is drawn.
            HCURSOR tCursor = User32.CreateCursor(new HINSTANCE(IntPtr.Zero), 0, 0, 1, 1, new byte[1] { 0xFF },
                new byte[1]);

            _RegisteredCursors.Add(tCursor);
            return new CursorType(tCursor);
        }

        private CursorType RegisterStandardCursor(EStandardCursor InCursor)
        {
            // A string of "#" followed by a decimal number is Win32's text form of an integer
            // resource id, used here to load the system cursor that matches the enum value.
            HCURSOR tCursor = User32.LoadCursor(new HINSTANCE(IntPtr.Zero), $"#{(int)InCursor}");

            _RegisteredCursors.Add(tCursor);
            return new CursorType(tCursor);
        }
    }
}
