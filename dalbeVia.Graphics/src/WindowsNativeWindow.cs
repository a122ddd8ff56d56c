/*
 * Implements a native desktop window on Win32 for the graphics layer: it registers a window class,
 * creates the window and its device context, and registers raw mouse and keyboard input for it.
 * The base class drives it through the Platform* overrides, and the Win32 message loop comes back
 * in through WndProc. Raw input becomes key, button, wheel and relative-move events, while move,
 * size and activate messages update the shared window state and client bounds. PlatformCreate must
 * succeed before any method that uses the window handle, and Dispose releases the class and device
 * context.
 */
using dalbeVia.Core;
using dalbeVia.Graphics.Platform.Kernel32;
using dalbeVia.Graphics.Platform.Shell32;
using dalbeVia.Graphics.Platform.User32;
using System;
using System.Reflection;

namespace dalbeVia.Graphics
{
	internal sealed class WindowsNativeWindow : NativeWindow
	{
		/// <summary>
		/// SetWindowPos flags used when the frame or bounds change: FrameChanged applies new
		/// styles, and NoZOrder makes the call ignore the null insert-after handle passed with
		/// these flags.
		/// </summary>
		private const ESetWindowPosFlags BORDER_STYLE_FLAGS = ESetWindowPosFlags.FrameChanged | ESetWindowPosFlags.NoActivate | ESetWindowPosFlags.NoZOrder;
		/// <summary>
		/// Win32 expects a system color index plus one as a class background brush, which is why
		/// the class setup adds 1 to this value.
		/// </summary>
		private const int COLOR_BACKGROUND = 1;
		/// <summary>
		/// Hit-test code for the client area, checked in the low word of a set-cursor message's
		/// lParam.
		/// </summary>
		private const int HT_CLIENT = 1;
		/// <summary>
		/// Class style that gives each window its own device context, so the context fetched once
		/// in PlatformCreate stays valid for the window's life.
		/// </summary>
		private const int CS_OWNDC = 32;
		/// <summary>
		/// Lets the system pick the x position, and then the y argument is not used.
		/// </summary>
		private const int CW_USEDEFAULT = unchecked((int)0x80000000);

		private HDC _DeviceContext;
		private HWND _Window;
		private HINSTANCE _ProcessInstance;
		/// <summary>
		/// Holding the class struct in a field keeps its WndProc delegate reachable for as long as
		/// this object lives, while native code may still call it.
		/// </summary>
		private WNDCLASSEX _WindowClass;
		/// <summary>
		/// Set by KeyDownMessage when a key down was handled or suppressed, and cleared by
		/// ReadMessage after it skips translation of the next key down message.
		/// </summary>
		private bool _IgnoreNextKeyPress;

		public override IntPtr DeviceContext
		{
			get => _DeviceContext;
		}
		public override IntPtr Handle
		{
			get => _Window;
		}
		public override string Text
		{
			// A zero length from the native call yields an empty string instead of the out value.
			get => User32.GetWindowText(_Window, out string OutText) > 0 ? OutText : string.Empty;
			set => User32.SetWindowText(_Window, value);
		}

		/// <summary>
		/// Loads the User32, Kernel32 and Shell32 bindings in that order and throws a
		/// LibraryException naming the first one that fails to load, so a constructed instance
		/// always has all three available.
		/// </summary>
		public WindowsNativeWindow(WindowOptions InWindowOptions) : base(InWindowOptions)
		{
			if (LibraryManager.Default == null)
			{
				throw new LibraryException(nameof(LibraryManager));
			}

			if (!LibraryManager.Default.Load<User32.Methods>(IntPtr.Zero))
			{
				throw new LibraryException(nameof(User32));
			}

			if (!LibraryManager.Default.Load<Kernel32.Methods>(IntPtr.Zero))
			{
				throw new LibraryException(nameof(Kernel32));
			}

			if (!LibraryManager.Default.Load<Shell32.Methods>(IntPtr.Zero))
			{
				throw new LibraryException(nameof(Shell32));
			}

			_ProcessInstance = new HINSTANCE(System.Diagnostics.Process.GetCurrentProcess().Handle);
		}

