/*
 * Drives an X11 window through Xlib and XInput2. The constructor loads both native libraries and
 * opens the display. PlatformCreate must then run once, with a pointer to an XVisualInfo, to
 * create the window, select raw motion on the root, register the close protocol and prebuild the
 * window-manager state messages. Later calls share the _XDisplay and _XWindow handles: state
 * changes go as _NET_WM_STATE client messages to the root, and render requests post an Expose to
 * the window itself. PlatformReadMessages pulls events and ReadNextMessage turns each one into
 * base-class notifications for bounds, focus, keys, buttons, wheel, raw motion and close.
 */
using System;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using dalbeVia.Graphics.Platform.X11;
using dalbeVia.Graphics.Platform.XInput;

namespace dalbeVia.Graphics;

////////////////

/// <summary>
/// Linux implementation of native window using XLib for window creation and events handling.
/// </summary>
internal sealed class UnixNativeWindow : NativeWindow {
  private const int SUBSTRUCTURE_NOTIFY_MASK = (0x80000);
  private const int SUBSTRUCTURE_REDIRECT_MASK = (0x100000);

  /* Keyboard scancodes for Linux can be found by calling 'showkey --scancodes'
   * in a TTY. Key 'UP' is decimal 103 or hex 67. Values received from
   * XLookupKeysym are a bit different (key 'UP'is 265) so we'll scale them down
   * to match the more established values from existing TTY functionality */
  private const int SCANCODE_MODIFIER = 8;
 
  /// <summary>
  /// The two substructure masks above, which is what the window manager listens on for
  /// root-window state requests.
  /// </summary>
  private static readonly IntPtr WMStateEventMask = new IntPtr(SUBSTRUCTURE_REDIRECT_MASK | SUBSTRUCTURE_NOTIFY_MASK);
  /// <summary>
  /// Used by PlatformSendRenderEvent so the synthetic Expose reaches this window, which SetupWindow
  /// selects Exposure on.
  /// </summary>
  private static readonly IntPtr ExposeEventMask = new IntPtr((int)EXEventMask.Exposure);

  /////

  private XDisplay _XDisplay;
  /// <summary>
  /// Root of the visual's screen, set by SetupWindow; target of every _NET_WM_STATE message and the
  /// window SetupInput selects raw motion on.
  /// </summary>
  private XWindow _XRootWindow;
  private XWindow _XWindow;
  private XColormap _XColormap;
  /// <summary>
  /// Major opcode of the XInput extension; TryParseCookieEvent parses only generic events whose
  /// extension equals it.
  /// </summary>
  private int _XIOpCode;
  /// <summary>
  /// ReadNextMessage compares a ClientMessage's first data word with this atom to detect a close
  /// request.
  /// </summary>
  private Atom _DeleteWindowAtom;
  /// <summary>
  /// Interned lazily by GetWMStateEvent on first use.
  /// </summary>
  private Atom _WMStateAtom;
  private Atom _FullscreenAtom;
  /// <summary>
  /// Prebuilt client messages, filled by the Create*Event calls at the end of PlatformCreate and
  /// reused by the state setters; before that they hold default values.
  /// </summary>
  private XEvent _NormalEvent;
  private XEvent _MaximizeEvent;
  private XEvent _UnmaximizeEvent;
  private XEvent _FullscreenEvent;
  private XEvent _ExposeEvent;

  /////

  public override IntPtr Handle {
    get {
      // Zero until PlatformCreate has stored the created window.
      return _XWindow;
    }
  }

  public override IntPtr DeviceContext {
    get {
      // Exposes the display connection rather than a per-window context.
      return _XDisplay;
    }
  }

  public override string Text {
    get {
      X11.FetchName(_XDisplay, _XWindow, out string name);
      return name;
    }
    set {
      X11.StoreName(_XDisplay, _XWindow, value);
    }
  }

  /////

