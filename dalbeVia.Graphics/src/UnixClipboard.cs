/*
 * Reads and writes the X11 CLIPBOARD selection as text over two display connections. GetText runs
 * on the caller's thread: it asks the current owner to convert the selection into a property on a
 * private window, waits for SelectionNotify and reads that property in chunks. SetText only stores
 * the text under _Sync; a background task on its own connection then claims CLIPBOARD and answers
 * other clients' SelectionRequest events with it. Reads wait on the setup handle until that task
 * has opened its connection.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.Graphics
{
    internal sealed class UnixClipboard : Clipboard
    {
        /// <summary>
        /// Pragma constants.
        /// </summary>
        const Int32 PROPERTY_READ_BUFFER_SIZE = 64;


        /// <summary>
        /// Connection and window used only by GetText on the caller's thread; the background task
        /// opens its own.
        /// </summary>
        readonly XDisplay _Display;
        readonly XWindow _Window;
        readonly Atom _StringAtom;
        readonly Atom _UTF8StringAtom;
        readonly Atom _ClipboardAtom;
        readonly Atom _XSelDataAtom;
        readonly Atom _TextAtom;

        object _Sync;
        /// <summary>
        /// Manual reset: the task sets it once and it stays set, so every later GetTextFor passes
        /// straight through.
        /// </summary>
        EventWaitHandle _SetupWaitHandle;
        /// <summary>
        /// Auto reset: SetText signals it to wake the task before its 10 ms wait runs out.
        /// </summary>
        AutoResetEvent _CopyWaitHandle;
        String _ClipboardText;
        Boolean _ClipboardTextChanged;


        /// <summary>
        /// Initializes a new instance of the <see cref="UnixClipboard"/> class.
        /// </summary>
        public UnixClipboard()
        {
            if (LibraryManager.Default == null || !LibraryManager.Default.Load<X11.Methods>())
                throw new LibraryException("X11");


            _Display = X11.OpenDisplay(IntPtr.Zero);
            _Window = X11.CreateSimpleWindow(_Display, X11.RootWindow(_Display, X11.DefaultScreen(_Display)), 0, 0, 1, 1, 0, 0, 0);

            _StringAtom = new Atom((IntPtr)EXInternedAtoms.String);
            // Interned with only-if-exists set, so it is zero when the server has no UTF8_STRING
            // atom; GetText and the task both check for that. STRING is predefined and needs no
            // interning.
            _UTF8StringAtom = X11.InternAtom(_Display, "UTF8_STRING", 1);
            _ClipboardAtom = X11.InternAtom(_Display, "CLIPBOARD", 0);
            _XSelDataAtom = X11.InternAtom(_Display, "XSEL_DATA", 0);
            _TextAtom = X11.InternAtom(_Display, "TEXT", 0);


            _Sync = new object();
            _SetupWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            _CopyWaitHandle = new AutoResetEvent(false);
            RunClipboardWindow();
        }


        /// <summary>
        /// Gets clipboard text content if present.
        /// </summary>
        /// <returns>Clipboard text.</returns>
        public override String GetText()
        {
            String Text = String.Empty;

            // UTF-8 is tried first; an empty result, whether refused, unavailable or really empty,
            // falls back to STRING.
            if (_UTF8StringAtom != IntPtr.Zero)
                Text = GetTextFor(_UTF8StringAtom);

            if (String.IsNullOrEmpty(Text))
                Text = GetTextFor(_StringAtom);

            return Text;
        }
        /// <summary>
        /// Sets clipboard text content.
        /// </summary>
        /// <param name="InText">Clipboard text.</param>
        public override void SetText(String InText)
        {
            lock (_Sync)
            {
                _ClipboardText = InText;
                _ClipboardTextChanged = true;
                _CopyWaitHandle.Set();
            }
        }


        /// <summary>
        /// Converts clipboard data to string using specified atom.
        /// </summary>
        /// <param name="InAtom">Atom to use for data conversion.</param>
        /// <returns>New <see cref="String"/> value.</returns>
        private String GetTextFor(Atom InAtom)
        {
            _SetupWaitHandle.WaitOne();

            String Text = String.Empty;

            // Asks the CLIPBOARD owner to store the data converted to InAtom in XSEL_DATA on
            // _Window; Sync flushes the request. When this process owns the selection, the owner
            // is the task's window on another connection, so the task can answer while this thread
            // blocks in NextEvent.
            X11.ConvertSelection(_Display, _ClipboardAtom, InAtom, _XSelDataAtom, _Window, IntPtr.Zero);
            X11.Sync(_Display, false);

            XEvent Event;
            // Takes the next event on this connection, whatever it is; anything other than
            // SelectionNotify yields an empty string.
            X11.NextEvent(_Display, out Event);


            if (Event.Type == EXEventType.SelectionNotify)
            {
                if (Event.XSelection.Selection != _ClipboardAtom)
                    return String.Empty;
                // A zero property means the owner could not convert to the requested target.
                if (Event.XSelection.Property == IntPtr.Zero)
                    return String.Empty;


                XDisplay EventDisplay = new XDisplay(Event.XSelection.Display);
                XWindow EventRequestor = new XWindow(Event.XSelection.Requestor);
                Atom EventProperty = new Atom(Event.XSelection.Property);

                Int32 RemainingBytes = 0;
                Int32 Offset = 0;

                do
                {
                    // The first pass asks for zero length, which returns the type and the
                    // remaining size in BytesAfter without data. Later passes ask for up to 64 and
                    // advance Offset by the amount asked, until BytesAfter reaches zero.
                    Int32 ReadAmount = Math.Min(PROPERTY_READ_BUFFER_SIZE, RemainingBytes);

                    IntPtr RetType;
                    Int32 Format;
                    IntPtr NItems, BytesAfter;
                    IntPtr PropPtr;
                    X11.GetWindowProperty(EventDisplay, EventRequestor, EventProperty, (IntPtr)Offset, (IntPtr)ReadAmount, 0, new Atom(IntPtr.Zero), out RetType, out Format, out NItems, out BytesAfter, out PropPtr);

                    RemainingBytes = BytesAfter.ToInt32();
                    Offset += ReadAmount;

                    // Only chunks typed UTF8_STRING or STRING are appended, each read up to its
                    // terminating zero, and only their buffers are freed here.
                    if (RetType == _UTF8StringAtom || RetType == _StringAtom)
                    {
                        Text += Marshal.PtrToStringAnsi(PropPtr);
                        X11.Free(PropPtr);
                    }

                } while (RemainingBytes > 0);

                // Deleting XSEL_DATA after reading leaves the property clear for the next request.
                X11.DeleteProperty(EventDisplay, EventRequestor, EventProperty);
            }

            return Text;
        }
        /// <summary>
        /// Creates hidden window and runs clipboard listener for <see cref="SetText(string)"/>.
        /// </summary>
        private void RunClipboardWindow()
        {
            // The task loops for the life of the process, holding its own display and window so it
            // can own the selection and answer requests apart from the caller's thread.
            Task.Factory.StartNew(() =>
            {
                XDisplay Display = X11.OpenDisplay(IntPtr.Zero);
                XWindow RootWindow = X11.CreateSimpleWindow(Display, X11.RootWindow(Display, X11.DefaultScreen(Display)), 0, 0, 1, 1, 0, 0, 0);

                // Replies to UTF8_STRING requests are typed STRING when the server lacks
                // UTF8_STRING.
                Atom UTF8StringAtom = (_UTF8StringAtom != IntPtr.Zero) ? _UTF8StringAtom : _StringAtom;

                _SetupWaitHandle.Set();


                while (true)
                {
                    // Wakes on SetText or after 10 ms, so ownership changes and pending events are
                    // handled within about that time.
                    _CopyWaitHandle.WaitOne(10);

                    lock (_Sync)
                    {
                        if (_ClipboardTextChanged)
                        {
                            // Claims CLIPBOARD for the task's window at CurrentTime (zero); other
                            // clients then send their requests to this connection.
                            X11.SetSelectionOwner(Display, _ClipboardAtom, RootWindow, IntPtr.Zero);
                            _ClipboardTextChanged = false;
                        }
                    }

                    // Pending is checked first so the loop never blocks in NextEvent and can still
                    // react to SetText.
                    if (X11.Pending(Display) > 0)
                    {
                        XEvent Event;
                        X11.NextEvent(Display, out Event);

                        if (Event.Type == EXEventType.SelectionRequest)
                        {
                            if (Event.XSelectionRequest.Selection == _ClipboardAtom)
                            {
                                // The reply copies requestor, selection, target, property and time
                                // from the request, so the requestor can match it to its
                                // ConvertSelection.
                                XEvent Notify = new XEvent()
                                {
                                    XSelection = new XSelectionEvent()
                                    {
                                        Type = EXEventType.SelectionNotify,
                                        Display = Event.XSelectionRequest.Display,
                                        Requestor = Event.XSelectionRequest.Requestor,
                                        Selection = Event.XSelectionRequest.Selection,
                                        Target = Event.XSelectionRequest.Target,
                                        Property = Event.XSelectionRequest.Property,
                                        Time = Event.XSelectionRequest.Time
                                    }
                                };


                                XDisplay EventDisplay = new XDisplay(Notify.XSelection.Display);
                                XWindow EventRequestor = new XWindow(Notify.XSelection.Requestor);
                                Atom EventProperty = new Atom(Notify.XSelection.Property);
                                IntPtr Target = Notify.XSelection.Target;
                                // Targets other than TEXT, STRING and UTF8_STRING, such as
                                // TARGETS, leave Result at zero and are answered with a zero
                                // property, meaning refusal.
                                Int32 Result = 0;

                                // TEXT and STRING requests both get STRING-typed data. The length
                                // of 8-bit data is in bytes.
                                if (Target == _TextAtom || Target == _StringAtom)
                                    Result = X11.ChangeProperty(EventDisplay, EventRequestor, EventProperty, _StringAtom, 8, LibDecl.PropModeReplace, _ClipboardText, System.Text.Encoding.UTF8.GetByteCount(_ClipboardText));

                                else if (Target == _UTF8StringAtom)
                                    Result = X11.ChangeProperty(EventDisplay, EventRequestor, EventProperty, UTF8StringAtom, 8, LibDecl.PropModeReplace, _ClipboardText, System.Text.Encoding.UTF8.GetByteCount(_ClipboardText));

                                else
                                    Notify.XSelection.Property = IntPtr.Zero;


                                // The notify is sent unless bit value 2 is set in the
                                // ChangeProperty result; SendEvent with no event mask delivers it
                                // to the requestor's client.
                                if ((Result & 2) == 0)
                                    X11.SendEvent(Display, EventRequestor, 0, IntPtr.Zero, ref Notify);
                            }
                        }
                    }
                }
            });
        }
    }
}
