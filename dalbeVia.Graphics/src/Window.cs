using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using dalbeVia.Core;
using Timer = System.Timers.Timer;

namespace dalbeVia.Graphics
{
	public abstract class Window : CoreDisposable
	{
		#region Constants

		public const float DEFAULT_ACTIVE_TARGET_FPS = 60;

		public const float DEFAULT_BACKGROUND_TARGET_FPS = 10;

		protected const string FAILED_TEXT = "failed!";

		protected const float ONE_SECOND = 1;

		protected const int WHEEL_DELTA = 120;

		#endregion Constants

		#region Fields

		#region State

		private EWindowBorderStyle _WindowedBorderStyle;

		private EWindowState _WindowState;

		private WindowOptions _Options;

		#endregion State

		#region Resources

		private WindowSynchronizationContext _SyncContext;

		private CursorType _CursorType;

		private Timer _BackgroundTimer;

		private Stopwatch _FrameDeltaTimer;

		private Stopwatch _RenderDeltaTimer;

		#endregion Resources

		#region Status

		private Rectangle _Bounds;

		private Rectangle _WindowedBounds;

		private Rectangle _ClientBounds;

		private Rectangle _WindowedClientBounds;

		private float _ActiveTargetFPS;

		private float _BackgroundTargetFPS;

		private float _MinDeltaTime;

		private float _AverageFPSTimer;

		private float _AverageFPSSum;

		private float _CurrentMinFrameTime;

		private float _CurrentMaxFrameTime;

		private int _AverageFPSCounter;

		private bool _IsRunning;

		private bool _IsShown;

		private bool _IsChangingState;

		private bool _IsMouseOnWindow;

		private bool _ShowCursor;

		private bool _ContainCursor;

		private bool _Focused;

		private bool _ShowIcon;

		private bool _MinimizeBox;

		private bool _MaximizeBox;

		private bool _IsEventRendered;

		private bool _IsInvalidated;

		private EWindowState _SavedWindowState;

		private bool _SavedMaximized;

		#endregion Status

		#region Input

		private Dictionary<EInput, float> _InputState;

		private Dictionary<EInput, float> _LastInputState;

		private int _RawDeltaX;

		private int _RawDeltaY;

		private int _LastMouseX;

		private int _LastMouseY;

		#endregion Input

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets a handle to the device context
		/// </summary>
		public abstract IntPtr DeviceContext { get; }

		/// <summary>
		/// Gets a handle to the window
		/// </summary>
		public abstract IntPtr Handle { get; }

		/// <summary>
		/// Gets or sets the window's title
		/// </summary>
		public abstract string Text { get; set; }

		/// <summary>
		/// Gets the border style of the window
		/// </summary>
		public EWindowBorderStyle WindowedBorderStyle
		{
			get
			{
				return _WindowedBorderStyle;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_WindowedBorderStyle == value)
					return;

				_WindowedBorderStyle = value;
				PlatformSetBorderStyle();
			}
		}

