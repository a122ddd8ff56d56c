/*
 * Exposes a set of Xlib functions from libX11 as static methods that take and return typed handles
 * (display, window, atom, cursor, pixmap and so on) instead of raw pointers. Each native function
 * is reached through a delegate field in the nested Methods class, which carries the library name
 * in its attribute, and the static import lets the wrappers call those fields by bare name.
 * Pointer results are wrapped into handle types with new(...), and handle arguments are passed on
 * where the delegates expect IntPtr. Apart from forwarding, only SetWMProtocols and LookupString
 * do work of their own: one copies atoms into a pointer array, the other turns the bytes Xlib
 * writes for a key event into a single character.
 */
using dalbeVia.Core;
using System;
using System.Runtime.InteropServices;
using System.Security;
using static dalbeVia.Graphics.Platform.X11.X11.Methods;

namespace dalbeVia.Graphics.Platform.X11;

/// <summary>
/// Every wrapper is a one-step forward to the matching delegate in Methods, so the native calling
/// rules of Xlib apply unchanged, including which resources the caller must later release.
/// </summary>
public static class X11
{
	/// <summary>
	/// Shared soname that tags every delegate field in Methods with its source library.
	/// </summary>
	public const String LIB_X11 = "libX11.so.6";

	/// <summary>
	/// Passing IntPtr.Zero makes Xlib read the display name from the DISPLAY environment variable;
	/// a failed open yields a null pointer, which is still wrapped, so callers must check the
	/// returned handle themselves.
	/// </summary>
	public static XDisplay OpenDisplay(IntPtr InDisplayName) => new(XOpenDisplay(InDisplayName));
	public static Int32 CloseDisplay(XDisplay InDisplay) => XCloseDisplay(InDisplay);

	/// <summary>
	/// Create and Free calls come in pairs here (colormap, pixmap, cursor, display); each created
	/// handle belongs to the caller, who must release it with its partner before the display is
	/// closed.
	/// </summary>
	public static XColormap CreateColormap(XDisplay InDisplay, XWindow InWindow, XVisual InVisual, Int32 InAlloc) => new(XCreateColormap(InDisplay, InWindow, InVisual, InAlloc));
	public static void FreeColormap(XDisplay InDisplay, XColormap InColormap) => XFreeColormap(InDisplay, InColormap);

	/// <summary>
	/// InData points to packed one-bit-per-pixel rows of InWidth by InHeight; the resulting pixmap
	/// serves as source or mask for CreatePixmapCursor.
	/// </summary>
	public static XPixmap CreateBitmapFromData(XDisplay InDisplay, XDrawable InDrawable, IntPtr InData, UInt32 InWidth, UInt32 InHeight) => new(XCreateBitmapFromData(InDisplay, InDrawable, InData, InWidth, InHeight));
	public static void FreePixmap(XDisplay InDisplay, XPixmap InPixmap) => XFreePixmap(InDisplay, InPixmap);

	public static XVisual DefaultVisual(XDisplay InDisplay, Int32 InScreenNumber) => new(XDefaultVisual(InDisplay, InScreenNumber));

	/// <summary>
	/// With InDiscard true, Xlib drops every event still in the queue after the round trip, so pass
	/// false unless those events really should be lost.
	/// </summary>
	public static Int32 Sync(XDisplay InDisplay, Boolean InDiscard) => XSync(InDisplay, InDiscard);
	public static Int32 Flush(XDisplay InDisplay) => XFlush(InDisplay);

	/// <summary>
	/// Releases memory that Xlib allocated and handed back, such as the property data from
	/// GetWindowProperty.
	/// </summary>
	public static Int32 Free(IntPtr InData) => XFree(InData);

	public static Int32 DefaultScreen(XDisplay InDisplay) => XDefaultScreen(InDisplay);

	/// <summary>
	/// InEventMask is an IntPtr because the native mask is a C long, whose width follows the
	/// pointer size on the usual 64-bit Linux targets.
	/// </summary>
	public static Int32 SendEvent(XDisplay InDisplay, XWindow InWindow, Int32 InPropagate, IntPtr InEventMask, ref XEvent InEvent) => XSendEvent(InDisplay, InWindow, InPropagate, InEventMask, ref InEvent);