  public UnixNativeWindow(WindowOptions InWindowOptions) : base(InWindowOptions) {
    if (LibraryManager.Default == null) {
      throw new LibraryException(nameof(LibraryManager));
    }
    // XInput is loaded only after X11 succeeded; each failure throws LibraryException naming the
    // missing library.
    if (!LibraryManager.Default.Load<X11.Methods>()) {
      throw new LibraryException(nameof(X11));
    }
    // X11 must be loaded first
    if (!LibraryManager.Default.Load<XInput.Methods>()) {
      throw new LibraryException(nameof(XInput));
    }
    // A zero name makes Xlib use the display given by the DISPLAY environment variable.
    _XDisplay = X11.OpenDisplay(IntPtr.Zero);
    // A failed open is only logged; construction completes and PlatformCreate later throws
    // InvalidOperationException on the zero display.
    if (_XDisplay == IntPtr.Zero) {
      Log.Default.WriteLine("OpenDisplay failed!", ELogType.Error);
    }
  }

  ////

  public override Point PlatformPointToScreen(Point InPoint) {
    // Offsets by the ClientBounds origin: client point (10,20) with origin (100,50) gives
    // (110,70); PlatformPointToClient subtracts the same origin.
    return new Point(InPoint.X + ClientBounds.X, InPoint.Y + ClientBounds.Y);
  }

  public override Point PlatformPointToClient(Point InPoint) {
    return new Point(InPoint.X - ClientBounds.X, InPoint.Y - ClientBounds.Y);
  }

  public override bool PlatformCreate(GraphicsDeviceOptions InGraphicsOptions, IntPtr InPixelFormatPtr) {
    // Requires an open display, no window yet (so creation happens once per instance) and a
    // non-zero pointer that SetupWindow reads as an XVisualInfo.
    if (_XDisplay == IntPtr.Zero) throw new InvalidOperationException(nameof(_XDisplay));
    if (_XWindow != IntPtr.Zero) throw new InvalidOperationException(nameof(_XWindow));
    if (InPixelFormatPtr == IntPtr.Zero) throw new ArgumentException(nameof(InPixelFormatPtr));
    // window
    if (!SetupWindow(InGraphicsOptions, InPixelFormatPtr)) return false;
    // setup inputs
    if (!SetupInput()) return false;
    // handle window close
    SetupProtocols();
    // cache events
    CreateNormalEvent();
    // The event builders run only after SetupWindow stored _XWindow, because each message copies
    // Handle as its target window.
    CreateMaximizedEvent();
    CreateFullscreenEvent();
    CreateExposeEvent();
    return true;
  }
 
  /// <summary>
  /// Base disposal runs first; then the window is destroyed while the display is still open, the
  /// display is closed, and both handles are cleared.
  /// </summary>
  protected override void Dispose(bool InDisposing) {
    base.Dispose(InDisposing);
    // destroy the window, then close the display
    if (_XDisplay != IntPtr.Zero) {
      if (_XWindow != IntPtr.Zero) {
        X11.DestroyWindow(_XDisplay, _XWindow);
      }
      X11.CloseDisplay(_XDisplay);
    }
    _XDisplay = null;
    _XWindow = null;
  }

  protected override Rectangle PlatformGetInitialClientBounds(GraphicsDeviceOptions InOptions) {
    // Origin (0,0) with the requested client size, matching the position CreateWindow uses in
    // SetupWindow.
    return new Rectangle(0, 0, InOptions.ClientWidth, InOptions.ClientHeight);
  }

  protected override Rectangle PlatformAdjustBounds(Rectangle InBounds) {
    // Bounds pass through unchanged; no frame size is added here.
    return InBounds;
  }

  protected override void PlatformCenter() {
  }

  protected override void PlatformShow() {
    // Not flushed here; Xlib sends the request with the next flush or event read.
    X11.MapWindow(_XDisplay, _XWindow);
  }

  protected override void PlatformHide() {
    X11.UnmapWindow(_XDisplay, _XWindow);
  }

