/*
 * Thin handle classes for X11 resources, each passing its pointer to the XID base. XWindow derives
 * from XDrawable, so a window can go wherever a drawable is accepted. XColor mirrors the Xlib
 * color structure field by field.
 */
using dalbeVia.Core;
using System;

namespace dalbeVia.Graphics.Platform.X11
{
    public class XColormap : XID
    {
        public XColormap(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XCursor : XID
    {
        public XCursor(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XDisplay : XID
    {
        public XDisplay(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XDrawable : XID
    {
        public XDrawable(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XKeySym : XID
    {
        public XKeySym(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XPixmap : XID
    {
        public XPixmap(IntPtr InHandle)
            : base(InHandle)
        { }
    }

	public class XScreen : XID
	{
		public XScreen(IntPtr InHandle)
			: base(InHandle)
		{ }
	}

    public class XVisual : XID
    {
        public XVisual(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    public class XWindow : XDrawable
    {
        public XWindow(IntPtr InHandle)
            : base(InHandle)
        { }
    }

    /// <summary>
    /// Analogue to C# colors, all possible color values as X11 structure
    /// </summary>
    public struct XColor
    {
        public static readonly XColor Black;
        /// <summary>
        /// Pixel is pointer-sized to match the C unsigned long on 64-bit Linux. The three channels
        /// are 16-bit intensities from 0 to 65535.
        /// </summary>
        public IntPtr Pixel;
        public ushort Red;
        public ushort Green;
        public ushort Blue;
        /// <summary>
        /// Flags selects which channels apply, and Pad keeps the layout aligned with the native
        /// structure.
        /// </summary>
        public byte Flags;
        public byte Pad;

        static XColor()
        {
        }
    }
}