	/// <summary>
	/// Returns how many events are queued without blocking; a loop calls it before NextEvent
	/// because NextEvent waits until an event arrives.
	/// </summary>
	public static Int32 Pending(XDisplay InDisplay) => XPending(InDisplay);
	public static Boolean FilterEvent(ref XEvent InEvent, XWindow InWindow) => XFilterEvent(ref InEvent, InWindow);
	/// <summary>
	/// Blocks while the queue is empty; PeekEvent below blocks the same way but leaves the event in
	/// the queue.
	/// </summary>
	public static void NextEvent(XDisplay InDisplay, out XEvent InEvent) => XNextEvent(InDisplay, out InEvent);
	public static void PeekEvent(XDisplay InDisplay, out XEvent InEvent) => XPeekEvent(InDisplay, out InEvent);
	/// <summary>
	/// Fills the cookie's data for a generic (extension) event; every successful call must be
	/// matched by FreeEventData on the same cookie.
	/// </summary>
	public static Boolean GetEventData(XDisplay InDisplay, ref XGenericEventCookie InCookie) => XGetEventData(InDisplay, ref InCookie);
	public static void FreeEventData(XDisplay InDisplay, ref XGenericEventCookie InCookie) => XFreeEventData(InDisplay, ref InCookie);

	/// <summary>
	/// A nonzero InOnlyIfExists makes Xlib return None instead of creating the atom, so a zero
	/// handle then means the name was never interned.
	/// </summary>
	public static Atom InternAtom(XDisplay InDisplay, String InAtomName, Int32 InOnlyIfExists) => new(XInternAtom(InDisplay, InAtomName, InOnlyIfExists));

	/// <summary>
	/// Atom cannot be handed to the native array parameter directly, so the atoms are first copied
	/// into a plain pointer array.
	/// </summary>
	public static void SetWMProtocols(XDisplay InDisplay, XWindow InWindow, Atom[] InProtocols)
	{
		// Each element is assigned from an Atom, relying on Atom converting to IntPtr; an empty
		// input gives an empty array.
		IntPtr[] Protocols = new IntPtr[InProtocols.Length];
		for(Int32 I = 0; I < Protocols.Length; I++)
			Protocols[I] = InProtocols[I];
		// The count comes from the copied array, so it always equals the number of atoms given;
		// zero atoms sends a count of zero.
		XSetWMProtocols(InDisplay, InWindow, Protocols, Protocols.Length);
	}