		/// <summary>
		/// Gets or sets the window state
		/// </summary>
		public EWindowState WindowState
		{
			get => _WindowState;
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));

				_WindowState = value;
				SetWindowState();
			}
		}

		/// <summary>
		/// Gets or sets the window bounds from a windowed context
		/// </summary>
		public Rectangle WindowedBounds
		{
			get => _WindowedBounds;
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_WindowedBounds != value)
					PlatformSetWindowedBounds(_WindowedBounds = value);
			}
		}

		/// <summary>
		/// Gets or sets the window location from a windowed context
		/// </summary>
		public Point WindowedLocation
		{
			get => _WindowedBounds.Location;
			set => WindowedBounds = new Rectangle(value.X, value.Y, _WindowedBounds.Width, _WindowedBounds.Height);
		}

		/// <summary>
		/// Gets or sets the window size from a windowed context
		/// </summary>
		public Size WindowedSize
		{
			get => _WindowedBounds.Size;
			set => WindowedBounds = new Rectangle(_WindowedBounds.X, _WindowedBounds.Y, value.Width, value.Height);
		}

		/// <summary>
		/// Gets or sets the client size from a windowed context
		/// </summary>
		public Size WindowedClientSize
		{
			get
			{
				return new Size(_WindowedClientBounds.Width, _WindowedClientBounds.Height);
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_WindowedClientBounds.Size != value)
				{
					_WindowedClientBounds = new Rectangle(_WindowedClientBounds.Location, value);
					// Changing the client size resizes the window to the outer bounds needed to
					// fit it, which goes through the WindowedBounds setter.
					WindowedBounds = PlatformAdjustBounds(_WindowedClientBounds);
				}
			}
		}

		/// <summary>
		/// Gets or set the cursor type
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public CursorType CursorType
		{
			get
			{
				return _CursorType;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_CursorType == value)
					return;

				_CursorType = value;
				// A hidden cursor keeps its stored type, and the ShowCursor setter applies that
				// type when the cursor is shown again.
				if (Handle != IntPtr.Zero && _ShowCursor)
					Cursor.Instance.SetType(Handle, _CursorType);
			}
		}

		/// <summary>
		/// Gets or sets the whether to show the cursor
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool ShowCursor
		{
			get
			{
				return _ShowCursor;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_ShowCursor == value)
					return;

				_ShowCursor = value;
				if (Handle != IntPtr.Zero)
					Cursor.Instance.SetType(Handle, _ShowCursor ? _CursorType : Cursor.Instance.Hidden);
			}
		}

		/// <summary>
		/// Gets or sets the whether to cage the cursor
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool ContainCursor
		{
			get
			{
				return _ContainCursor;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_ContainCursor == value)
					return;

				_ContainCursor = value;
				PlatformClipCursor(_ContainCursor);
			}
		}

		/// <summary>
		/// Gets or sets the active frame rate target in frames per second
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public float ActiveTargetFPS
		{
			get
			{
				return _ActiveTargetFPS;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_ActiveTargetFPS == value)
					return;

				// Negative targets clamp to zero, which means no frame cap. _MinDeltaTime is then
				// 0, and Paint renders on every pass.
				_ActiveTargetFPS = Math.Max(value, 0);

				// Check of value is zero to avoid division by zero and
				// minimize overhead
				_MinDeltaTime = value > 0 ? 1.0f / value : 0;
			}
		}

		/// <summary>
		/// Gets or sets the background frame rate target in frames per second
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public float BackgroundTargetFPS
		{
			get
			{
				return _BackgroundTargetFPS;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_BackgroundTargetFPS == value)
					return;

				_BackgroundTargetFPS = Math.Max(value, 0);
				// At 10 fps the interval is 100 ms. A target of 0 divides to infinity before the
				// cast.
				BackgroundTimer.Interval = (int)(1000.0f / _BackgroundTargetFPS);
			}
		}

		/// <summary>
		/// Gets or sets whether to show the window icon on the taskbar when not in fullscreen mode
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool ShowIcon
		{
			get
			{
				return _ShowIcon;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_ShowIcon == value)
					return;

				_ShowIcon = value;
				PlatformSetBorderStyle();
			}
		}

		/// <summary>
		/// Gets or sets whether the minimize button is displayed in non-fullscreen mode
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool MinimizeBox
		{
			get
			{
				return _MinimizeBox;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_MinimizeBox == value)
					return;

				_MinimizeBox = value;
				PlatformSetBorderStyle();
			}
		}

		/// <summary>
		/// Gets or sets whether the maximize button is displayed in non-fullscreen mode
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool MaximizeBox
		{
			get
			{
				return _MaximizeBox;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_MaximizeBox == value)
					return;

				_MaximizeBox = value;
				PlatformSetBorderStyle();
			}
		}

		/// <summary>
		/// Gets or sets whether the window should be re-rendered on-demand or not
		/// <para>
		/// The window must be running
		/// </para>
		/// </summary>
		public bool IsEventRendered
		{
			get
			{
				return _IsEventRendered;
			}
			set
			{
				if (!_IsRunning)
					throw new InvalidOperationException(nameof(_IsRunning));
				else if (_IsEventRendered == value)
					return;

				_IsEventRendered = value;
			}
		}

		/// <summary>
		/// Gets the graphics device
		/// </summary>
		public GraphicsDevice Graphics
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the current frames per second
		/// </summary>
		public float CurrentFPS
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the average frames per second of the last rendered second
		/// </summary>
		public float AverageFPS
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the total time in millseconds the last frame took
		/// </summary>
		public float FrameTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the lowest frame time in milliseconds of the last rendered second, includes hitch
		/// </summary>
		public float MinFrameTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the highest frame time in milliseconds of the last rendered second, includes hitch
		/// </summary>
		public float MaxFrameTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the last mouse buttons pressed
		/// </summary>
		public EInput PressedButtons
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the last key modifiers pressed
		/// </summary>
		public EKeyModifiers KeyModifiers
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the x-coordinate of the last mouse position relative to the window's client bounds
		/// </summary>
		public int MouseX
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the y-coordinate of the last mouse position relative to the window's client bounds
		/// </summary>
		public int MouseY
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the window bounds
		/// </summary>
		public Rectangle Bounds => _Bounds;

		/// <summary>
		/// Gets the client bounds
		/// </summary>
		public Rectangle ClientBounds => _ClientBounds;

		/// <summary>
		/// Gets the window location
		/// </summary>
		public Point Location => _Bounds.Location;

		/// <summary>
		/// Gets the window size
		/// </summary>
		public Size Size => _Bounds.Size;

		/// <summary>
		/// Gets the client size
		/// </summary>
		public Size ClientSize => _ClientBounds.Size;

		/// <summary>
		/// Gets the left bounds of the window
		/// </summary>
		public int Left => _Bounds.Left;

		/// <summary>
		/// Gets the right bounds of the window
		/// </summary>
		public int Right => _Bounds.Right;

		/// <summary>
		/// Gets the top bounds of the window
		/// </summary>
		public int Top => _Bounds.Top;

		/// <summary>
		/// Gets the bottom bounds of the window
		/// </summary>
		public int Bottom => _Bounds.Bottom;

		/// <summary>
		/// Gets the width of the window
		/// </summary>
		public int Width => _Bounds.Width;

		/// <summary>
		/// Gets the height of the window
		/// </summary>
		public int Height => _Bounds.Height;

		/// <summary>
		/// Gets whether the window is fullscreen
		/// </summary>
		public bool IsFullscreen => _WindowState == EWindowState.BorderlessFullscreen || _WindowState == EWindowState.Fullscreen;

		/// <summary>
		/// Gets whether the window is running in the background
		/// </summary>
		public bool IsBackground => _BackgroundTimer != null && _BackgroundTimer.Enabled;

		/// <summary>
		/// Gets whether the window has input focus
		/// </summary>
		public bool Focused => _Focused;

		protected WindowOptions Options => _Options;

		protected Timer BackgroundTimer => _BackgroundTimer;

		protected Stopwatch FrameDeltaTimer => _FrameDeltaTimer;

		protected Stopwatch RenderDeltaTimer => _RenderDeltaTimer;

		protected bool IsRunning => _IsRunning;

		protected bool IsShown => _IsShown;

		#endregion Properties

		#region Events

		public event Action<float> Tick;

		public event Action<float> Render;

		public event EventHandler Resize;

		public event EventHandler ResizeBegin;

		public event EventHandler ResizeEnd;

		public event EventHandler Shown;

		public event EventHandler Closed;

		public event EventHandler GotFocus;

		public event EventHandler LostFocus;

		public event EventHandler MouseEnter;

		public event EventHandler MouseLeave;

		public event EventHandler<PreviewKeyDownEventArgs> PreviewKeyDown;

		public event EventHandler<KeyEventArgs> KeyDown;

		public event EventHandler<KeyEventArgs> KeyUp;

		public event EventHandler<KeyPressEventArgs> KeyPress;

		public event EventHandler<MouseEventArgs> MouseMove;

		public event EventHandler<MouseEventArgs> MouseDown;

		public event EventHandler<MouseEventArgs> MouseUp;

		public event EventHandler<MouseEventArgs> MouseWheel;

		public event EventHandler<RawMouseEventArgs> MouseMoveRaw;

		public event EventHandler<InputEventArgs> Input;

		public event EventHandler<AverageEventArgs> AverageTimeElapsed;

		#endregion Events

		#region Methods

		public abstract Point PlatformPointToClient(Point InPoint);

		public abstract Point PlatformPointToScreen(Point InPoint);

		public abstract bool PlatformCreate(GraphicsDeviceOptions InGraphicsOptions, IntPtr InPixelFormatPtr);

		protected abstract Rectangle PlatformGetInitialClientBounds(GraphicsDeviceOptions InOptions);

		protected abstract Rectangle PlatformAdjustBounds(Rectangle InBounds);

		protected abstract void PlatformCenter();

		protected abstract void PlatformShow();

		protected abstract void PlatformHide();

		protected abstract void PlatformClose();

		protected abstract void PlatformSetBorderStyle();

		protected abstract void PlatformSetWindowedBounds(Rectangle InWindowedBounds);

		protected abstract void PlatformSetFullscreen();

		protected abstract void PlatformSetWindowed(bool InMaximized);

		protected abstract void PlatformClipCursor(bool InClip);

		protected abstract void PlatformReadMessages();

		protected abstract void PlatformSendRenderEvent();

		/// <summary>
		/// Invalidates the window, causing a render event to occur
		/// </summary>
		public void Invalidate()
		{
			_IsInvalidated = true;
			PlatformSendRenderEvent();
		}

		/// <summary>
		/// Sets the windows location such that it occurs in the center of the screen
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public void Center()
		{
			// Ensure the platform code is initialized
			if (DeviceContext == IntPtr.Zero)
				throw new InvalidOperationException("DeviceContext");
			else if (Handle == IntPtr.Zero)
				throw new InvalidOperationException("Handle");

			PlatformCenter();
		}

		public void ToggleFullscreen(bool InBorderless)
		{
			// Leaving fullscreen restores the last non-minimized state recorded by
			// UpdateWindowState.
			WindowState = IsFullscreen ? _SavedWindowState : (InBorderless ? EWindowState.BorderlessFullscreen : EWindowState.Fullscreen);
		}

		/// <summary>
		/// Shows the window
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public void Show()
		{
			// Ensure the platform code is initialized
			if (DeviceContext == IntPtr.Zero)
				throw new InvalidOperationException("DeviceContext");
			else if (Handle == IntPtr.Zero)
				throw new InvalidOperationException("Handle");

			_IsShown = true;

			PlatformShow();
			OnShown(EventArgs.Empty);
		}

		/// <summary>
		/// Hides the window
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public void Hide()
		{
			// Ensure the platform code is initialized
			if (DeviceContext == IntPtr.Zero)
				throw new InvalidOperationException(nameof(DeviceContext));
			else if (Handle == IntPtr.Zero)
				throw new InvalidOperationException(nameof(Handle));

			_IsShown = false;

			PlatformHide();
		}

		/// <summary>
		/// Closes the window
		/// </summary>
		public void Close()
		{
			PlatformClose();
			OnClosed(EventArgs.Empty);
		}

		/// <summary>
		/// Runs the window with a test graphics context
		/// </summary>
		/// <param name="InGraphics"></param>
		public void RunTest(GraphicsDevice InGraphics)
		{
			// This sets fixed 1024 by 768 bounds and marks the window running without creating a
			// platform window or a message loop.
			_Bounds = _WindowedBounds = new Rectangle(0, 0, 1024, 768);
			_ClientBounds = _WindowedClientBounds = new Rectangle(0, 0, 1024, 768);

			Graphics = InGraphics;
			Graphics.State.ViewportRectangle = new Rectangle(0, 0, 1024, 768);

			_IsRunning = true;
		}

		/// <summary>
		/// Runs the window with the supplied graphics context
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		public void Run(GraphicsDevice InGraphics)
		{
			if (InGraphics is null)
				throw new ArgumentNullException(nameof(InGraphics));
			else if (_IsRunning)
				throw new InvalidOperationException(nameof(_IsRunning));
			// Ensure the platform code is initialized before this step
			else if (DeviceContext == IntPtr.Zero)
				throw new InvalidOperationException(nameof(DeviceContext));
			else if (Handle == IntPtr.Zero)
				throw new InvalidOperationException(nameof(Handle));

			// Start window setup
			_WindowedBorderStyle = Options.BorderStyle;

			_CursorType = Cursor.Instance.Default;

			// Initialize window client and window bounds without resizing the window
			// This is required to ensure window size is correct
			_ClientBounds = _WindowedClientBounds = PlatformGetInitialClientBounds(InGraphics.Options);
			_Bounds = _WindowedBounds = PlatformAdjustBounds(_ClientBounds);

			// Starting from the extreme values means the first rendered frame sets both the
			// minimum and the maximum.
			_CurrentMinFrameTime = float.MaxValue;
			_CurrentMaxFrameTime = float.MinValue;
			// End window setup

			// Start running
			_IsRunning = true;

			// Make sure this thread's queue is set correctly
			SynchronizationContext.SetSynchronizationContext(_SyncContext);

			// Setup graphics; the device was made before the client bounds were known
			Graphics = InGraphics;
			Graphics.State.ViewportRectangle = new Rectangle(0, 0, _ClientBounds.Width, _ClientBounds.Height);

			// Set update and render intervals
			ActiveTargetFPS = DEFAULT_ACTIVE_TARGET_FPS;
			BackgroundTargetFPS = DEFAULT_BACKGROUND_TARGET_FPS;

			if (Options.StartPosition == EWindowStartPosition.CenterScreen)
				Center();

			// The field is assigned directly because the WindowState setter would apply the state
			// before the border style below.
			_WindowState = Options.State;

			// Retrieve a rendering context and call the window create code
			PlatformSetBorderStyle();
			SetWindowState();

			// Force a handle to be created before rendering occurs
			if (!_IsEventRendered)
				PlatformReadMessages();

			Show();

			// Start message loop
			MessageLoop();
		}

		/// <summary>
		/// All EInput values are seeded in the constructor, so this lookup does not throw for any
		/// defined input.
		/// </summary>
		public float GetInputAmount(EInput InInput) => _InputState[InInput];

		/// <summary>
		/// Gets whether the specified input is pressed
		/// </summary>
		/// <param name="InKey"></param>
		/// <returns></returns>
		public bool IsKeyDown(EInput InKey) => _InputState[InKey] != 0;

		/// <summary>
		/// Gets whether the specified input is not pressed
		/// </summary>
		/// <param name="InKey"></param>
		/// <returns></returns>
		public bool IsKeyUp(EInput InKey) => _InputState[InKey] == 0;

		/// <summary>
		/// Sets the cursor position relative to the host screen
		/// </summary>
		/// <param name="InX"></param>
		/// <param name="InY"></param>
		public void SetAbsoluteCursorPosition(int InX, int InY)
		{
			// Set the cursors position relative to the host screen
			Cursor.Instance.Position = new Point(InX, InY);

			// Always update LastMouseX and LastMouseY so we do not invoke any
			// fake mouse events
			_LastMouseX = InX;
			_LastMouseY = InY;
		}

		/// <summary>
		/// Sets the cursor position relative to the window
		/// </summary>
		/// <param name="InX"></param>
		/// <param name="InY"></param>
		public void SetRelativeCursorPosition(int InX, int InY)
		{
			Point ClientOrigin = PlatformPointToScreen(Point.Empty);
			SetAbsoluteCursorPosition(ClientOrigin.X + InX, ClientOrigin.Y + InY);
		}

		/// <summary>
		/// Centers the cursor in the middle of the window
		/// </summary>
		public void CenterCursor() => SetRelativeCursorPosition(Graphics.Width / 2, Graphics.Height / 2);

		#endregion Methods

		#region Internal

		protected Window(WindowOptions InWindowOptions)
		{
			Log.Default.WriteLine($"Creating {GetType().Name}...");
			_Options = InWindowOptions;
			_SyncContext = new WindowSynchronizationContext();

			_BackgroundTimer = new Timer();
			// Elapsed fires on a thread-pool thread, so background paints are posted to the
			// message loop's queue and run on its thread, forced so that they render.
			_BackgroundTimer.Elapsed += (InSender, InArgs) => _SyncContext.Post(InState => Paint(true), null);

			_FrameDeltaTimer = new Stopwatch();
			_RenderDeltaTimer = new Stopwatch();

			_ShowCursor = true;
			_ShowIcon = true;
			_MinimizeBox = _Options.MinimizeBox;
			_MaximizeBox = _Options.MaximizeBox;
			_IsEventRendered = _Options.IsEventRendered;

			_InputState = new Dictionary<EInput, float>();
			_LastInputState = new Dictionary<EInput, float>();

			// Enum values can repeat for aliased members, so the key is checked before adding.
			foreach (EInput Input in Enum.GetValues(typeof(EInput)))
				if (!_InputState.ContainsKey(Input))
				{
					_InputState.Add(Input, 0);
					_LastInputState.Add(Input, 0);
				}
		}

		protected override void Dispose(bool InDisposing)
		{
			if (!InDisposing)
				return;

			_BackgroundTimer?.Dispose();
			Graphics?.Dispose();

			Log.Default.WriteLine($"Destroying {GetType().Name}...");
		}

		/// <summary>
		/// Force a render round to occur, typically used when an external object triggers a repaint.
		/// </summary>
		/// <param name="InForceRender"></param>
		protected virtual void Paint(bool InForceRender)
		{
			// Start timers if neecessary
			if (!_FrameDeltaTimer.IsRunning)
				_FrameDeltaTimer.Start();
			if (!_RenderDeltaTimer.IsRunning)
				_RenderDeltaTimer.Start();

			// RenderDelta is read before either stopwatch restarts, so it spans the whole gap
			// since the last rendered frame, not since the last tick.
			float RenderDelta = (float)_RenderDeltaTimer.Elapsed.TotalSeconds;

			// In the background only the timer's forced paints render, at its rate
			bool ShouldRender = BackgroundTimer.Enabled ? InForceRender : (_IsEventRendered ? _IsInvalidated : ((_MinDeltaTime == 0 || RenderDelta >= _MinDeltaTime) || InForceRender));
			float DeltaTime = (float)_FrameDeltaTimer.Elapsed.TotalSeconds;

			// Fast exit to avoid timer resets and ticks
			if (!_IsEventRendered && !ShouldRender && !BackgroundTimer.Enabled)
				return;
			else
				_FrameDeltaTimer.Restart();

			OnTickInput(DeltaTime);
			OnTick(DeltaTime);

			// A tick handler may have closed the window, which disposed the device
			if (IsDisposed)
				return;

			if (ShouldRender)
			{
				// We no longer need an invalidation resend
				_IsInvalidated = false;

				_RenderDeltaTimer.Restart();
				OnRender(RenderDelta);

				// Flip back and front buffers
				Graphics.Present();

				// Update frame time from old stopwatch
				FrameTime = (float)_FrameDeltaTimer.Elapsed.TotalMilliseconds;

				// Update min/max frame times of the current second
				if (FrameTime < _CurrentMinFrameTime)
					_CurrentMinFrameTime = FrameTime;
				if (FrameTime > _CurrentMaxFrameTime)
					_CurrentMaxFrameTime = FrameTime;

				// Update frames render, this also updates FPS min/max
				SetFramesPerSecond(RenderDelta);
			}
		}

		protected virtual void SetWindowState()
		{
			// While this flag is set, UpdateBounds does not overwrite the windowed bounds. Resizes
			// caused by entering fullscreen therefore leave the saved windowed size intact.
			_IsChangingState = true;

			if (_WindowState == EWindowState.BorderlessFullscreen || _WindowState == EWindowState.Fullscreen)
				PlatformSetFullscreen();
			else
				PlatformSetWindowed(_WindowState == EWindowState.Maximized || _SavedMaximized);

			// Clip the cursor if it was enabled
			PlatformClipCursor((_WindowState == EWindowState.Fullscreen || _ContainCursor) && Focused);
			_IsChangingState = false;
		}

		protected virtual void SetBackground(bool InBackground)
		{
			if (InBackground)
				BackgroundTimer.Start();
			else
				BackgroundTimer.Stop();
		}

		protected virtual void OnTickInput(float InDeltaTime)
		{
			// Moves and wheel amounts are per-tick impulses, so they are zeroed before this tick's
			// events are raised.
			_InputState[EInput.MouseMoveX] = 0;
			_InputState[EInput.MouseMoveY] = 0;

			// Clear wheel input
			_InputState[EInput.MouseWheelUp] = 0;
			_InputState[EInput.MouseWheelDown] = 0;
			_InputState[EInput.MouseWheel] = 0;

			Point MousePos = PlatformPointToClient(Cursor.Instance.Position);
			MouseX = MousePos.X;
			MouseY = MousePos.Y;

			// Comparing with the last position avoids a move event every tick.
			// SetAbsoluteCursorPosition updates the last position so that programmatic moves do
			// not count.
			if (MouseX != _LastMouseX || MouseY != _LastMouseY)
			{
				// Invoke legacy method, Input will not work with mouse move amounts
				OnMouseMove(new MouseEventArgs(PressedButtons, KeyModifiers, 0, MouseX, MouseY));

				// Update last positions
				_LastMouseX = MousePos.X;
				_LastMouseY = MousePos.Y;
			}

			// Invoke raw movement input
			if (_RawDeltaX != 0)
				OnInput(new InputEventArgs(EInput.MouseMoveX, KeyModifiers, _RawDeltaX, 0));

			if (_RawDeltaY != 0)
				OnInput(new InputEventArgs(EInput.MouseMoveY, KeyModifiers, _RawDeltaY, 0));

			// Reset raw input deltas
			_RawDeltaX = _RawDeltaY = 0;
		}

		protected virtual void OnTick(float InDeltaTime)
		{
			Tick?.Invoke(InDeltaTime);
		}

		protected virtual void OnRender(float InDeltaTime)
		{
			Render?.Invoke(InDeltaTime);
		}

		protected virtual void OnResize(EventArgs InArgs)
		{
			// Set the graphics viewport rectangle has it does not detect resize events, and try not to check for nulls
			if (Graphics != null)
				Graphics.State.ViewportRectangle = new Rectangle(0, 0, _ClientBounds.Width, _ClientBounds.Height);

			Resize?.Invoke(this, InArgs);
		}

		protected virtual void OnResizeBegin(EventArgs InArgs)
		{
			ResizeBegin?.Invoke(this, InArgs);
		}

		protected virtual void OnResizeEnd(EventArgs InArgs)
		{
			ResizeEnd?.Invoke(this, InArgs);
		}

		protected virtual void OnShown(EventArgs InArgs)
		{
			Shown?.Invoke(this, InArgs);
		}

		protected virtual void OnClosed(EventArgs InArgs)
		{
			Closed?.Invoke(this, InArgs);
		}

		protected virtual void OnGotFocus(EventArgs InArgs)
		{
			// Cage the cursor if in fullscreen mode
			if (_WindowState == EWindowState.Fullscreen || _ContainCursor)
				PlatformClipCursor(true);

			GotFocus?.Invoke(this, InArgs);
		}

		protected virtual void OnLostFocus(EventArgs InArgs)
		{
			// Unclip cursor
			PlatformClipCursor(false);

			LostFocus?.Invoke(this, InArgs);

			// Reset all inputs to be "off"
			List<EInput> ResetInputs = new List<EInput>();

			// Mouse-move axes are skipped because they are deltas cleared every tick, not held
			// inputs.
			foreach (KeyValuePair<EInput, float> Pair in _InputState)
				if (Pair.Value != 0 && Pair.Key != EInput.MouseMoveX && Pair.Key != EInput.MouseMoveY)
					ResetInputs.Add(Pair.Key);

			foreach (EInput InputToRelease in ResetInputs)
				OnInput(new InputEventArgs(InputToRelease, EKeyModifiers.None, 0, _InputState[InputToRelease]));
		}

		protected virtual void OnMouseEnter(EventArgs InArgs)
		{
			MouseEnter?.Invoke(this, InArgs);
		}

		protected virtual void OnMouseLeave(EventArgs InArgs)
		{
			// The flag is cleared so the next detected move raises MouseEnter again.
			_IsMouseOnWindow = false;
			MouseLeave?.Invoke(this, InArgs);
		}

		protected virtual void OnPreviewKeyDown(PreviewKeyDownEventArgs InArgs)
		{
			PreviewKeyDown?.Invoke(this, InArgs);
		}

		protected virtual void OnKeyPress(KeyPressEventArgs InArgs)
		{
			KeyPress?.Invoke(this, InArgs);
		}

		protected virtual void OnKeyDown(KeyEventArgs InArgs)
		{
			// Ignore this key
			if (!_InputState.ContainsKey(InArgs.Key))
				return;

			// Create input event
			InputEventArgs InputArgs = new InputEventArgs(InArgs.Key, KeyModifiers, 1, _LastInputState[InArgs.Key]);
			OnInput(InputArgs);

			// If this input was not handled, invoke the key event
			if (!InputArgs.Handled)
				KeyDown?.Invoke(this, InArgs);
			// Otherwise, swallow the key press to disable windows beep behavior
			else
				InArgs.SuppressKeyPress = true;
		}

		protected virtual void OnKeyUp(KeyEventArgs InArgs)
		{
			// Ignore this key
			if (!_InputState.ContainsKey(InArgs.Key))
				return;

			// Create input event
			InputEventArgs InputArgs = new InputEventArgs(InArgs.Key, KeyModifiers, 0, _LastInputState[InArgs.Key]);
			OnInput(InputArgs);

			// If this input was not handled, invoke the key event
			if (!InputArgs.Handled)
				KeyUp?.Invoke(this, InArgs);
			// Otherwise, swallow the key press to disable windows beep behavior
			else
				InArgs.SuppressKeyPress = true;
		}

		protected virtual void OnMouseMove(MouseEventArgs InArgs)
		{
			// Invoke enter/leave methods
			if (!_IsMouseOnWindow)
			{
				_IsMouseOnWindow = true;
				OnMouseEnter(InArgs);
			}

			// Delivery move method
			MouseMove?.Invoke(this, InArgs);
		}

		protected virtual void OnMouseDown(MouseEventArgs InArgs)
		{
			// Ignore this key
			if (!_InputState.ContainsKey(InArgs.Button))
				return;

			// Create input event
			OnInput(new InputEventArgs(InArgs.Button, KeyModifiers, 1, _LastInputState[InArgs.Button]));

			MouseDown?.Invoke(this, InArgs);
		}

		protected virtual void OnMouseUp(MouseEventArgs InArgs)
		{
			// Ignore this key
			if (!_InputState.ContainsKey(InArgs.Button))
				return;

			// Create input event
			OnInput(new InputEventArgs(InArgs.Button, KeyModifiers, 0, _LastInputState[InArgs.Button]));

			MouseUp?.Invoke(this, InArgs);
		}

		protected virtual void OnMouseWheel(MouseEventArgs InArgs)
		{
			// Determine if the wheel went up or down
			EInput Move = InArgs.Delta > 0 ? EInput.MouseWheelUp : EInput.MouseWheelDown;

			// Get number of clicks, by the delta
			int Clicks = (InArgs.Delta / WHEEL_DELTA);

			// Could be negative or positive
			OnInput(new InputEventArgs(EInput.MouseWheel, KeyModifiers, Clicks, 0));
			// The directional input gets the absolute click count, and MouseWheel keeps the sign.
			OnInput(new InputEventArgs(Move, KeyModifiers, Math.Abs(Clicks), 0));

			MouseWheel?.Invoke(this, InArgs);
		}

		protected virtual void OnMouseMoveRaw(RawMouseEventArgs InArgs)
		{
			// Update deltas to be delivered at a later time
			_RawDeltaX += InArgs.DeltaX;
			_RawDeltaY += InArgs.DeltaY;

			MouseMoveRaw?.Invoke(this, InArgs);
		}

		protected virtual void OnInput(InputEventArgs InArgs)
		{
			// Collect input amount
			_InputState[InArgs.Input] = InArgs.Amount;

			// Dispatch event
			Input?.Invoke(this, InArgs);

			// Cache this state after invocation
			_LastInputState[InArgs.Input] = _InputState[InArgs.Input];

			// Update pressed buttons
			PressedButtons = EInput.None;
			// Update common modifiers
			KeyModifiers = EKeyModifiers.None;

			if (_InputState[EInput.MouseLButton] > 0)
				PressedButtons |= EInput.MouseLButton;
			if (_InputState[EInput.MouseRButton] > 0)
				PressedButtons |= EInput.MouseRButton;
			if (_InputState[EInput.MouseMButton] > 0)
				PressedButtons |= EInput.MouseMButton;
			if (_InputState[EInput.MouseXButton1] > 0)
				PressedButtons |= EInput.MouseXButton1;
			if (_InputState[EInput.MouseXButton2] > 0)
				PressedButtons |= EInput.MouseXButton2;

			if (_InputState[EInput.KeyLShift] > 0 || _InputState[EInput.KeyRShift] > 0)
				KeyModifiers |= EKeyModifiers.Shift;
			if (_InputState[EInput.KeyLAlt] > 0 || _InputState[EInput.KeyRAlt] > 0)
				KeyModifiers |= EKeyModifiers.Alt;
			if (_InputState[EInput.KeyLControl] > 0 || _InputState[EInput.KeyRControl] > 0)
				KeyModifiers |= EKeyModifiers.Control;
			if (_InputState[EInput.KeyLWindows] > 0 || _InputState[EInput.KeyRWindows] > 0)
				KeyModifiers |= EKeyModifiers.Windows;
		}

		protected virtual void OnAverageTimeElapsed(AverageEventArgs InArgs)
		{
			AverageTimeElapsed?.Invoke(this, InArgs);
		}

		protected void MessageLoop()
		{
			// CloseMessage disposes the window, which ends this loop. The check after reading
			// messages keeps Paint from running on a disposed window.
			while (!IsDisposed)
			{
				// Dispatch any waiting events
				_SyncContext.ProcessQueue();

				// This will read the platform specific messages
				// This method needs to exit if any message occurred, to ensure we can process a quit command
				// If nothing is in the queue, exit instead...
				PlatformReadMessages();

				// If we should exit, exit instead of rendering
				if (IsDisposed)
					break;

				// This will perform any rendering duty the window needs
				Paint(false);
			}
		}

		protected void UpdateWindowState(EWindowState InWindowState)
		{
			// The saved state never records Minimized, so ToggleFullscreen and restores return to
			// the last visible state. _SavedMaximized changes only for Normal and Maximized.
			_WindowState = InWindowState;
			if (_WindowState == EWindowState.Normal || _WindowState == EWindowState.Maximized)
				_SavedMaximized = _WindowState == EWindowState.Maximized;
			if (_WindowState != EWindowState.Minimized)
				_SavedWindowState = _WindowState;

			// The early return always fires, because _WindowState was just assigned InWindowState,
			// so the branch below is never reached.
			if (IsFullscreen || _WindowState == InWindowState)
				return;
			else if (_WindowState == EWindowState.Minimized)
			{
				WindowState = _SavedWindowState;
				return;
			}
		}

		protected void UpdateBounds(Rectangle InClientBounds)
		{
			// Calculate the window bounds needed for that client bounds
			_Bounds = PlatformAdjustBounds(InClientBounds);
			_ClientBounds = InClientBounds;

			// Store origin window bounds if we are supposed to
			if (!_IsChangingState && _WindowState == EWindowState.Normal)
			{
				_WindowedBounds = _Bounds;
				_WindowedClientBounds = _ClientBounds;
			}

			// The resize handler runs before Invalidate, so the viewport already matches the new
			// client size when the render event is sent.
			OnResize(EventArgs.Empty);
			Invalidate();
		}

		protected void UpdateFocus(bool InFocused)
		{
			// Repeated notifications of the same focus state raise no events.
			if (_Focused == InFocused)
				return;

			_Focused = InFocused;
			if (InFocused)
				OnGotFocus(EventArgs.Empty);
			else
				OnLostFocus(EventArgs.Empty);
		}

		protected void CloseMessage()
		{
			Dispose();
		}

		#region Framerate

		private void SetFramesPerSecond(float InDeltaTime)
		{
			// This is not guarded against a zero delta. The first Paint starts the render
			// stopwatch and reads it at once, so the delta can be tiny and CurrentFPS very large
			// for that frame.
			CurrentFPS = 1.0f / InDeltaTime;

			_AverageFPSSum += CurrentFPS;
			_AverageFPSTimer += InDeltaTime;
			_AverageFPSCounter++;

			if (_AverageFPSTimer >= ONE_SECOND)
			{
				// One second is subtracted instead of zeroing, so any overshoot carries into the
				// next window. For example, a timer of 1.02 leaves 0.02 toward the next average.
				_AverageFPSTimer--;

				// Protect division by zero
				AverageFPS = _AverageFPSCounter > 0 ? _AverageFPSSum / _AverageFPSCounter : 0;
				MinFrameTime = _CurrentMinFrameTime;
				MaxFrameTime = _CurrentMaxFrameTime;
				OnAverageTimeElapsed(new AverageEventArgs(_AverageFPSCounter));

				// Reset counter and sum
				_AverageFPSSum = _AverageFPSCounter = 0;
				_CurrentMinFrameTime = float.MaxValue;
				_CurrentMaxFrameTime = float.MinValue;
			}
		}

		#endregion Framerate

		#endregion Internal
	}
}