		/// <summary>
		/// Adds the client origin to the point, so it relies on ClientBounds already holding screen
		/// coordinates.
		/// </summary>
		public override Point PlatformPointToScreen(Point InPoint)
		{
			return new Point(InPoint.X + ClientBounds.X, InPoint.Y + ClientBounds.Y);
		}
		public override Point PlatformPointToClient(Point InPoint)
		{
			return new Point(InPoint.X - ClientBounds.X, InPoint.Y - ClientBounds.Y);
		}
		/// <summary>
		/// Throws if a window already exists. On each failure it logs and returns false without
		/// storing the handles, so Handle stays zero and a later call can try again.
		/// </summary>
		public override bool PlatformCreate(GraphicsDeviceOptions InGraphicsOptions, IntPtr InPixelFormatPtr)
		{
			if (Handle != IntPtr.Zero)
			{
				throw new InvalidOperationException(nameof(Handle));
			}

			IntPtr[] LargeIcon = new IntPtr[1];
			IntPtr[] SmallIcon = new IntPtr[1];

			// Asks for one large and one small icon from the application's base directory, and the
			// class gets icons only when at least one was found.
			uint IconCount = Shell32.ExtractIconExW(AppDomain.CurrentDomain.BaseDirectory, 0, LargeIcon, SmallIcon, 1U);

			_WindowClass = WNDCLASSEX.Create();
			_WindowClass.Style = CS_OWNDC;
			_WindowClass.WndProc = WndProc;
			_WindowClass.Instance = _ProcessInstance;
			_WindowClass.Cursor = Cursor.Instance.Arrow;
			_WindowClass.Background = COLOR_BACKGROUND + 1;
			_WindowClass.ClassName = "dalbeVia";

			if (IconCount > 0)
			{
				_WindowClass.Icon = LargeIcon[0];
				_WindowClass.IconSmall = SmallIcon[0];
			}

			ushort Atom = User32.RegisterClassEx(ref _WindowClass);

			if (Atom == 0)
			{
				Log.Default.WriteLine($"{nameof(User32.RegisterClassEx)} {FAILED_TEXT} ({Kernel32.GetLastError()})", ELogType.Error);
				return false;
			}

			// The styles are built for a sizable, normal window here, whatever the current border
			// style is. Fixed3D then gets a sizing frame added.
			GetWindowStyles(EWindowBorderStyle.Sizable, EWindowState.Normal, out EWindowStyle WindowStyle, out EWindowStyleEx WindowStyleEx);

			if (WindowedBorderStyle == EWindowBorderStyle.Fixed3D)
			{
				WindowStyle |= EWindowStyle.SizeBox;
			}

			Rectangle WindowedBounds = new Rectangle(0, 0, InGraphicsOptions.ClientWidth, InGraphicsOptions.ClientHeight);

			// AdjustWindowRect grows the client rectangle to the full window size, so the window
			// is created with a client area of exactly the requested size.
			if (!User32.AdjustWindowRect(ref WindowedBounds, WindowStyle, false))
			{
				Log.Default.WriteLine($"{nameof(User32.AdjustWindowRect)} {FAILED_TEXT} ({Kernel32.GetLastError()})");
				return false;
			}

			// After the call, the code reads Width and Height as the right and bottom edges. For
			// example, X = -8 and Width = 808 give an outer width of 816.
			int WindowWidth = WindowedBounds.Width - WindowedBounds.X;
			int WindowHeight = WindowedBounds.Height - WindowedBounds.Y;

			// The class atom is passed in place of a class name pointer.
			IntPtr Class = new IntPtr(Atom);

			HWND Window = User32.CreateWindowEx
			(
				0,
				Class,
				string.Empty,
				WindowStyle,
				CW_USEDEFAULT,
				0,
				WindowWidth,
				WindowHeight,
				IntPtr.Zero,
				IntPtr.Zero,
				_ProcessInstance,
				IntPtr.Zero
			);

			if (Window == IntPtr.Zero)
			{
				Log.Default.WriteLine($"{nameof(User32.CreateWindowEx)} {FAILED_TEXT} ({Kernel32.GetLastError()})", ELogType.Error);
				return false;
			}

			HDC DeviceContext = User32.GetDC(Window);

			if (DeviceContext == IntPtr.Zero)
			{
				Log.Default.WriteLine($"{nameof(User32.GetDC)} {FAILED_TEXT} ({Kernel32.GetLastError()})", ELogType.Error);
				return false;
			}

			// Both devices are sent to this window with no flags, so raw input arrives only as
			// Input messages while the window gets them.
			RAWINPUTDEVICE[] RawDevices = new RAWINPUTDEVICE[2];

			RawDevices[0].UsagePage = (ushort)EHIDUsagePage.Generic;
			RawDevices[0].Usage = (ushort)EHIDUsageDesktop.Mouse;
			RawDevices[0].Flags = 0;
			RawDevices[0].WindowTarget = Window;
			RawDevices[1].UsagePage = (ushort)EHIDUsagePage.Generic;
			RawDevices[1].Usage = (ushort)EHIDUsageDesktop.Keyboard;
			RawDevices[1].Flags = 0;
			RawDevices[1].WindowTarget = Window;

			if (!User32.RegisterRawInputDevices(RawDevices, (uint)RawDevices.Length, RAWINPUTDEVICE.SIZE))
			{
				Log.Default.WriteLine($"{nameof(User32.RegisterRawInputDevices)} {FAILED_TEXT} ({Kernel32.GetLastError()})");
				return false;
			}

			// Handles are stored only after every step has succeeded.
			_DeviceContext = DeviceContext;
			_Window = Window;

			return true;
		}
		/// <summary>
		/// Releases the base class first. Then, when a window exists, it unregisters the class and
		/// releases the device context before clearing both handles.
		/// </summary>
		protected override void Dispose(bool InDisposing)
		{
			base.Dispose(InDisposing);

			if (_Window != IntPtr.Zero)
			{
				User32.UnregisterClass(string.Empty, _ProcessInstance);

				if (_DeviceContext != IntPtr.Zero)
				{
					User32.ReleaseDC(_Window, _DeviceContext);
				}
			}

			_DeviceContext = null;
			_Window = null;
		}