	public static XWindow RootWindow(XDisplay InDisplay, Int32 InScreenNumber) => new(XRootWindow(InDisplay, InScreenNumber));
	/// <summary>
	/// EXWindowClass is cast to Int32 because the delegate takes the raw class value; ValueMask
	/// selects which fields of Attribs Xlib reads.
	/// </summary>
	public static XWindow CreateWindow(XDisplay InDisplay, XWindow Parent, Int32 X, Int32 Y, Int32 Width, Int32 Height, Int32 BorderWidth, Int32 Depth, EXWindowClass Class, XVisual Visual, IntPtr ValueMask, ref XSetWindowAttributes Attribs) => new(XCreateWindow(InDisplay, Parent, X, Y, Width, Height, BorderWidth, Depth, (Int32)Class, Visual, ValueMask, ref Attribs));
	public static XWindow CreateSimpleWindow(XDisplay InDisplay, XWindow Parent, Int32 X, Int32 Y, Int32 Width, Int32 Height, Int32 BorderWidth, Int32 Border, Int32 Background) => new(XCreateSimpleWindow(InDisplay, Parent, X, Y, Width, Height, BorderWidth, Border, Background));
	public static Int32 MapWindow(XDisplay InDisplay, XWindow InWindow) => XMapWindow(InDisplay, InWindow);
	public static Int32 UnmapWindow(XDisplay InDisplay, XWindow InWindow) => XUnmapWindow(InDisplay, InWindow);
	/// <summary>
	/// On success Xlib allocates OutPropPtr, which must be released with Free; OutBytesAfter
	/// greater than zero means the property is longer than InLength and needs another read at a
	/// larger offset.
	/// </summary>
	public static Int32 GetWindowProperty(XDisplay InDisplay, XWindow InWindow, Atom InProperty, IntPtr InOffset, IntPtr InLength, Int32 InDelete, Atom InRegType, out IntPtr OutActualType, out Int32 OutActualFormat, out IntPtr OutNumItems, out IntPtr OutBytesAfter, out IntPtr OutPropPtr) => XGetWindowProperty(InDisplay, InWindow, InProperty, InOffset, InLength, InDelete, InRegType, out OutActualType, out OutActualFormat, out OutNumItems, out OutBytesAfter, out OutPropPtr);
	/// <summary>
	/// The delegate marshals InData as a null-terminated ANSI string, and InNumElements counts
	/// elements of InFormat bits (8, 16 or 32) rather than characters.
	/// </summary>
	public static Int32 ChangeProperty(XDisplay InDisplay, XWindow InWindow, Atom InProperty, Atom InType, Int32 InFormat, Int32 InMode, [MarshalAs(UnmanagedType.LPStr)] String InData, Int32 InNumElements) => XChangeProperty(InDisplay, InWindow, InProperty, InType, InFormat, InMode, InData, InNumElements);
	public static Int32 DeleteProperty(XDisplay InDisplay, XWindow InWindow, Atom InProperty) => XDeleteProperty(InDisplay, InWindow, InProperty);
	/// <summary>
	/// The enum is cast to Int32 to match the delegate, so only the low 32 bits of the mask reach
	/// Xlib.
	/// </summary>
	public static void SelectInput(XDisplay InDisplay, XWindow InWindow, EXEventMask InEventMask) => XSelectInput(InDisplay, InWindow, (Int32)InEventMask);
	public static void MoveResizeWindow(XDisplay InDisplay, XWindow InWindow, Int32 InX, Int32 InY, Int32 InWidth, Int32 InHeight) => XMoveResizeWindow(InDisplay, InWindow, InX, InY, InWidth, InHeight);
	public static void DestroyWindow(XDisplay InDisplay, XWindow InWindow) => XDestroyWindow(InDisplay, InWindow);

	/// <summary>
	/// The out string is filled by the delegate's marshaling from the native name pointer; the
	/// returned Int32 tells whether a name was found.
	/// </summary>
	public static Int32 FetchName(XDisplay InDisplay, XWindow InWindow, out String OutName) => XFetchName(InDisplay, InWindow, out OutName);
	public static void StoreName(XDisplay InDisplay, XWindow InWindow, String InName) => XStoreName(InDisplay, InWindow, InName);

	public static Int32 RefreshKeyboardMapping(ref XMappingEvent InEvent) => XRefreshKeyboardMapping(ref InEvent);
	/// <summary>
	/// Asks Xlib to translate a key event into text and a keysym, and returns the byte count Xlib
	/// reports, so callers can tell no-text events (0) from printable ones.
	/// </summary>
	public static Int32 LookupString(ref XKeyButtonEvent InEvent, out Char OutKeyChar, out XKeySym OutKeySym)
	{
		// Twenty bytes is the room Xlib may fill with the key's text; the count returned below
		// never exceeds this length.
		Byte[] Buffer = new Byte[20];
		// Passing IntPtr.Zero for the last argument tells Xlib not to track compose status across
		// calls.
		Int32 Result = XLookupString(ref InEvent, Buffer, Buffer.Length, out IntPtr KeySym, IntPtr.Zero);
		// One byte is cast straight to Char, so byte 0x61 gives 'a' and byte 0xE9 gives U+00E9;
		// with two or more bytes the UTF-8 text is decoded and only its first character kept, so
		// bytes C3 A9 also give U+00E9; zero or a negative count gives '\0'.
		if(Result == 1)
			OutKeyChar = (Char)Buffer[0];
		else if(Result > 1)
			OutKeyChar = System.Text.Encoding.UTF8.GetString(Buffer, 0, Result)[0];
		else
			OutKeyChar = '\0';

		// The keysym is wrapped whatever the byte count, so keys without text, such as arrows,
		// still report one.
		OutKeySym = new(KeySym);
		return Result;
	}