  /// <summary>
  /// Closing disposes the whole object, destroying the window and closing the display.
  /// </summary>
  protected override void PlatformClose() {
    // no need for anything else
    Dispose();
  }

  protected override void PlatformSetBorderStyle() {
  }

  protected override void PlatformSetWindowedBounds(Rectangle InWindowedBounds) {
    // Ignored unless WindowState is Normal, so stored windowed bounds never move a maximized or
    // fullscreen window.
    if (WindowState != EWindowState.Normal) return;
    X11.MoveResizeWindow(_XDisplay, _XWindow, InWindowedBounds.X, InWindowedBounds.Y, InWindowedBounds.Width, InWindowedBounds.Height);
    // Flush pushes the request to the server now instead of at the next event read.
    X11.Flush(_XDisplay);
  }

  protected override void PlatformSetFullscreen() {
    // Asks the window manager to add the fullscreen state by sending the cached message to the
    // root with propagate off.
    X11.SendEvent(_XDisplay, _XRootWindow, 0, WMStateEventMask, ref _FullscreenEvent);
    X11.Flush(_XDisplay);
  }

  protected override void PlatformSetWindowed(bool InMaximized) {
    // Normal is sent as removal of the fullscreen atom and then of both maximized atoms; maximizing
    // adds both maximized atoms but leaves fullscreen untouched.
    var xevent = InMaximized ? _MaximizeEvent : _NormalEvent;
    X11.SendEvent(_XDisplay, _XRootWindow, 0, WMStateEventMask, ref xevent);
    if (!InMaximized) {
      var unmaximize = _UnmaximizeEvent;
      X11.SendEvent(_XDisplay, _XRootWindow, 0, WMStateEventMask, ref unmaximize);
    }
    // One flush sends all queued state requests together.
    X11.Flush(_XDisplay);
  }

