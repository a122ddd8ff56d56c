/*
 * Creates a native window and OpenGL device on a background thread, runs the window's loop there,
 * counts ticks and renders, and queues every input and resize event for the test thread to read.
 * The "Graphics" collection shares one GraphicsWindow among its tests and runs them one at a time,
 * handing work to the window thread through the one-shot OnTick and OnRender slots. Input tests
 * open a second X connection, send events or resize requests to the window, then poll the queues
 * until a matching entry arrives. Closing is requested from a tick, and the test thread joins the
 * window thread until Run returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Graphics.Platform.X11;
using dalbeVia.OpenGL;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// A window made as the game makes it (NativeWindowFactory, GraphicsDeviceFactory with the
    /// OpenGL device), running its own loop on its own thread. Needs an X server (xvfb-run).
    /// </summary>
    public sealed class GraphicsWindow : IDisposable
    {
        /// <summary>
        /// Milliseconds used by the constructor's wait, InRender, Close's join and WaitFor's
        /// polling.
        /// </summary>
        public const int Timeout = 15000;

        public Window Window;
        public GraphicsDevice Graphics;
        /// <summary>
        /// RunError and the counters below are written on the window thread and read by the test
        /// thread.
        /// </summary>
        public Exception RunError;
        public int Ticks;
        public int Renders;
        public bool Closed;
        public readonly ConcurrentQueue<InputEventArgs> Inputs = new ConcurrentQueue<InputEventArgs>();
        public readonly ConcurrentQueue<Size> Resizes = new ConcurrentQueue<Size>();
        /// <summary>
        /// One-shot slots: the handlers take and clear them with Interlocked.Exchange, so each
        /// action runs on at most one tick or render, and setting a slot again before then replaces
        /// the waiting action.
        /// </summary>
        public volatile Action OnTick;
        public volatile Action OnRender;

        private readonly Thread _Thread;
        private readonly ManualResetEventSlim _Running = new ManualResetEventSlim();

        public GraphicsWindow()
        {
            _Thread = new Thread(Run) { IsBackground = true };
            _Thread.Start();
            // _Running is set once a render follows at least one tick, or when Run throws, so a
            // startup failure ends the wait early and then fails the RunError check.
            Assert.True(_Running.Wait(Timeout), "no frame was ticked and rendered");
            Assert.Null(RunError);
        }

        private void Run()
        {
            try
            {
                // The window, the device, the loop and every OnTick and OnRender action all run on
                // this same thread.
                Window = NativeWindowFactory.Create(WindowOptions.Default);
                Graphics = GraphicsDeviceFactory.Create<OGLGraphicsDevice>(Window, GraphicsDeviceOptions.Default);
                Window.Tick += InDelta =>
                {
                    Ticks++;
                    Interlocked.Exchange(ref OnTick, null)?.Invoke();
                };
                Window.Render += InDelta =>
                {
                    Renders++;
                    Interlocked.Exchange(ref OnRender, null)?.Invoke();
                    // Waiting for a tick as well as a render means the constructor returns only
                    // after both callbacks have fired.
                    if (Ticks > 0)
                        _Running.Set();
                };
                Window.Input += (InSender, InArgs) => Inputs.Enqueue(InArgs);
                // The queued value is the window's ClientSize read at the event, not the event
                // arguments.
                Window.Resize += (InSender, InArgs) => Resizes.Enqueue(Window.ClientSize);
                Window.Closed += (InSender, InArgs) => Closed = true;
                // Run blocks for the window's whole life; an exception from it is stored and still
                // releases the constructor.
                Window.Run(Graphics);
            }
            catch (Exception InException)
            {
                RunError = InException;
                _Running.Set();
            }
        }

        /// <summary>
        /// Runs the action on the window thread during the next render and waits for it.
        /// </summary>
        public T InRender<T>(Func<T> InAction)
        {
            T Result = default;
            Exception Error = null;
            using ManualResetEventSlim Done = new ManualResetEventSlim();
            // The action runs inside a render, and any exception is carried back and rethrown here
            // on the test thread, wrapped.
            OnRender = () =>
            {
                try { Result = InAction(); }
                catch (Exception InException) { Error = InException; }
                Done.Set();
            };
            Assert.True(Done.Wait(Timeout), "no render");
            if (Error != null)
                throw new Exception("window thread", Error);
            return Result;
        }

        /// <summary>
        /// Closes the window from a tick, as the game's Exit does, and waits for Run to return.
        /// </summary>
        public void Close()
        {
            // Returns early once the thread has ended, so Dispose after an explicit Close does
            // nothing.
            if (!_Thread.IsAlive)
                return;
            // Close is called from a tick so it runs on the window thread.
            OnTick = () => Window.Close();
            Assert.True(_Thread.Join(Timeout), "Run did not return after Close");
        }

        public void Dispose() => Close();
    }

    /// <summary>
    /// As a collection fixture, one GraphicsWindow is built for all tests in the collection and
    /// disposed after the last of them.
    /// </summary>
    [CollectionDefinition("Graphics", DisableParallelization = true)]
    public class GraphicsCollection : ICollectionFixture<GraphicsWindow>
    {
    }

    [Collection("Graphics")]
    public class GraphicsTests
    {
        private readonly GraphicsWindow _Fixture;

        public GraphicsTests(GraphicsWindow InFixture)
        {
            _Fixture = InFixture;
        }

        /// <summary>
        /// Another X client's connection, which sends events to the window and resizes it.
        /// </summary>
        private static void WithDisplay(Action<XDisplay> InAction)
        {
            // A zero display name makes Xlib open the display named by the DISPLAY environment
            // variable.
            XDisplay Display = X11.OpenDisplay(IntPtr.Zero);
            Assert.NotEqual(IntPtr.Zero, (IntPtr)Display);
            try
            {
                InAction(Display);
                // Flush sends the queued requests before the connection is closed.
                X11.Flush(Display);
            }
            finally
            {
                X11.CloseDisplay(Display);
            }
        }

        private void Send(XDisplay InDisplay, EXEventType InType, uint InKeyButton, EXEventMask InMask)
        {
            XEvent Event = new XEvent();
            Event.XKeyButton.Type = InType;
            Event.XKeyButton.Display = InDisplay;
            Event.XKeyButton.Window = _Fixture.Window.Handle;
            Event.XKeyButton.KeyButton = InKeyButton;
            Event.XKeyButton.SameScreen = 1;
            // Each event goes straight to the fixture's window with propagate off; XSendEvent
            // returns zero when the event cannot be converted for sending.
            Assert.NotEqual(0, X11.SendEvent(InDisplay, new XWindow(_Fixture.Window.Handle), 0, (IntPtr)(int)InMask, ref Event));
        }

        /// <summary>
        /// Every dequeued item is kept in OutSeen, including ones that do not match, and those are
        /// consumed, so successive waits must ask for events in the order they arrive, as the key
        /// test does for its five sends.
        /// </summary>
        private static T WaitFor<T>(ConcurrentQueue<T> InQueue, Func<T, bool> InMatch, List<T> OutSeen)
        {
            DateTime End = DateTime.UtcNow.AddMilliseconds(GraphicsWindow.Timeout);
            while (DateTime.UtcNow < End)
            {
                while (InQueue.TryDequeue(out T Item))
                {
                    OutSeen.Add(Item);
                    if (InMatch(Item))
                        return Item;
                }
                Thread.Sleep(5);
            }
            throw new TimeoutException("seen: " + string.Join(", ", OutSeen));
        }

        [Fact]
        public void WindowGetsCoreContextAndClearColorIsReadBackFromScreenShot()
        {
            // A core profile context of at least 3.3, as OGLContextFactory asks for.
            string Version = _Fixture.Graphics.Vendor.Version;
            Assert.Contains("Core Profile", Version);
            // The first space-separated token is the version number, so "4.5 (Core Profile) ..."
            // compares 4.5 against 3.3.
            Assert.True(new Version(Version.Split(' ')[0]) >= new Version(3, 3), Version);
            Assert.True(_Fixture.Ticks > 0 && _Fixture.Renders > 0);

            byte[] Shot = _Fixture.InRender(() =>
            {
                // Clear and screenshot happen in the same render, before the frame is presented.
                _Fixture.Graphics.Clear(Color.FromArgb(255, 200, 40, 90));
                using MemoryStream Stream = new MemoryStream();
                _Fixture.Graphics.SaveScreenShot(Stream);
                return Stream.ToArray();
            });

            using Png Image = PngImporterFactory.Create().Load(new MemoryStream(Shot));
            Assert.Equal(_Fixture.Window.ClientSize.Width, Image.Width);
            Assert.Equal(_Fixture.Window.ClientSize.Height, Image.Height);
            IntPtr Pixels = Image.LockBits();
            try
            {
                byte[] Pixel = new byte[4];
                // The offset is the middle pixel at 4 bytes each; for 640 by 480 it is (240 * 640
                // + 320) * 4 = 615680, and only its first three bytes, red, green and blue, are
                // compared.
                Marshal.Copy(Pixels + ((Image.Height / 2) * Image.Width + Image.Width / 2) * 4, Pixel, 0, 4);
                Assert.Equal(new byte[] { 200, 40, 90 }, Pixel[..3]);
            }
            finally
            {
                Image.UnlockBits(Pixels);
            }
        }

        [Fact]
        public void X11KeyAndButtonEventsReachInputAsEInput()
        {
            List<InputEventArgs> Seen = new List<InputEventArgs>();
            WithDisplay(InDisplay =>
            {
                // X key code 38 is evdev KEY_A (30) plus 8.
                Send(InDisplay, EXEventType.KeyPress, 38, EXEventMask.KeyPress);
                Send(InDisplay, EXEventType.KeyRelease, 38, EXEventMask.KeyRelease);
                Send(InDisplay, EXEventType.ButtonPress, 3, EXEventMask.ButtonPress);
                Send(InDisplay, EXEventType.ButtonRelease, 3, EXEventMask.ButtonRelease);
                Send(InDisplay, EXEventType.ButtonPress, 4, EXEventMask.ButtonPress);
            });

            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.KeyA && InArgs.Amount == 1, Seen);
            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.KeyA && InArgs.Amount == 0 && InArgs.LastAmount == 1, Seen);
            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.MouseRButton && InArgs.Amount == 1, Seen);
            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.MouseRButton && InArgs.Amount == 0, Seen);
            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.MouseWheelUp && InArgs.Amount == 1, Seen);
        }

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeRelativeMotionEvent(IntPtr InDisplay, int InX, int InY, IntPtr InDelay);

        [Fact]
        public void XInput2RawMotionReachesInputAsMouseMove()
        {
            List<InputEventArgs> Seen = new List<InputEventArgs>();
            // XTest sends one relative motion of 30 right and 20 up, which is expected back as
            // separate X and Y moves.
            WithDisplay(InDisplay => Assert.NotEqual(0, XTestFakeRelativeMotionEvent(InDisplay, 30, -20, IntPtr.Zero)));

            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.MouseMoveX && InArgs.Amount == 30, Seen);
            WaitFor(_Fixture.Inputs, InArgs => InArgs.Input == EInput.MouseMoveY && InArgs.Amount == -20, Seen);
        }

        [Fact]
        public void ResizeByAnotherClientReachesResize()
        {
            List<Size> Seen = new List<Size>();
            // The resize comes from another client, so it reaches the window as a server event.
            WithDisplay(InDisplay => X11.MoveResizeWindow(InDisplay, new XWindow(_Fixture.Window.Handle), 0, 0, 320, 200));

            WaitFor(_Fixture.Resizes, InSize => InSize == new Size(320, 200), Seen);
            // The device's width follows the new client size.
            Assert.Equal(320, _Fixture.Graphics.Width);
        }

        [Fact]
        public void PngLoadsAsTextureThroughTheDevice()
        {
            // TextureLoader creates every texture in the Color surface format, which the OpenGL
            // texture must accept.
            byte[] Pixels = new byte[2 * 2 * 4];
            // The array is pinned so Png can read it through a raw address; the pin is released
            // once the image is saved.
            GCHandle Handle = GCHandle.Alloc(Pixels, GCHandleType.Pinned);
            MemoryStream File = new MemoryStream();
            using (Png Image = new Png(2, 2, Handle.AddrOfPinnedObject()))
                Image.Save(File);
            Handle.Free();
            // Rewrapping the saved bytes gives a stream positioned at the start for the loader.
            File = new MemoryStream(File.ToArray());

            int Width = _Fixture.InRender(() =>
            {
                using ContentManager Content = new ContentManager();
                Content.RegisterDevice(_Fixture.Graphics);
                return Content.Load<Texture2D>(File).Width;
            });

            Assert.Equal(2, Width);

            // Pixels set from an array must cover the level, which the device reads whole.
            _Fixture.InRender(() =>
            {
                using Texture2D Texture = _Fixture.Graphics.CreateTexture2D(ESurfaceFormat.Color, 2, 2, false);
                // A 2 by 2 texture has 4 texels, so 3 colors are refused and 4 are accepted.
                Assert.Throws<ArgumentOutOfRangeException>(() => Texture.SetData(new Color[3]));
                Texture.SetData(new Color[4]);
                return 0;
            });
        }

        [Fact]
        public void CloseFromTickEndsRunWithoutException()
        {
            // A second window, not the shared fixture, so closing it leaves the other tests'
            // window running; Close returns only after Run has returned.
            GraphicsWindow Other = new GraphicsWindow();
            Other.Close();

            Assert.Null(Other.RunError);
            Assert.True(Other.Closed);
            Assert.True(Other.Window.IsDisposed);
        }
    }
}