	/// <summary>
	/// The shape is cast to UInt32 because the delegate takes the raw cursor-font index.
	/// </summary>
	public static XCursor CreateFontCursor(XDisplay InDisplay, EXFontCursor InShape) => new(XCreateFontCursor(InDisplay, (UInt32)InShape));
	public static XCursor CreatePixmapCursor(XDisplay InDisplay, XPixmap InSource, XPixmap InMask, IntPtr InForegroundColor, IntPtr InBackgroundColor, UInt32 InX, UInt32 InY) => new(XCreatePixmapCursor(InDisplay, InSource, InMask, InForegroundColor, InBackgroundColor, InX, InY));
	public static void DefineCursor(XDisplay InDisplay, XWindow InWindow, XCursor InCursor) => XDefineCursor(InDisplay, InWindow, InCursor);
	public static void FreeCursor(XDisplay InDisplay, XCursor InCursor) => XFreeCursor(InDisplay, InCursor);

	/// <summary>
	/// A successful grab must be released with UngrabPointer; InConfineTo keeps the pointer inside
	/// that window while the grab lasts.
	/// </summary>
	public static Int32 GrabPointer(XDisplay InDisplay, XWindow InGrabWindow, Int32 InOwnerEvents, UInt32 InEventMask, EXGrabMode InPointerMode, EXGrabMode InKeyboardMode, XWindow InConfineTo, XCursor InCursor, IntPtr InTime) => XGrabPointer(InDisplay, InGrabWindow, InOwnerEvents, InEventMask, InPointerMode, InKeyboardMode, InConfineTo, InCursor, InTime);
	public static Int32 UngrabPointer(XDisplay InDisplay, IntPtr InTime) => XUngrabPointer(InDisplay, InTime);

	public static Int32 WarpPointer(XDisplay InDisplay, XWindow InSrcWindow, XWindow InDestWindow, Int32 InSrcX, Int32 InSrcY, Int32 InSrcWidth, Int32 InSrcHeight, Int32 InDestX, Int32 InDestY) => XWarpPointer(InDisplay, InSrcWindow, InDestWindow, InSrcX, InSrcY, InSrcWidth, InSrcHeight, InDestX, InDestY);
	/// <summary>
	/// Root and child come back as raw pointers, not window handles, and OutMask reports the held
	/// buttons and modifier keys.
	/// </summary>
	public static Boolean QueryPointer(XDisplay InDisplay, XWindow InWindow, out IntPtr OutRoot, out IntPtr OutChild, out Int32 OutRootX, out Int32 OutRootY, out Int32 OutWinX, out Int32 OutWinY, out Int32 OutMask) => XQueryPointer(InDisplay, InWindow, out OutRoot, out OutChild, out OutRootX, out OutRootY, out OutWinX, out OutWinY, out OutMask);

	public static Int32 SetSelectionOwner(XDisplay InDisplay, Atom InSelection, XWindow InOwner, IntPtr InTime) => XSetSelectionOwner(InDisplay, InSelection, InOwner, InTime);
	public static Int32 ConvertSelection(XDisplay InDisplay, Atom InSelection, Atom InTarget, Atom InProperty, XWindow InRequestor, IntPtr InTime) => XConvertSelection(InDisplay, InSelection, InTarget, InProperty, InRequestor, InTime);

	public static Boolean QueryExtension(XDisplay InDisplay, String InName, out Int32 OutMajorOpCode, out Int32 OutFirstEvent, out Int32 OutFirstError) => XQueryExtension(InDisplay, InName, out OutMajorOpCode, out OutFirstEvent, out OutFirstError);

