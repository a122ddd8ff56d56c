using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.X11
{
	/// <summary>
	/// The Xlib XEvent union for 64-bit Linux: 24 longs, 192 bytes. Every view starts with the
	/// event type; the offsets below follow Xlib.h (C long and pointers are 8 bytes, int and Bool 4).
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 192)]
	public struct XEvent
	{
		[FieldOffset(0)] public EXEventType Type;
		[FieldOffset(0)] public XClientMessageEvent XClient;
		[FieldOffset(0)] public XGenericEventCookie XCookie;
		[FieldOffset(0)] public XMappingEvent XMapping;
		[FieldOffset(0)] public XConfigureEvent XConfigure;
		[FieldOffset(0)] public XKeyButtonEvent XKeyButton;
		[FieldOffset(0)] public XSelectionEvent XSelection;
		[FieldOffset(0)] public XSelectionRequestEvent XSelectionRequest;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XClientMessageEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Window;
		public IntPtr MessageType;
		public int Format;
		public XClientMessageData Data;
	}

	/// <summary>
	/// The long view of the 20-byte client data (format 32).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XClientMessageData
	{
		public IntPtr L0;
		public IntPtr L1;
		public IntPtr L2;
		public IntPtr L3;
		public IntPtr L4;
	}

	/// <summary>
	/// Generic (extension) event; Data is filled only after GetEventData returned true.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XGenericEventCookie
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public int Extension;
		public int EvType;
		public uint Cookie;
		public IntPtr Data;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XMappingEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Window;
		public int Request;
		public int FirstKeyCode;
		public int Count;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XConfigureEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Event;
		public IntPtr Window;
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public int BorderWidth;
		public IntPtr Above;
		public int OverrideRedirect;
	}

	/// <summary>
	/// XKeyEvent and XButtonEvent share this layout; KeyButton is the key code of a key event and
	/// the button number of a button event.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XKeyButtonEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Window;
		public IntPtr Root;
		public IntPtr Subwindow;
		public IntPtr Time;
		public int X;
		public int Y;
		public int XRoot;
		public int YRoot;
		public uint State;
		public uint KeyButton;
		public int SameScreen;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XSelectionEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Requestor;
		public IntPtr Selection;
		public IntPtr Target;
		public IntPtr Property;
		public IntPtr Time;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XSelectionRequestEvent
	{
		public EXEventType Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public IntPtr Owner;
		public IntPtr Requestor;
		public IntPtr Selection;
		public IntPtr Target;
		public IntPtr Property;
		public IntPtr Time;
	}

	/// <summary>
	/// Window attributes for CreateWindow (112 bytes); only the fields named in the value mask are
	/// read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XSetWindowAttributes
	{
		public IntPtr BackgroundPixmap;
		public IntPtr BackgroundPixel;
		public IntPtr BorderPixmap;
		public IntPtr BorderPixel;
		public int BitGravity;
		public int WinGravity;
		public int BackingStore;
		public IntPtr BackingPlanes;
		public IntPtr BackingPixel;
		public int SaveUnder;
		public IntPtr EventMask;
		public IntPtr DoNotPropagateMask;
		public int OverrideRedirect;
		public IntPtr Colormap;
		public IntPtr Cursor;
	}

	/// <summary>
	/// Xutil.h XVisualInfo (64 bytes), as returned by glXGetVisualFromFBConfig.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XVisualInfo
	{
		public IntPtr Visual;
		public IntPtr VisualId;
		public int Screen;
		public int Depth;
		public int Class;
		public IntPtr RedMask;
		public IntPtr GreenMask;
		public IntPtr BlueMask;
		public int ColormapSize;
		public int BitsPerRgb;
	}
}
