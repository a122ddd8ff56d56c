/*
 * Drives a real X11 window that runs the Forms desktop, by sending synthetic X events and reading
 * the results back. FormsWindow owns the window on a background thread, and its constructor
 * returns only after the first desktop render. Every read or change of control state goes through
 * OnWindow, which runs a delegate on that thread just after a render and blocks the test until it
 * is done. WaitUntil repeats such reads until a condition holds. One window serves the whole
 * collection, so tests read counters before acting and remove any control they add.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Graphics.Platform.X11;
using dalbeVia.OpenGL;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// A window whose desktop is built as GameCore builds it: content through a ContentManager
    /// with the device registered, a SpriteInstancer, the Desktop ticked and rendered each frame.
    /// It shows one form with a TextBox, two Buttons, a CheckBox and a ListView.
    /// </summary>
    public sealed class FormsWindow : IDisposable
    {
        /// <summary>
        /// Milliseconds allowed for every wait here: the first render, each OnWindow call,
        /// WaitUntil and the final join.
        /// </summary>
        public const int Timeout = 15000;

        public Window Window;
        public GraphicsDevice Graphics;
        public ContentManager Content;
        public Desktop Desktop;
        public Form Form;
        public TextBox TextBox;
        public Button OkButton;
        public Button CancelButton;
        public CheckBox CheckBox;
        public ListView ListView;
        /// <summary>
        /// Incremented by the button Click handlers on the window thread; tests read them through
        /// OnWindow and compare them with a value taken before acting.
        /// </summary>
        public int OkClicks;
        public int CancelClicks;
        public Exception RunError;

        /// <summary>
        /// Holds at most one pending action. The render handler takes it and clears it atomically,
        /// so each action runs once. volatile makes the test thread's write visible to the window
        /// thread.
        /// </summary>
        private volatile Action _OnRender;
        private readonly Thread _Thread;
        private readonly ManualResetEventSlim _Running = new ManualResetEventSlim();

        public FormsWindow()
        {
            // A background thread, so a window that never closes does not keep the test process
            // alive.
            _Thread = new Thread(Run) { IsBackground = true };
            _Thread.Start();
            // If Run threw, _Running was set early; the wait then returns at once and the RunError
            // assert reports the failure.
            Assert.True(_Running.Wait(Timeout), "the desktop was not rendered");
            Assert.Null(RunError);
        }

        private void Run()
        {
            try
            {
                Window = NativeWindowFactory.Create(WindowOptions.Default);
                Graphics = GraphicsDeviceFactory.Create<OGLGraphicsDevice>(Window, GraphicsDeviceOptions.Default);
                // The desktop and its controls are built on Shown; the Tick and Render handlers
                // below rely on Desktop.
                Window.Shown += (InSender, InArgs) => Setup();
                Window.Tick += InDelta => Desktop.Tick(InDelta);
                Window.Render += InDelta =>
                {
                    Graphics.Clear(Color.Black, EClearFlags.Color | EClearFlags.Depth);
                    Desktop.Render(InDelta);
                    // The pending OnWindow action runs after the desktop has drawn. It therefore
                    // sees the state of a finished frame, and a screenshot taken inside it
                    // includes the form.
                    Interlocked.Exchange(ref _OnRender, null)?.Invoke();
                    _Running.Set();
                };
                Window.Run(Graphics);
            }
            catch (Exception InException)
            {
                RunError = InException;
                _Running.Set();
            }
        }

        private void Setup()
        {
            string Base = AppContext.BaseDirectory;
            Content = new ContentManager();
            Content.RegisterDevice(Graphics);
            Texture2D DesktopTex = Content.Load<Texture2D>(Base + "Content/Textures/Forms/Desktop.png", new TextureOptions(ETextureFlags.None));
            SpriteFont DesktopFont = Content.Load<SpriteFont>(Base + "Content/Fonts/Desktop.hWf");
            Desktop = new Desktop(Graphics, new SpriteInstancer(Graphics), DesktopFont, DesktopTex);

            // The form sits at (40, 40), so screen column 10, which FormDrawsOverTheBackground
            // samples, lies left of it.
            Form = new Form(Desktop) { FormBorderStyle = EFormBorderStyle.FixedSingle, Text = "Forms", Location = new Point(40, 40), Size = new Size(400, 300) };
            // TabIndex 0 to 4 sets the focus order, so Tab from the TextBox lands on OkButton.
            TextBox = new TextBox { Location = new Point(8, 8), Size = new Size(240, 24), TabIndex = 0 };
            OkButton = new Button { Location = new Point(8, 40), Size = new Size(120, 32), Text = "OK", TabIndex = 1 };
            CancelButton = new Button { Location = new Point(136, 40), Size = new Size(120, 32), Text = "Cancel", TabIndex = 2 };
            CheckBox = new CheckBox { Location = new Point(8, 80), Size = new Size(16, 16), TabIndex = 3 };
            ListView = new ListView { Location = new Point(8, 104), Size = new Size(300, 140), TabIndex = 4 };
            ListView.Columns.Add(new ListView.Column("Name", 200, EContentAlignment.MiddleLeft));
            // Three rows; ClickOnListViewRowSelectsIt aims at the middle of the second one, index
            // 1.
            foreach (string Name in new[] { "zero", "one", "two" })
                ListView.Items.Add(new ListView.Item(new[] { Name }));
            OkButton.Click += (InSender, InArgs) => OkClicks++;
            CancelButton.Click += (InSender, InArgs) => CancelClicks++;
            Form.Controls.Add(TextBox);
            Form.Controls.Add(OkButton);
            Form.Controls.Add(CancelButton);
            Form.Controls.Add(CheckBox);
            Form.Controls.Add(ListView);
            // With focus in the TextBox, Return and Escape are expected to raise these two
            // buttons' Click handlers.
            Form.AcceptButton = OkButton;
            Form.CancelButton = CancelButton;
            Form.Show();
        }

        /// <summary>
        /// Runs the function on the window thread after the next desktop render and waits for it.
        /// </summary>
        public T OnWindow<T>(Func<T> InAction)
        {
            T Result = default;
            Exception Error = null;
            using ManualResetEventSlim Done = new ManualResetEventSlim();
            // Replaces any action that has not yet run. Result and Error are captured by the
            // closure and read only after Done is set.
            _OnRender = () =>
            {
                try { Result = InAction(); }
                catch (Exception InException) { Error = InException; }
                Done.Set();
            };
            Assert.True(Done.Wait(Timeout), "no render");
            // An exception on the window thread is rethrown here with the original as its inner
            // exception, so the test fails instead of hanging or passing.
            if (Error != null)
                throw new Exception("window thread", Error);
            return Result;
        }

        /// <summary>
        /// Waits until the condition, read on the window thread, holds.
        /// </summary>
        public void WaitUntil(Func<bool> InCondition, Func<string> InSeen)
        {
            DateTime End = DateTime.UtcNow.AddMilliseconds(Timeout);
            // Each check is its own OnWindow call, so it reads state after a fresh render; the
            // test thread sleeps 5 ms between checks.
            while (!OnWindow(InCondition))
            {
                if (DateTime.UtcNow > End)
                    throw new TimeoutException(OnWindow(InSeen));
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            // Skips the close when Run has already ended, because OnWindow would then wait Timeout
            // for a render that never comes.
            if (!_Thread.IsAlive)
                return;
            // Close is called on the window thread, after which Window.Run is expected to return
            // so that the join can finish.
            OnWindow(() => { Window.Close(); return 0; });
            _Thread.Join(Timeout);
        }
    }

    /// <summary>
    /// One FormsWindow is created for the whole collection and shared by its tests, which run one
    /// at a time because they send input to the same window.
    /// </summary>
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class FormsCollection : ICollectionFixture<FormsWindow>
    {
    }

    [Collection("Forms")]
    public class FormsTests
    {
        // X key codes: evdev code plus 8.
        private const uint Escape = 9, Tab = 23, Return = 36, LControl = 37, A = 38, B = 56, C = 54, V = 55, End = 115;
        /// <summary>
        /// The X core Control modifier bit, set in the state of events sent while Control is held.
        /// </summary>
        private const uint ControlMask = 4;

        /// <summary>
        /// Each sent event takes the next value, so timestamps strictly increase across all tests
        /// in the run.
        /// </summary>
        private static int _Time = 1;
        private readonly FormsWindow _Fixture;

        public FormsTests(FormsWindow InFixture)
        {
            _Fixture = InFixture;
        }

        private static void WithDisplay(Action<XDisplay> InAction)
        {
            XDisplay Display = X11.OpenDisplay(IntPtr.Zero);
            // A null display name connects to the display named by the environment; a zero handle
            // means no X server could be reached.
            Assert.NotEqual(IntPtr.Zero, (IntPtr)Display);
            try
            {
                InAction(Display);
                X11.Flush(Display);
            }
            finally
            {
                X11.CloseDisplay(Display);
            }
        }

        private void Send(XDisplay InDisplay, EXEventType InType, uint InKeyButton, uint InState = 0)
        {
            XEvent Event = new XEvent();
            Event.XKeyButton.Type = InType;
            Event.XKeyButton.Display = InDisplay;
            Event.XKeyButton.Window = _Fixture.Window.Handle;
            Event.XKeyButton.Time = (IntPtr)Interlocked.Increment(ref _Time);
            Event.XKeyButton.State = InState;
            Event.XKeyButton.KeyButton = InKeyButton;
            Event.XKeyButton.SameScreen = 1;
            // The mask passed to SendEvent decides which of the window's listening clients get the
            // event, so it follows the event type; any type other than the three named is sent as
            // a button release.
            EXEventMask Mask = InType switch
            {
                EXEventType.KeyPress => EXEventMask.KeyPress,
                EXEventType.KeyRelease => EXEventMask.KeyRelease,
                EXEventType.ButtonPress => EXEventMask.ButtonPress,
                _ => EXEventMask.ButtonRelease,
            };
            // SendEvent returns zero when the event could not be converted for sending, so a zero
            // fails the test here.
            Assert.NotEqual(0, X11.SendEvent(InDisplay, new XWindow(_Fixture.Window.Handle), 0, (IntPtr)(int)Mask, ref Event));
        }

        private void Keys(params uint[] InKeys)
        {
            WithDisplay(InDisplay =>
            {
                foreach (uint Key in InKeys)
                {
                    Send(InDisplay, EXEventType.KeyPress, Key);
                    Send(InDisplay, EXEventType.KeyRelease, Key);
                }
            });
        }

        private void CtrlKey(uint InKey)
        {
            WithDisplay(InDisplay =>
            {
                Send(InDisplay, EXEventType.KeyPress, LControl);
                // The key carries ControlMask in its state on both press and release, and so does
                // the final Control release, as a held modifier would.
                Send(InDisplay, EXEventType.KeyPress, InKey, ControlMask);
                Send(InDisplay, EXEventType.KeyRelease, InKey, ControlMask);
                Send(InDisplay, EXEventType.KeyRelease, LControl, ControlMask);
            });
        }

        /// <summary>
        /// Moves the real pointer over the point (the window polls it each tick), then clicks
        /// the left button there.
        /// </summary>
        private void ClickAt(Point InPoint)
        {
            MoveTo(InPoint);
            WithDisplay(InDisplay =>
            {
                Send(InDisplay, EXEventType.ButtonPress, 1);
                Send(InDisplay, EXEventType.ButtonRelease, 1);
            });
        }

        private void MoveTo(Point InPoint)
        {
            // With source window None the warp is unconditional; the target coordinates are
            // relative to the game window's origin.
            WithDisplay(InDisplay => X11.WarpPointer(InDisplay, new XWindow(IntPtr.Zero), new XWindow(_Fixture.Window.Handle), 0, 0, 0, 0, InPoint.X, InPoint.Y));
            // Waits until the window's own polled coordinates match, so the button events that
            // follow land on the intended point; on timeout the message shows the last position
            // seen.
            _Fixture.WaitUntil(() => _Fixture.Window.MouseX == InPoint.X && _Fixture.Window.MouseY == InPoint.Y,
                () => $"{_Fixture.Window.MouseX},{_Fixture.Window.MouseY}");
        }

        /// <summary>
        /// Uses integer halving: bounds at X 10, Y 20 with size 121 × 31 give (70, 35).
        /// </summary>
        private static Point Center(Rectangle InBounds) => new Point(InBounds.X + InBounds.Width / 2, InBounds.Y + InBounds.Height / 2);

        private void Focus(Control InControl)
        {
            // Sets focus directly on the window thread rather than by input, so a test starts from
            // a known control whatever earlier tests left behind.
            _Fixture.OnWindow(() => { _Fixture.Form.SetActiveControl(InControl); return 0; });
        }

        [Fact]
        public void FormDrawsOverTheBackground()
        {
            Rectangle Bounds = _Fixture.OnWindow(() => _Fixture.TextBox.ClippedBounds);
            byte[] Shot = _Fixture.OnWindow(() =>
            {
                using MemoryStream Stream = new MemoryStream();
                _Fixture.Graphics.SaveScreenShot(Stream);
                return Stream.ToArray();
            });
            // A copy of the frame is kept in the temp folder and overwritten on each run.
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "FormsTests.png"), Shot);

            using Png Image = PngImporterFactory.Create().Load(new MemoryStream(Shot));
            IntPtr Pixels = Image.LockBits();
            try
            {
                // Four bytes per pixel, so row Y starts Y × Width × 4 bytes into the locked
                // pixels; a 640-wide image puts row 100 at byte 256000.
                byte[] Row = new byte[Image.Width * 4];
                int Y = Bounds.Y + Bounds.Height / 2;
                Marshal.Copy(Pixels + Y * Image.Width * 4, Row, 0, Row.Length);
                // Left of the form the clear colour shows; inside the text box the form is drawn.
                Assert.Equal(new byte[] { 0, 0, 0 }, Row[(10 * 4)..(10 * 4 + 3)]);
                int X = Bounds.X + Bounds.Width / 2;
                // The three-byte ranges leave out each pixel's fourth byte; the text box centre
                // must differ from pure black.
                Assert.NotEqual(new byte[] { 0, 0, 0 }, Row[(X * 4)..(X * 4 + 3)]);
            }
            finally
            {
                Image.UnlockBits(Pixels);
            }
        }

        [Fact]
        public void TypedKeysReachTheFocusedTextBox()
        {
            Focus(_Fixture.TextBox);
            // The shared TextBox may still hold text from earlier tests, so it is emptied before
            // typing.
            _Fixture.OnWindow(() => _Fixture.TextBox.Text = "");

            Keys(A, B);

            _Fixture.WaitUntil(() => _Fixture.TextBox.Text == "ab", () => _Fixture.TextBox.Text);
        }

        [Fact]
        public void ClickOnButtonRaisesClick()
        {
            // Read first because other tests also press OK, so only the increase is checked.
            int Before = _Fixture.OnWindow(() => _Fixture.OkClicks);
            ClickAt(Center(_Fixture.OnWindow(() => _Fixture.OkButton.ClippedBounds)));

            _Fixture.WaitUntil(() => _Fixture.OkClicks == Before + 1, () => _Fixture.OkClicks.ToString());
        }

        [Fact]
        public void TabMovesTheFocusToTheNextControl()
        {
            Focus(_Fixture.TextBox);

            Keys(Tab);

            _Fixture.WaitUntil(() => _Fixture.Form.ActiveControl == _Fixture.OkButton, () => _Fixture.Form.ActiveControl?.GetType().Name);
        }

        [Fact]
        public void EnterAndEscapePressAcceptAndCancelButtons()
        {
            Focus(_Fixture.TextBox);
            (int Ok, int Cancel) = _Fixture.OnWindow(() => (_Fixture.OkClicks, _Fixture.CancelClicks));

            Keys(Return, Escape);

            _Fixture.WaitUntil(() => _Fixture.OkClicks == Ok + 1 && _Fixture.CancelClicks == Cancel + 1,
                () => $"{_Fixture.OkClicks - Ok} {_Fixture.CancelClicks - Cancel}");
        }

        [Fact]
        public void CopyAndPasteGoThroughTheX11Clipboard()
        {
            Assert.Equal("UnixClipboard", Clipboard.Instance.GetType().Name);
            Focus(_Fixture.TextBox);
            _Fixture.OnWindow(() => _Fixture.TextBox.Text = "copy");

            CtrlKey(A);
            CtrlKey(C);
            // The clipboard's owner thread takes the selection shortly after SetText.
            _Fixture.WaitUntil(() => Clipboard.Instance.GetText() == "copy", () => Clipboard.Instance.GetText());
            // End moves the caret past the text, so Ctrl+V appends instead of replacing the
            // selection and the text becomes "copycopy".
            Keys(End);
            CtrlKey(V);

            _Fixture.WaitUntil(() => _Fixture.TextBox.Text == "copycopy", () => _Fixture.TextBox.Text);

            // Text with characters of more than one UTF-8 byte arrives whole.
            _Fixture.OnWindow(() => _Fixture.TextBox.Text = "h\u00e9llo w\u00f6rld");
            CtrlKey(A);
            CtrlKey(C);
            _Fixture.WaitUntil(() => Clipboard.Instance.GetText() == "h\u00e9llo w\u00f6rld", () => Clipboard.Instance.GetText());
        }

        [Fact]
        public void DecoratedFormKeepsItsBoundsWhenMovedInPlaceOrMaximizedAndRestored()
        {
            (Rectangle Before, Rectangle Moved, Rectangle Restored) = _Fixture.OnWindow(() =>
            {
                // All steps run in one OnWindow call, so no tick or render falls between setting
                // the bounds and reading them.
                Rectangle Bounds = _Fixture.Form.Bounds;
                // Assigning the location the form already has is expected to leave Bounds
                // unchanged.
                _Fixture.Form.Location = Bounds.Location;
                Rectangle AfterMove = _Fixture.Form.Bounds;
                // Maximizing and then restoring is expected to bring back exactly the bounds held
                // before.
                _Fixture.Form.FormState = EFormState.Maximized;
                _Fixture.Form.FormState = EFormState.Normal;
                return (Bounds, AfterMove, _Fixture.Form.Bounds);
            });

            Assert.Equal(Before, Moved);
            Assert.Equal(Before, Restored);
        }

        [Fact]
        public void ClickOnScrollBarTrackBelowTheThumbPagesDown()
        {
            ScrollBar Bar = _Fixture.OnWindow(() =>
            {
                // Maximum 100 with LargeChange 10 means a page click should move Value off 0; the
                // wait only asks for any rise.
                var Scroll = new ScrollBar { Orientation = EOrientation.Vertical, Location = new Point(370, 100), Size = new Size(17, 150), Maximum = 100, LargeChange = 10 };
                _Fixture.Form.Controls.Add(Scroll);
                return Scroll;
            });

            try
            {
                Rectangle Bounds = _Fixture.OnWindow(() => Bar.ClippedBounds);
                // Just below the thumb, which sits at the top under the up arrow.
                ClickAt(new Point(Bounds.X + Bounds.Width / 2, Bounds.Y + 45));
                _Fixture.WaitUntil(() => Bar.Value > 0, () => Bar.Value.ToString());
            }
            finally
            {
                // Removed in finally so that later tests see the form as Setup built it.
                _Fixture.OnWindow(() => { _Fixture.Form.Controls.Remove(Bar); return 0; });
            }
        }

        [Fact]
        public void ToolTipShownOnHoverSitsAboveThePointer()
        {
            ToolTip Tip = _Fixture.OnWindow(() =>
            {
                var NewTip = new ToolTip { ShowAlways = true };
                NewTip.SetToolTip(_Fixture.CancelButton, "https://game.example/");
                return NewTip;
            });

            try
            {
                Point Pointer = Center(_Fixture.OnWindow(() => _Fixture.CancelButton.ClippedBounds));
                // (5, 5) lies outside the form at (40, 40), so the next move enters the button
                // from outside.
                MoveTo(new Point(5, 5));
                MoveTo(Pointer);
                _Fixture.WaitUntil(() => Tip.Visible, () => "hidden");
                // Placed from its own size on the first show, the tip ends at the pointer.
                Rectangle Bounds = _Fixture.OnWindow(() => Tip.Bounds);
                Assert.True(Bounds.Height > 0 && Bounds.Bottom <= Pointer.Y, $"{Bounds} over the pointer at {Pointer}");
            }
            finally
            {
                // Clears the tip's controls and hides it, so later hovers over the Cancel button
                // show nothing.
                _Fixture.OnWindow(() => { Tip.RemoveAll(); Tip.Hide(); return 0; });
            }
        }

        [Fact]
        public void ClickOnListViewRowSelectsIt()
        {
            Rectangle Rows = _Fixture.OnWindow(() => _Fixture.ListView.ClippedContentRectangle);
            // Row height is the item height plus padding above and below.
            int Row = _Fixture.OnWindow(() => _Fixture.ListView.ItemHeight + _Fixture.ListView.ItemPadding * 2);
            int Header = _Fixture.OnWindow(() => _Fixture.ListView.HeaderHeight);

            // One and a half rows below the header lands in the middle of the second row. With a
            // 20-pixel row that is Header + 30 below the content top, and 40 pixels in lies inside
            // the 200-wide Name column.
            ClickAt(new Point(Rows.X + 40, Rows.Y + Header + Row + Row / 2));

            _Fixture.WaitUntil(() => _Fixture.ListView.SelectedIndices.Count == 1 && _Fixture.ListView.SelectedIndices[0] == 1,
                () => string.Join(",", _Fixture.ListView.SelectedIndices));
        }

        [Fact]
        public void ClickOnComboBoxOpensItsListAndClickAgainClosesIt()
        {
            ComboBox Combo = _Fixture.OnWindow(() =>
            {
                var Box = new ComboBox { Location = new Point(260, 8), Size = new Size(120, 24) };
                Box.Items.Add("zero");
                Box.Items.Add("one");
                _Fixture.Form.Controls.Add(Box);
                return Box;
            });
            Point At = Center(_Fixture.OnWindow(() => Combo.ClippedBounds));

            try
            {
                ClickAt(At);
                // An open drop-down adds exactly one top control to the desktop; a second click at
                // the same point must close it and leave none.
                _Fixture.WaitUntil(() => Combo.DroppedDown && _Fixture.Desktop.TopControls.Count == 1, () => $"{Combo.DroppedDown} {_Fixture.Desktop.TopControls.Count}");
                ClickAt(At);
                _Fixture.WaitUntil(() => !Combo.DroppedDown && _Fixture.Desktop.TopControls.Count == 0, () => $"{Combo.DroppedDown} {_Fixture.Desktop.TopControls.Count}");
            }
            finally
            {
                _Fixture.OnWindow(() => { _Fixture.Form.Controls.Remove(Combo); return 0; });
            }
        }
    }
}