	/// <summary>
	/// Declares one delegate type and one static field per native function; the X11 wrappers above
	/// are the only code here that calls these fields.
	/// </summary>
	public abstract class Methods : LibraryMethodCollection
	{
		/// <summary>
		/// Every handle is an IntPtr here, which is why the wrappers convert typed handles on the
		/// way in and wrap results on the way out.
		/// </summary>
		internal delegate IntPtr XOpenDisplayDelegate(IntPtr InDisplayName);
		internal delegate Int32 XCloseDisplayDelegate(IntPtr InDisplay);
		internal delegate IntPtr XCreateColormapDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr InVisual, Int32 InAlloc);
		internal delegate void XFreeColormapDelegate(IntPtr InDisplay, IntPtr InColormap);
		internal delegate IntPtr XCreateBitmapFromDataDelegate(IntPtr InDisplay, IntPtr InDrawable, IntPtr InData, UInt32 InWidth, UInt32 InHeight);
		internal delegate void XFreePixmapDelegate(IntPtr InDisplay, IntPtr InPixmap);
		internal delegate IntPtr XDefaultVisualDelegate(IntPtr InDisplay, Int32 InScreenNumber);
		internal delegate Int32 XSyncDelegate(IntPtr InDisplay, Boolean InDiscard);
		internal delegate Int32 XFlushDelegate(IntPtr InDisplay);
		internal delegate Int32 XFreeDelegate(IntPtr InData);
		internal delegate Int32 XDefaultScreenDelegate(IntPtr InDisplay);
		internal delegate Int32 XSendEventDelegate(IntPtr InDisplay, IntPtr InWindow, Int32 InPropagate, IntPtr InEventMask, ref XEvent InEvent);
		internal delegate Int32 XPendingDelegate(IntPtr InDisplay);
		internal delegate Boolean XFilterEventDelegate(ref XEvent InEvent, IntPtr InWindow);
		internal delegate void XNextEventDelegate(IntPtr InDisplay, out XEvent OutEvent);
		internal delegate void XPeekEventDelegate(IntPtr InDisplay, out XEvent OutEvent);
		internal delegate Boolean XGetEventDataDelegate(IntPtr InDisplay, ref XGenericEventCookie InOutCookie);
		internal delegate void XFreeEventDataDelegate(IntPtr InDisplay, ref XGenericEventCookie InOutCookie);
		internal delegate IntPtr XInternAtomDelegate(IntPtr InDisplay, [MarshalAs(UnmanagedType.LPStr)] String InAtomName, Int32 InOnlyIfExists);
		internal delegate void XSetWMProtocolsDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr[] InProtocols, Int32 InCount);
		internal delegate IntPtr XRootWindowDelegate(IntPtr InDisplay, Int32 InScreenNumber);
		internal delegate IntPtr XCreateWindowDelegate(IntPtr InDisplay, IntPtr InParent, Int32 InX, Int32 InY, Int32 InWidth, Int32 InHeight, Int32 InBorderWidth, Int32 InDepth, Int32 InClass, IntPtr InVisual, IntPtr InValueMask, ref XSetWindowAttributes InAttribs);
		internal delegate IntPtr XCreateSimpleWindowDelegate(IntPtr InDisplay, IntPtr InParent, Int32 InX, Int32 InY, Int32 InWidth, Int32 InHeight, Int32 InBorderWidth, Int32 InBorder, Int32 InBackground);
		internal delegate Int32 XMapWindowDelegate(IntPtr InDisplay, IntPtr InWindow);
		internal delegate Int32 XUnmapWindowDelegate(IntPtr InDisplay, IntPtr InWindow);
		internal delegate Int32 XGetWindowPropertyDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr InProperty, IntPtr InOffset, IntPtr InLength, Int32 InDelete, IntPtr InRegType, out IntPtr OutActualType, out Int32 OutActualFormat, out IntPtr OutNumItems, out IntPtr OutBytesAfter, out IntPtr OutPropPtr);
		internal delegate Int32 XChangePropertyDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr InProperty, IntPtr InType, Int32 InFormat, Int32 InMode, [MarshalAs(UnmanagedType.LPStr)] String InData, Int32 InNumElements);
		internal delegate Int32 XDeletePropertyDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr InProperty);
		internal delegate void XSelectInputDelegate(IntPtr InDisplay, IntPtr InWindow, Int32 InEventMask);
		internal delegate void XMoveResizeWindowDelegate(IntPtr InDisplay, IntPtr InWindow, Int32 InX, Int32 InY, Int32 InWidth, Int32 InHeight);
		internal delegate void XDestroyWindowDelegate(IntPtr InDisplay, IntPtr InWindow);
		internal delegate Int32 XFetchNameDelegate(IntPtr InDisplay, IntPtr InWindow, out String OutName);
		internal delegate void XStoreNameDelegate(IntPtr InDisplay, IntPtr InWindow, String InName);
		internal delegate Int32 XRefreshKeyboardMappingDelegate(ref XMappingEvent InEvent);
		/// <summary>
		/// The buffer is marshaled as a plain byte array that Xlib writes into, and its length is
		/// passed separately as InBufferSize.
		/// </summary>
		internal delegate Int32 XLookupStringDelegate(ref XKeyButtonEvent InEvent, [MarshalAs(UnmanagedType.LPArray)] Byte[] OutBuffer, Int32 InBufferSize, out IntPtr OutKeySymPtr, IntPtr InOutStatus);
		internal delegate IntPtr XCreateFontCursorDelegate(IntPtr InDisplay, UInt32 InShape);
		internal delegate IntPtr XCreatePixmapCursorDelegate(IntPtr InDisplay, IntPtr InSource, IntPtr InMask, IntPtr InForegroundColor, IntPtr InBackgroundColor, UInt32 InX, UInt32 InY);
		internal delegate void XDefineCursorDelegate(IntPtr InDisplay, IntPtr InWindow, IntPtr InCursor);
		internal delegate void XFreeCursorDelegate(IntPtr InDisplay, IntPtr InCursor);
		internal delegate Int32 XGrabPointerDelegate(IntPtr InDisplay, IntPtr InGrabWindow, Int32 InOwnerEvents, UInt32 InEventMask, EXGrabMode InPointerMode, EXGrabMode InKeyboardMode, IntPtr InConfineTo, IntPtr InCursor, IntPtr InTime);
		internal delegate Int32 XUngrabPointerDelegate(IntPtr InDisplay, IntPtr InTime);
		internal delegate Int32 XWarpPointerDelegate(IntPtr InDisplay, IntPtr InSrcWindow, IntPtr InDestWindow, Int32 InSrcX, Int32 InSrcY, Int32 InSrcWidth, Int32 InSrcHeight, Int32 InDestX, Int32 InDestY);
		internal delegate Boolean XQueryPointerDelegate(IntPtr InDisplay, IntPtr InWindow, out IntPtr OutRoot, out IntPtr OutChild, out Int32 OutRootX, out Int32 OutRootY, out Int32 OutWinX, out Int32 OutWinY, out Int32 OutMask);
		internal delegate Int32 XSetSelectionOwnerDelegate(IntPtr InDisplay, IntPtr InSelection, IntPtr InOwner, IntPtr InTime);
		internal delegate Int32 XConvertSelectionDelegate(IntPtr InDisplay, IntPtr InSelection, IntPtr InTarget, IntPtr InProperty, IntPtr InRequestor, IntPtr InTime);
		internal delegate Boolean XQueryExtensionDelegate(IntPtr InDisplay, String InName, out Int32 OutMajorOpCode, out Int32 OutFirstEvent, out Int32 OutFirstError);

		/// <summary>
		/// Each field starts as null!, which only silences nullable warnings; until something
		/// assigns it, the field stays null and calling its wrapper throws NullReferenceException.
		/// </summary>
		[Library(LIB_X11)] internal static XOpenDisplayDelegate XOpenDisplay = null!;
		[Library(LIB_X11)] internal static XCloseDisplayDelegate XCloseDisplay = null!;
		[Library(LIB_X11)] internal static XCreateColormapDelegate XCreateColormap = null!;
		[Library(LIB_X11)] internal static XFreeColormapDelegate XFreeColormap = null!;
		[Library(LIB_X11)] internal static XCreateBitmapFromDataDelegate XCreateBitmapFromData = null!;
		[Library(LIB_X11)] internal static XFreePixmapDelegate XFreePixmap = null!;
		[Library(LIB_X11)] internal static XDefaultVisualDelegate XDefaultVisual = null!;
		[Library(LIB_X11)] internal static XSyncDelegate XSync = null!;
		[Library(LIB_X11)] internal static XFlushDelegate XFlush = null!;
		[Library(LIB_X11)] internal static XFreeDelegate XFree = null!;
		[Library(LIB_X11)] internal static XDefaultScreenDelegate XDefaultScreen = null!;
		[Library(LIB_X11)] internal static XSendEventDelegate XSendEvent = null!;
		[Library(LIB_X11)] internal static XPendingDelegate XPending = null!;
		[Library(LIB_X11)] internal static XFilterEventDelegate XFilterEvent = null!;
		[Library(LIB_X11)] internal static XNextEventDelegate XNextEvent = null!;
		[Library(LIB_X11)] internal static XPeekEventDelegate XPeekEvent = null!;
		[Library(LIB_X11)] internal static XGetEventDataDelegate XGetEventData = null!;
		[Library(LIB_X11)] internal static XFreeEventDataDelegate XFreeEventData = null!;
		[Library(LIB_X11)] internal static XInternAtomDelegate XInternAtom = null!;
		[Library(LIB_X11)] internal static XSetWMProtocolsDelegate XSetWMProtocols = null!;
		[Library(LIB_X11)] internal static XRootWindowDelegate XRootWindow = null!;
		[Library(LIB_X11)] internal static XCreateWindowDelegate XCreateWindow = null!;
		[Library(LIB_X11)] internal static XCreateSimpleWindowDelegate XCreateSimpleWindow = null!;
		[Library(LIB_X11)] internal static XMapWindowDelegate XMapWindow = null!;
		[Library(LIB_X11)] internal static XUnmapWindowDelegate XUnmapWindow = null!;
		[Library(LIB_X11)] internal static XGetWindowPropertyDelegate XGetWindowProperty = null!;
		[Library(LIB_X11)] internal static XChangePropertyDelegate XChangeProperty = null!;
		[Library(LIB_X11)] internal static XDeletePropertyDelegate XDeleteProperty = null!;
		[Library(LIB_X11)] internal static XSelectInputDelegate XSelectInput = null!;
		[Library(LIB_X11)] internal static XMoveResizeWindowDelegate XMoveResizeWindow = null!;
		[Library(LIB_X11)] internal static XDestroyWindowDelegate XDestroyWindow = null!;
		[Library(LIB_X11)] internal static XFetchNameDelegate XFetchName = null!;
		[Library(LIB_X11)] internal static XStoreNameDelegate XStoreName = null!;
		[Library(LIB_X11)] internal static XRefreshKeyboardMappingDelegate XRefreshKeyboardMapping = null!;
		[Library(LIB_X11)] internal static XLookupStringDelegate XLookupString = null!;
		[Library(LIB_X11)] internal static XCreateFontCursorDelegate XCreateFontCursor = null!;
		[Library(LIB_X11)] internal static XCreatePixmapCursorDelegate XCreatePixmapCursor = null!;
		[Library(LIB_X11)] internal static XDefineCursorDelegate XDefineCursor = null!;
		[Library(LIB_X11)] internal static XFreeCursorDelegate XFreeCursor = null!;
		[Library(LIB_X11)] internal static XGrabPointerDelegate XGrabPointer = null!;
		[Library(LIB_X11)] internal static XUngrabPointerDelegate XUngrabPointer = null!;
		[Library(LIB_X11)] internal static XWarpPointerDelegate XWarpPointer = null!;
		[Library(LIB_X11)] internal static XQueryPointerDelegate XQueryPointer = null!;
		[Library(LIB_X11)] internal static XSetSelectionOwnerDelegate XSetSelectionOwner = null!;
		[Library(LIB_X11)] internal static XConvertSelectionDelegate XConvertSelection = null!;
		[Library(LIB_X11)] internal static XQueryExtensionDelegate XQueryExtension = null!;

		/// <summary>
		/// Methods is abstract and only has a protected constructor, so it is never created on its
		/// own; it exists to group the delegate fields under LibraryMethodCollection.
		/// </summary>
		protected Methods() { }
	}
}