		/// <summary>
		/// Adjusting an empty rectangle gives the frame's offset from the client origin, which is
		/// usually negative. Subtracting it places the outer frame at the work area corner: an
		/// offset of -8 puts the client at work X + 8.
		/// </summary>
		protected override Rectangle PlatformGetInitialClientBounds(GraphicsDeviceOptions InOptions)
		{
			MONITORINFO ActiveMonitor = GetActiveMonitor();
			Rectangle AdjustedBounds = PlatformAdjustBounds(Rectangle.Empty);

			return new Rectangle(ActiveMonitor.WorkRect.X - AdjustedBounds.X, ActiveMonitor.WorkRect.Y - AdjustedBounds.Y, InOptions.ClientWidth, InOptions.ClientHeight);
		}
		/// <summary>
		/// Adding X and Y to the size turns it into right and bottom edges for AdjustWindowRect.
		/// The reverse step afterwards turns them back into a width and height, measured with the
		/// styles for the current border style and state.
		/// </summary>
		protected override Rectangle PlatformAdjustBounds(Rectangle InBounds)
		{
			InBounds = InBounds.Increase(InBounds.X, InBounds.Y);

			GetWindowStyles(WindowedBorderStyle, WindowState, out EWindowStyle WindowStyle, out EWindowStyleEx WindowStyleEx);
			User32.AdjustWindowRect(ref InBounds, WindowStyle, false);

			InBounds = InBounds.Increase(-InBounds.X, -InBounds.Y);

			return InBounds;
		}
		/// <summary>
		/// Centers within the work area of the window's monitor. For example, a work area at X 0
		/// that is 1920 wide and a window 800 wide give X = 560.
		/// </summary>
		protected override void PlatformCenter()
		{
			MONITORINFO WindowMonitor = GetWindowMonitor();

			int X = WindowMonitor.WorkRect.X + (WindowMonitor.WorkRect.Width - Width) / 2;
			int Y = WindowMonitor.WorkRect.Y + (WindowMonitor.WorkRect.Height - Height) / 2;

			WindowedBounds = new Rectangle(X, Y, Width, Height);
		}
		protected override void PlatformShow()
		{
			User32.ShowWindow(_Window, EShowWindowMode.Show);
		}
		protected override void PlatformHide()
		{
			User32.ShowWindow(_Window, EShowWindowMode.Hide);
		}
		/// <summary>
		/// The close request is posted, so it is handled later by the message loop and not during
		/// this call.
		/// </summary>
		protected override void PlatformClose()
		{
			User32.PostMessage(_Window, EWindowMessage.Close, new WPARAM(IntPtr.Zero), new LPARAM(IntPtr.Zero));
		}
		/// <summary>
		/// Only rewrites the style values. A SetWindowPos with FrameChanged, as in the two methods
		/// below, is what makes the new frame take effect.
		/// </summary>
		protected override void PlatformSetBorderStyle()
		{
			GetWindowStyles(WindowedBorderStyle, WindowState, out EWindowStyle WindowStyle, out EWindowStyleEx WindowStyleEx);

			User32.SetWindowLongPtr(_Window, EWindowLong.Style, new IntPtr((int)WindowStyle));
			User32.SetWindowLongPtr(_Window, EWindowLong.ExStyle, new IntPtr((int)WindowStyleEx));
		}
		/// <summary>
		/// Does nothing unless the state is Normal, so maximized, minimized and fullscreen windows
		/// keep their current placement.
		/// </summary>
		protected override void PlatformSetWindowedBounds(Rectangle InWindowedBounds)
		{
			if (WindowState != EWindowState.Normal)
			{
				return;
			}

			ESetWindowPosFlags WindowBounds = BORDER_STYLE_FLAGS;

			User32.SetWindowPos(_Window, new HWND(IntPtr.Zero), InWindowedBounds.X, InWindowedBounds.Y, InWindowedBounds.Width, InWindowedBounds.Height, WindowBounds);

			// Shows the window again after the frame change when it was visible.
			if (IsShown)
			{
				User32.ShowWindow(_Window, EShowWindowMode.Show);
			}
		}
		protected override void PlatformSetFullscreen()
		{
			PlatformSetBorderStyle();

			// Covers the whole monitor, not just its work area.
			Rectangle WindowMonitor = GetWindowMonitor().MonitorRect;
			ESetWindowPosFlags WindowBounds = BORDER_STYLE_FLAGS;

			User32.SetWindowPos(_Window, new HWND(IntPtr.Zero), WindowMonitor.X, WindowMonitor.Y, WindowMonitor.Width, WindowMonitor.Height, WindowBounds);

			if (IsShown)
			{
				User32.ShowWindow(_Window, EShowWindowMode.Show);
			}
		}
		/// <summary>
		/// Applies the styles and the stored windowed bounds first, so a later maximize restores to
		/// those bounds.
		/// </summary>
		protected override void PlatformSetWindowed(bool InMaximized)
		{
			PlatformSetBorderStyle();
			PlatformSetWindowedBounds(WindowedBounds);

			if (InMaximized)
			{
				User32.ShowWindow(_Window, EShowWindowMode.ShowMaximized);
			}
		}
		protected override void PlatformClipCursor(bool InClip)
		{
			if (!InClip)
			{
				User32.ClipCursor(IntPtr.Zero);
				return;
			}

			Point ClientOrigin = PlatformPointToScreen(Point.Empty);
			// The clip rectangle is filled as left, top, right and bottom edges, which is why the
			// origin is added to the graphics size.
			Rectangle ClipBounds = new Rectangle(ClientOrigin.X, ClientOrigin.Y, ClientOrigin.X + Graphics.Width, ClientOrigin.Y + Graphics.Height);
		
			User32.ClipCursor(ref ClipBounds);
		}
		protected override void PlatformReadMessages()
		{
			// In event-rendered mode it blocks until one message arrives and handles only that
			// one. Otherwise it drains every queued message for the window without waiting.
			if (IsEventRendered)
			{
				User32.GetMessage(out MSG Msg, _Window, 0U, 0U);
				ReadMessage(ref Msg);

				return;
			}

			while (User32.PeekMessage(out MSG Msg, _Window, 0U, 0U, ERemoveMessage.Remove))
			{
				ReadMessage(ref Msg);
			}
		}
		protected override void PlatformSendRenderEvent()
		{
			User32.RedrawWindow(_Window, IntPtr.Zero, IntPtr.Zero, ERedrawWindowFlags.Invalidate);
		}