  protected override void PlatformClipCursor(bool InClip) {
    if (InClip) {
      // Passing this window as the confine-to window keeps the pointer inside it; owner events are
      // on, both modes async, no cursor change, and zero time means CurrentTime.
      X11.GrabPointer(_XDisplay, _XWindow, 1, (uint)EXEventMask.PointerMotion, EXGrabMode.Async, EXGrabMode.Async, _XWindow, new XCursor(IntPtr.Zero), IntPtr.Zero);
    }
    else {
      // revert
      X11.UngrabPointer(_XDisplay, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Event-rendered windows read exactly one event per call, and NextEvent blocks until one
  /// arrives. Otherwise the loop drains only what Pending reports, so it never blocks, and it stops
  /// early when ReadNextMessage returns false on close.
  /// </summary>
  protected override void PlatformReadMessages() {
    if (IsEventRendered) {
      ReadNextMessage();
    } else {
      do {
        if (_XDisplay == IntPtr.Zero) break;
        if (X11.Pending(_XDisplay) <= 0) break;
      }
      while (ReadNextMessage());
    }
  }

  protected override void PlatformSendRenderEvent() {
    // Queues a synthetic Expose on this window; with IsEventRendered, the blocking read in
    // PlatformReadMessages returns on it.
    X11.SendEvent(_XDisplay, _XWindow, 0, ExposeEventMask, ref _ExposeEvent);
    X11.Flush(_XDisplay);
  }

  /// <summary>
  /// Builds a 32-bit _NET_WM_STATE ClientMessage for this window; up to four atoms fill L1 to L4 in
  /// order and further atoms are ignored.
  /// </summary>
  private XEvent GetWMStateEvent(params Atom[] InAtoms) {
    if (_WMStateAtom == null) {
      _WMStateAtom = X11.InternAtom(_XDisplay, "_NET_WM_STATE", 0);
    }
    var xevent = new XEvent();
    xevent.XClient.Type = EXEventType.ClientMessage;
    xevent.XClient.Window = Handle;
    xevent.XClient.MessageType = _WMStateAtom;
    xevent.XClient.Format = 32;
    xevent.XClient.Data.L0 = new IntPtr(2); // this is always 2 for this type of event
    if (InAtoms.Length > 0) xevent.XClient.Data.L1 = InAtoms[0];
    if (InAtoms.Length > 1) xevent.XClient.Data.L2 = InAtoms[1];
    if (InAtoms.Length > 2) xevent.XClient.Data.L3 = InAtoms[2];
    if (InAtoms.Length > 3) xevent.XClient.Data.L4 = InAtoms[3];
    return xevent;
  }

  private XEvent GetWMStateAddEvent(params Atom[] InAtoms) {
    // Same message with action 1, so the listed states are added.
    var xevent = GetWMStateEvent(InAtoms);
    xevent.XClient.Data.L0 = new IntPtr(1); // 0 = remove, 1 = add, 2 = toggle
    return xevent;
  }

  private XEvent GetWMStateRemoveEvent(params Atom[] InAtoms) {
    var xevent = GetWMStateEvent(InAtoms);
    xevent.XClient.Data.L0 = IntPtr.Zero; // 0 = remove, 1 = add, 2 = toggle
    return xevent;
  }

  private XEvent GetExposeEvent() {
    // Only the type and target window are set; every other field keeps its default.
    var xevent = new XEvent();
    xevent.XClient.Type = EXEventType.Expose;
    xevent.XClient.Window = Handle;
    return xevent;
  }

  /// <summary>
  /// Copies eight bytes from unmanaged memory and reads them as a double in the machine's byte
  /// order.
  /// </summary>
  private double ReadDouble(IntPtr InPtr) {
    var buffer = new Byte[8];
    Marshal.Copy(InPtr, buffer, 0, 8);
    return BitConverter.ToDouble(buffer, 0);
  }

  ////

  private bool SetupWindow(GraphicsDeviceOptions InGraphicsOptions, IntPtr InPixelFormatPtr) {
    // Supplies the screen, visual and depth used below.
    var visualInfo = (XVisualInfo)Marshal.PtrToStructure(InPixelFormatPtr, typeof(XVisualInfo));
    var visual = new XVisual(visualInfo.Visual);
    // find root to attach our window
    var rootWindow = X11.RootWindow(_XDisplay, visualInfo.Screen);
    // prepare window for the creation
    var attributes = new XSetWindowAttributes();
    // The colormap is made for the chosen visual with no entries allocated; the creation
    // attributes only ask for StructureNotify, and SelectInput widens that after creation.
    attributes.Colormap = _XColormap = X11.CreateColormap(_XDisplay, rootWindow, visual, 0);
    attributes.EventMask = new IntPtr((int)EXEventMask.StructureNotify);
    // Nothing is stored yet on failure, so _XWindow stays zero and PlatformCreate's checks still
    // allow another attempt.
    if (_XColormap == IntPtr.Zero) {
      Log.Default.WriteLine("CreateColormap failed!");
      return false;
    }
    // hello!
    var xwindow = X11.CreateWindow(_XDisplay, rootWindow, 
      0, 0, InGraphicsOptions.ClientWidth, InGraphicsOptions.ClientHeight, 0,
      visualInfo.Depth, EXWindowClass.InputOutput, visual, 
      new IntPtr(0x2808), // CWBorderPixel | CWEventMask | CWColormap
      ref attributes
    );
    // The window was requested at (0,0) with the client size, border width 0 and the visual's
    // depth; a zero result means creation failed.
    if (xwindow == IntPtr.Zero) {
      Log.Default.WriteLine("CreateSimpleWindow failed!");
      return false;
    }
    // we can receive from keys to focus changes, from selecting to closing the client
    X11.SelectInput(_XDisplay, xwindow, 
      EXEventMask.KeyPress | EXEventMask.KeyRelease | EXEventMask.ButtonPress |
      EXEventMask.ButtonRelease | EXEventMask.PointerMotion | EXEventMask.Exposure |
      EXEventMask.StructureNotify | EXEventMask.FocusChange
    );
    // DONE
    _XRootWindow = rootWindow;
    // Stored only once every step has succeeded; SetupInput, called next, needs _XRootWindow.
    _XWindow = xwindow;
    return true;
  }

  private bool SetupInput() {
    // Confirms the server has XInput and gets its major opcode for matching generic events later.
    if (!X11.QueryExtension(_XDisplay, XInput.EXTENSION_NAME, out int xiOpCode, out int xiEvent, out int xiError)) {
      Log.Default.WriteLine("QueryExtension (XInputExtension) failed!");
      return false;
    }
    // Requests XInput 2.2; any nonzero result from QueryVersion is treated as failure.
    int xiMajorVersion = 2;
    int xiMinorVersion = 2;
    if (XInput.QueryVersion(_XDisplay, ref xiMajorVersion, ref xiMinorVersion) != 0) {
      Log.Default.WriteLine("QueryVersion failed!");
      return false;
    }
    // XInput2 on raw events only - all windows
    // Handled in TryParseCookieEvent function
    var XIEventMask_RawMotion = XInput.MaskLen(EXIEventType.RawMotion);
    // MaskLen gives the byte count that holds the RawMotion bit. The unmanaged buffer is zeroed by
    // copying a fresh array, then only that bit is set.
    var xiMask = new XIEventMask() {
      DeviceId = XInput.ALL_MASTER_DEVICES,
      MaskLength = XIEventMask_RawMotion,
      MaskPtr = Marshal.AllocHGlobal(XIEventMask_RawMotion)
    };
    Marshal.Copy(new Byte[XIEventMask_RawMotion], 0, xiMask.MaskPtr, XIEventMask_RawMotion);
    XInput.SetMask(xiMask.MaskPtr, EXIEventType.RawMotion);
    // select our masks
    if (XInput.SelectEvents(_XDisplay, _XRootWindow, new[] { xiMask }) != 0) {
      Log.Default.WriteLine("SelectEvents failed!");
      Marshal.FreeHGlobal(xiMask.MaskPtr);
      return false;
    }
    // The buffer is freed on this path too, once SelectEvents has used it; the opcode is stored
    // only when selection succeeded.
    Marshal.FreeHGlobal(xiMask.MaskPtr);
    _XIOpCode = xiOpCode;
    return true;
  }

  private void SetupProtocols() {
    // Registering WM_DELETE_WINDOW makes a window-manager close arrive as a ClientMessage, which
    // ReadNextMessage turns into CloseMessage.
    if (_DeleteWindowAtom == null) {
      _DeleteWindowAtom = X11.InternAtom(_XDisplay, "WM_DELETE_WINDOW", 0);
    }
    X11.SetWMProtocols(_XDisplay, _XWindow, new[] { _DeleteWindowAtom });
  }

  ////

  private void CreateNormalEvent() {
    // Whichever of this and CreateFullscreenEvent runs first interns the fullscreen atom; the
    // normal message removes that state.
    if (_FullscreenAtom == null) {
      _FullscreenAtom = X11.InternAtom(_XDisplay, "_NET_WM_STATE_FULLSCREEN", 0);
    }
    _NormalEvent = GetWMStateRemoveEvent(_FullscreenAtom);
  }

  /// <summary>
  /// Maximized is two atoms, so the add and remove messages each carry horizontal in L1 and
  /// vertical in L2.
  /// </summary>
  private void CreateMaximizedEvent() {
    var horz = X11.InternAtom(_XDisplay, "_NET_WM_STATE_MAXIMIZED_HORZ", 0);
    var vert = X11.InternAtom(_XDisplay, "_NET_WM_STATE_MAXIMIZED_VERT", 0);
    _MaximizeEvent = GetWMStateAddEvent(horz, vert);
    _UnmaximizeEvent = GetWMStateRemoveEvent(horz, vert);
  }

  private void CreateFullscreenEvent() {
    if (_FullscreenAtom == null) {
      _FullscreenAtom = X11.InternAtom(_XDisplay, "_NET_WM_STATE_FULLSCREEN", 0);
    }
    _FullscreenEvent = GetWMStateAddEvent(_FullscreenAtom);
  }

  private void CreateExposeEvent() {
    _ExposeEvent = GetExposeEvent();
  }

  /// <summary>
  /// Takes one event and lets the input method consume it first. It then parses any XInput cookie
  /// and dispatches by type. Returns false only for a close, meaning DestroyNotify or a
  /// ClientMessage carrying the delete atom, which stops the drain loop; unknown types return true.
  /// </summary>
  private bool ReadNextMessage() {
    X11.NextEvent(_XDisplay, out XEvent xevent);
    // filter native event to check for other stuff
    if (X11.FilterEvent(ref xevent, _XWindow)) {
      // An event the input method consumed is not dispatched further.
      return true;
    }
    // Events
    TryParseCookieEvent(ref xevent.XCookie);
    // Refreshes Xlib's cached keyboard mapping so later key lookups use the new layout.
    if (xevent.Type == EXEventType.MappingNotify) {
      X11.RefreshKeyboardMapping(ref xevent.XMapping);
      return true;
    }
    if (xevent.Type == EXEventType.ConfigureNotify) {
      // The window's new position and size become the client bounds.
      UpdateBounds(new Rectangle(xevent.XConfigure.X, xevent.XConfigure.Y, xevent.XConfigure.Width, xevent.XConfigure.Height));
      return true;
    }
    if (xevent.Type == EXEventType.FocusIn) {
      UpdateFocus(true);
      return true;
    }
    if (xevent.Type == EXEventType.FocusOut) {
      UpdateFocus(false);
      return true;
    }
    if (xevent.Type == EXEventType.EnterNotify) {
      OnMouseEnter(EventArgs.Empty);
      return true;
    }
    if (xevent.Type == EXEventType.LeaveNotify) {
      OnMouseLeave(EventArgs.Empty);
      return true;
    }
    if (xevent.Type == EXEventType.KeyPress) {
      // KeyButton holds the X keycode; subtracting SCANCODE_MODIFIER maps keycode 111 to 103
      // before EnumMapper looks up the EInput.
      KeyDownMessage(EnumMapper.Get<EInput>((EUnixScanCode)(xevent.XKeyButton.KeyButton - SCANCODE_MODIFIER)), ref xevent.XKeyButton);
      return true;
    }
    // this always triggers with held keys
    if (xevent.Type == EXEventType.KeyRelease) {
      // Raw keycode and time are passed so KeyUpMessage can spot auto-repeat.
      KeyUpMessage(EnumMapper.Get<EInput>((EUnixScanCode)(xevent.XKeyButton.KeyButton - SCANCODE_MODIFIER)), xevent.XKeyButton.KeyButton, xevent.XKeyButton.Time);
      return true;
    }
    if (xevent.Type == EXEventType.ButtonPress || xevent.Type == EXEventType.ButtonRelease) {
      // For button events the same field carries the button number.
      ButtonMessage(xevent.Type, (EUnixMouseButton)xevent.XKeyButton.KeyButton);
      return true;
    }
    // message closed the client (from id)
    if (xevent.Type == EXEventType.DestroyNotify || (xevent.Type == EXEventType.ClientMessage && xevent.XClient.Data.L0 == _DeleteWindowAtom)) {
      // Returning false stops the drain loop in PlatformReadMessages.
      CloseMessage();
      return false;
    }
    return true;
  }

  private void TryParseCookieEvent(ref XGenericEventCookie InOutCookie) {
    // Parsed only when GetEventData succeeds and the cookie is a GenericEvent from the XInput
    // opcode; FreeEventData runs in every case.
    if (X11.GetEventData(_XDisplay, ref InOutCookie) && InOutCookie.Type == EXEventType.GenericEvent && InOutCookie.Extension == _XIOpCode) {
      if (InOutCookie.EvType == (Int32)EXIEventType.RawMotion) {
        var rawEvent = (XIRawEvent)Marshal.PtrToStructure(InOutCookie.Data, typeof(XIRawEvent));
        RawEventMessage(rawEvent);
      }
    }
    X11.FreeEventData(_XDisplay, ref InOutCookie);
  }

  private void RawEventMessage(XIRawEvent InRawEvent) {
    // Valuator 0 is X and valuator 1 is Y, and RawValues packs only the set ones in order, so
    // without X, Y is read at offset 0. X 3.7 and Y -2.2 become deltas 3 and -2 by truncation
    // toward zero; when both truncate to zero, no event is raised.
    if (InRawEvent.Valuators.MaskLen > 0) {
      var x = 0;
      var y = 0;
      // raw values are packed, one per set bit in the mask
      var offset = 0;
      // there's only two possible values in here
      if (XInput.MaskIsSet(InRawEvent.Valuators.Mask, 0)) {
        x = (int)ReadDouble(InRawEvent.RawValues);
        offset += sizeof(double);
      }
      if (XInput.MaskIsSet(InRawEvent.Valuators.Mask, 1)) {
        y = (int)ReadDouble(InRawEvent.RawValues + offset);
      }
      if (x != 0 || y != 0) {
        OnMouseMoveRaw(new RawMouseEventArgs(x, y));
      }
    }
  }

  private void KeyDownMessage(EInput InKey, ref XKeyButtonEvent InKeyEvent) {
    // Preview handlers run first, and OnKeyDown runs only if preview left it unhandled. A
    // character KeyPress follows only when neither handled it and nothing suppressed the key
    // press.
    var eargs = new PreviewKeyDownEventArgs(InKey, KeyModifiers);
    OnPreviewKeyDown(eargs);
    if (!eargs.Handled) {
      OnKeyDown(eargs);
    }
    if (!eargs.Handled && !eargs.SuppressKeyPress) {
      // extract character key
      X11.LookupString(ref InKeyEvent, out char c, out XKeySym ks);
      OnKeyPress(new KeyPressEventArgs(c));
    }
  }

  private void KeyUpMessage(EInput InKey, UInt32 InKeyButton, IntPtr InTime) {
    // ignore KeyUp caused by X11 auto-repeat
    if (X11.Pending(_XDisplay) > 0) {
      // Reads the next event without removing it from the queue.
      X11.PeekEvent(_XDisplay, out XEvent xevent);
      // synthetic X11 auto repeat check
      if (xevent.Type == EXEventType.KeyPress && xevent.XKeyButton.Time == InTime && xevent.XKeyButton.KeyButton == InKeyButton) {
        return;
      }
    }
    // send message normally
    OnKeyUp(new KeyEventArgs(InKey, KeyModifiers));
  }

  private void ButtonMessage(EXEventType InType, EUnixMouseButton InButton) {
    if (InType == EXEventType.ButtonPress) {
      // Wheel buttons become a wheel event on press, with delta +WHEEL_DELTA or -WHEEL_DELTA at
      // the current mouse position; their releases are not filtered and reach the up path below.
      if (InButton == EUnixMouseButton.MouseWheelUp || InButton == EUnixMouseButton.MouseWheelDown) {
        var delta = InButton == EUnixMouseButton.MouseWheelUp ? WHEEL_DELTA : -WHEEL_DELTA;
        OnMouseWheel(new MouseEventArgs(0, KeyModifiers, delta, MouseX, MouseY));
        return;
      }
    }
    // Other buttons map to EInput through EnumMapper with a wheel delta of 0.
    var eargs = new MouseEventArgs(EnumMapper.Get<EInput>(InButton), KeyModifiers, 0, MouseX, MouseY);
    if (InType == EXEventType.ButtonPress) {
      OnMouseDown(eargs);
    }
    else if (InType == EXEventType.ButtonRelease) {
      OnMouseUp(eargs);
    }
  }
}