		/// <summary>
		/// Returns zero for handled messages. Any message that none of the if/else branches handles
		/// goes to DefWindowProc.
		/// </summary>
		private IntPtr WndProc(IntPtr InWindow, EWindowMessage InMessage, IntPtr InWParam, IntPtr InLParam)
		{
			// Returning zero for system key messages keeps the default processing from acting on
			// them.
			if (InMessage == EWindowMessage.SysKeyDown || InMessage == EWindowMessage.SysKeyUp)
			{
				return IntPtr.Zero;
			}

			// Raw keyboard and mouse message(s) need to be read outside the peek message queue
			if (InMessage == EWindowMessage.Input)
			{
				// The Input check is a separate if, so after the raw data is read the message
				// still reaches the final else and DefWindowProc.
				InputMessage(InLParam);
			}
			// Regular form message(s)
			if (InMessage == EWindowMessage.Move)
			{
				MoveMessage(InLParam);
			}
			else if (InMessage == EWindowMessage.Size)
			{
				SizeMessage(InWParam, InLParam);
			}
			else if (InMessage == EWindowMessage.Activate)
			{
				// The low word of wParam is nonzero for any kind of activation and zero for
				// deactivation.
				UpdateFocus(User32.LoWord(InWParam) > 0);
			}
			else if (InMessage == EWindowMessage.Char)
			{
				KeyPressMessage(InWParam);
			}
			else if (InMessage == EWindowMessage.MouseLeave)
			{
				OnMouseLeave(EventArgs.Empty);
			}
			else if (InMessage == EWindowMessage.SetCursor && User32.LoWord(InLParam) == HT_CLIENT)
			{
				User32.SetCursor(new HCURSOR(ShowCursor ? CursorType : Cursor.Instance.Hidden));
				// Returning 1 stops the default processing from setting the class cursor over the
				// client area.
				return new IntPtr(1);
			}
			else if (InMessage == EWindowMessage.Destroy)
			{
				CloseMessage();
				// Posts a quit message with exit code 0 after the base close handling has run.
				User32.PostQuitMessage(0);
			}
			else
			{
				// Return default message
				return User32.DefWindowProc(new HWND(InWindow), InMessage, new WPARAM(InWParam), new LPARAM(InLParam));
			}

			return IntPtr.Zero;
		}
		/// <summary>
		/// Fullscreen states get a topmost popup with no frame. Windowed states get frame bits from
		/// the border style, and every state gets the clip flags. Win32 uses the same bit for the
		/// group style and the minimize box on top-level windows, so Group here turns the minimize
		/// box on.
		/// </summary>
		private void GetWindowStyles(EWindowBorderStyle InBorderStyle, EWindowState InWindowState, out EWindowStyle OutStyle, out EWindowStyleEx OutStyleEx)
		{
			OutStyle = EWindowStyle.None;
			OutStyleEx = EWindowStyleEx.None;

			if (InWindowState == EWindowState.BorderlessFullscreen || InWindowState == EWindowState.Fullscreen)
			{
				OutStyle |= EWindowStyle.Popup | EWindowStyle.SysMenu;
				OutStyleEx |= EWindowStyleEx.TopMost;
			}
			else
			{
				if (InWindowState == EWindowState.Minimized)
				{
					OutStyle |= EWindowStyle.Iconic;
				}
				if (InWindowState == EWindowState.Maximized)
				{
					OutStyle |= EWindowStyle.Maximize;
				}
				if (InBorderStyle == EWindowBorderStyle.None)
				{
					OutStyle |= EWindowStyle.Popup;
				}
				else if (InBorderStyle == EWindowBorderStyle.Fixed3D)
				{
					// This assigns instead of or-ing, but the extended style is still None at this
					// point, so nothing is lost.
					OutStyleEx = EWindowStyleEx.ClientEdge;
				}
				else if (InBorderStyle == EWindowBorderStyle.Sizable)
				{
					OutStyle |= EWindowStyle.SizeBox;
				}
				if (InBorderStyle != EWindowBorderStyle.None)
				{
					OutStyle |= EWindowStyle.Border | EWindowStyle.DlgFrame | EWindowStyle.SysMenu;

					if (!ShowIcon)
					{
						OutStyleEx |= EWindowStyleEx.DlgModalFrame;
					}
				}
			}

			OutStyle |= EWindowStyle.ClipChildren | EWindowStyle.ClipSiblings;

			if (MinimizeBox)
			{
				OutStyle |= EWindowStyle.Group;
			}
			if (MaximizeBox)
			{
				OutStyle |= EWindowStyle.MaximizeBox;
			}
		}
		/// <summary>
		/// Any size type other than Restored or Minimized maps to Maximized. SizeMessage filters it
		/// down to those three before calling.
		/// </summary>
		private EWindowState GetWindowState(ESizeType InType)
		{
			if (InType == ESizeType.Restored)
			{
				return EWindowState.Normal;
			}
			else if (InType == ESizeType.Minimized)
			{
				return EWindowState.Minimized;
			}

			return EWindowState.Maximized;
		}
		private MONITORINFO GetActiveMonitor()
		{
			IntPtr MonitorPtr = User32.MonitorFromPoint(Cursor.Instance.Position, EDefaultMonitor.Primary);

			return GetMonitorFromPtr(MonitorPtr);
		}
		private MONITORINFO GetWindowMonitor()
		{
			IntPtr MonitorPtr = User32.MonitorFromWindow(_Window, EDefaultMonitor.Primary);

			return GetMonitorFromPtr(MonitorPtr);
		}
		/// <summary>
		/// The struct's size field must be set before GetMonitorInfo fills it. Both rectangles
		/// arrive as edges and are turned into width and height: a monitor spanning 1920 to 3840
		/// becomes X 1920, Width 1920.
		/// </summary>
		private MONITORINFO GetMonitorFromPtr(IntPtr InMonitorPtr)
		{
			MONITORINFO Monitor = new MONITORINFO(MONITORINFO.SIZE);

			User32.GetMonitorInfo(InMonitorPtr, ref Monitor);

			Monitor.MonitorRect = Monitor.MonitorRect.Increase(-Monitor.MonitorRect.X, -Monitor.MonitorRect.Y);
			Monitor.WorkRect = Monitor.WorkRect.Increase(-Monitor.WorkRect.X, -Monitor.WorkRect.Y);

			return Monitor;
		}
		/// <summary>
		/// Quit messages are neither translated nor dispatched.
		/// </summary>
		private void ReadMessage(ref MSG InMsg)
		{
			EWindowMessage Message = (EWindowMessage)InMsg.Message;

			if (Message == EWindowMessage.Quit)
			{
				return;
			}

			// Skipping TranslateMessage keeps a character message from being made for this key
			// down. That consumes the flag KeyDownMessage set while a raw input message was
			// dispatched.
			if (Message == EWindowMessage.KeyDown && _IgnoreNextKeyPress)
			{
				_IgnoreNextKeyPress = false;
			}
			else
			{
				User32.TranslateMessage(ref InMsg);
			}

			User32.DispatchMessage(ref InMsg);
		}
		private void InputMessage(IntPtr InLParam)
		{
			uint Size = RAWINPUT.SIZE;

			User32.GetRawInputData(new HRAWINPUT(InLParam), ERawInputCommand.Input, out RAWINPUT RawInput, ref Size, RAWINPUTHEADER.SIZE);

			if (RawInput.Header.Type == (uint)ERawInputType.Keyboard)
			{
				KeyboardInputMessage(RawInput.Data.Keyboard);
			}
			else if (RawInput.Header.Type == (uint)ERawInputType.Mouse)
			{
				MouseInputMessage(RawInput.Data.Mouse);
			}
		}
		private void KeyboardInputMessage(RAWKEYBOARD InKeyboard)
		{
			EInput Key = EInput.Invalid;

			// Explicitly ignore fake-shift as described in https://blogs.msdn.microsoft.com/oldnewthing/20060126-01/?p=32513/
			if (InKeyboard.VKey == 255)
			{
				return;
			}

			// The E0 prefix marks extended keys, so 0x100 is added to keep them apart from
			// non-extended keys with the same make code.
			if ((InKeyboard.Flags & (ushort)ERawKeyboard.RI_KEY_E0) != 0)
			{
				InKeyboard.MakeCode += 0x100;
			}
			if ((InKeyboard.Flags & (ushort)ERawKeyboard.RI_KEY_E1) != 0)
			{
				// An E1 prefix with the left control make code is read as Pause.
				if (InKeyboard.MakeCode == (uint)EWindowsScanCode.KeyLControl)
				{
					InKeyboard.MakeCode = (ushort)EWindowsScanCode.KeyPause;
				}
			}

			// If no scan code is given, use Windows Virtual-Key instead
			if (InKeyboard.MakeCode == 0)
			{
				if (!Enum.IsDefined(typeof(EWindowsKeyCode), (int)InKeyboard.VKey))
				{
					return;
				}

				// It should be impossible to throw here as our indexing is corrected above with the "IsDefined" check
				Key = EnumMapper.Get<EInput>((EWindowsKeyCode)InKeyboard.VKey);
			}
			// Else, use Windows Scan Code instead
			else
			{
				if (!Enum.IsDefined(typeof(EWindowsScanCode), (int)InKeyboard.MakeCode))
				{
					return;
				}

				// It should be impossible to throw here as our indexing is corrected above with the "IsDefined" check
				Key = EnumMapper.Get<EInput>((EWindowsScanCode)InKeyboard.MakeCode);
			}

			if (InKeyboard.Message == (uint)EWindowMessage.KeyDown || InKeyboard.Message == (uint)EWindowMessage.SysKeyDown)
			{
				KeyDownMessage(Key);
			}
			else if(InKeyboard.Message == (uint)EWindowMessage.KeyUp || InKeyboard.Message == (uint)EWindowMessage.SysKeyUp)
			{
				KeyUpMessage(Key);
			}
		}
		private void MouseInputMessage(RAWMOUSE InMouse)
		{
			// Only relative motion with a nonzero delta raises a raw move event, so
			// absolute-position reports are not passed on.
			if (InMouse.Flags == (ushort)ERawMouse.MOUSE_MOVE_RELATIVE)
			{
				if (InMouse.LastX != 0 || InMouse.LastY != 0)
				{
					OnMouseMoveRaw(new RawMouseEventArgs(InMouse.LastX, InMouse.LastY));
				}
			}

			// The low 16 bits of Buttons hold the button transition flags, and the high 16 bits
			// hold the wheel delta used below.
			int ButtonFlags = InMouse.Buttons & 0xFFFF;

			EWindowsMouseButton ButtonDown = (EWindowsMouseButton)(ButtonFlags & (int)EWindowsMouseButton.Mask);
			EWindowsMouseButton ButtonUp = (EWindowsMouseButton)(ButtonFlags & (int)EWindowsMouseButton.MaskUp);

			if (ButtonDown != EWindowsMouseButton.None)
			{
				OnMouseDown(new MouseEventArgs(EnumMapper.Get<EInput>(ButtonDown), KeyModifiers, 0, MouseX, MouseY));
			}
			if (ButtonUp != EWindowsMouseButton.None)
			{
				// Each button's up flag is one bit above its down flag, so shifting right by one
				// gives the down value that the enum mapping knows.
				OnMouseUp(new MouseEventArgs(EnumMapper.Get<EInput>((EWindowsMouseButton)((int)ButtonUp >> 1)), KeyModifiers, 0, MouseX, MouseY));
			}
			if ((ButtonFlags & (int)EWindowsMouseButton.Wheel) != 0)
			{
				OnMouseWheel(new MouseEventArgs(EInput.Invalid, KeyModifiers, InMouse.Buttons >> 16, MouseX, MouseY));
			}
		}
		/// <summary>
		/// The key down event is raised only when the preview did not handle it. Either a handled
		/// result or a suppress request makes the next key down skip character generation.
		/// </summary>
		private void KeyDownMessage(EInput InKey)
		{
			PreviewKeyDownEventArgs Args = new PreviewKeyDownEventArgs(InKey, KeyModifiers);

			OnPreviewKeyDown(Args);

			if (!Args.Handled)
			{
				OnKeyDown(Args);
			}

			if (Args.Handled || Args.SuppressKeyPress)
			{
				_IgnoreNextKeyPress = true;
			}
		}
		private void KeyUpMessage(EInput InKey)
		{
			OnKeyUp(new KeyEventArgs(InKey, KeyModifiers));
		}
		private void KeyPressMessage(IntPtr InWParam)
		{
			OnKeyPress(new KeyPressEventArgs((char)InWParam.ToInt32()));
		}
		private void MoveMessage(IntPtr InLParam)
		{
			// Maximize and minimize changes are found by asking the window directly, since a move
			// message does not carry the state.
			if (!IsFullscreen && WindowState != EWindowState.Maximized && User32.IsZoomed(_Window))
			{
				UpdateWindowState(EWindowState.Maximized);
			}
			else if (WindowState != EWindowState.Minimized && User32.IsIconic(_Window))
			{
				UpdateWindowState(EWindowState.Minimized);
			}

			if (WindowState != EWindowState.Minimized)
			{
				// The lParam holds the client area's new position, and the current client size is
				// kept.
				UpdateBounds(new Rectangle(User32.GetXParam(InLParam), User32.GetYParam(InLParam), ClientBounds.Width, ClientBounds.Height));
			}
		}
		/// <summary>
		/// Fullscreen keeps its state through size messages. Other states take the new state from
		/// wParam, and any state but minimized takes the new client size from lParam.
		/// </summary>
		private void SizeMessage(IntPtr InWParam, IntPtr InLParam)
		{
			if (!IsFullscreen)
			{
				ESizeType SizeType = (ESizeType)InWParam.ToInt32();

				if (SizeType == ESizeType.Maximized || SizeType == ESizeType.Minimized || SizeType == ESizeType.Restored)
				{
					UpdateWindowState(GetWindowState(SizeType));
				}
			}

			if (WindowState != EWindowState.Minimized)
			{
				// Low and high words of lParam are the new client width and height, and the
				// current client position is kept.
				UpdateBounds(new Rectangle(ClientBounds.X, ClientBounds.Y, User32.LoWord(InLParam), User32.HiWord(InLParam)));
			}
		}
	}
}
