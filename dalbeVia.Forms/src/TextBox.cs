/*
 * Implements an editable text box that keeps its text both as the Text string and as a list of
 * TextBoxLine objects, one per '\n'-separated line, and keeps the two in step. The nested Caret
 * holds the selection as an anchor index (Origin) plus a signed extension (Delta), and most edits
 * and caret moves convert between that flat index and a (column, line) position. Edit paths change
 * _Lines in place first, then set _IsInputChange before assigning Text so that OnTextChanged does
 * not rebuild the lines. UpdateBox ties things together in a fixed order: it measures visible
 * lines, places the caret, marks the selection, then syncs the scroll bars. Keyboard input arrives
 * through PreviewKeyDown and KeyPress, and mouse input arrives through press, move and wheel
 * handlers.
 */
using dalbeVia.Core;
using dalbeVia.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;

namespace dalbeVia.Forms
{
    public class TextBox : Control
    {
        /// <summary>
        /// Default character to use when no password character is set.
        /// </summary>
        private const char DEFAULT_PASS_CHAR = '\0';

        /// <summary>
        /// System default password character.
        /// </summary>
        private const char SYSTEM_PASS_CHAR = '•';

        /// <summary>
        /// Time span when scrolling after mouse position.
        /// </summary>
        private const float SCROLL_TIME = 0.25f;

        /// <summary>
        /// Maximum percentage when scrolling horizontally.
        /// </summary>
        private const float MAX_HORIZONTAL_SCROLL_PERCENT = 0.2f;

        /// <summary>
        /// Thickness of the scroll bars.
        /// </summary>
        private const int SCROLLBAR_SIZE = 17;

        /// <summary>
        /// Casing applied both to text typed in and to existing text when the setting changes to
        /// Lower or Upper.
        /// </summary>
        private ECharacterCasing _CharacterCasing;
        private EScrollBars _ScrollBars;
        /// <summary>
        /// One entry per '\n'-separated line of Text. It starts with one empty line and is rebuilt
        /// from Split, which yields at least one element, so _Lines[_Caret.IndexPosition.Y] has a
        /// line to index.
        /// </summary>
        private List<TextLine> _Lines;
        /// <summary>
        /// Restarted by every drag move outside the content area and reset inside it. Tick replays
        /// the current mouse arguments once it passes SCROLL_TIME seconds, so a held drag outside
        /// the box keeps moving the caret.
        /// </summary>
        private Stopwatch _ScrollTimer;
        /// <summary>
        /// Both bars are created once and only become child controls when UpdateScrollBars rebuilds
        /// Controls for a multiline box.
        /// </summary>
        private ScrollBar _VScroll;
        private ScrollBar _HScroll;
        private Caret _Caret;
        /// <summary>
        /// The active or inactive selection colour as a vector, switched on focus changes so that
        /// rendering does not convert the colour each frame.
        /// </summary>
        private Vector4 _SelectionColorVector;
        private Vector4 _CaretColorVector;
        private Color _ActiveSelectionColor;
        private Color _InactiveSelectionColor;
        private Color _CaretColor;
        /// <summary>
        /// Scroll position in pixels, subtracted from content-space positions to get on-screen
        /// positions. Scroll clamps X to a range that depends on alignment and can go negative for
        /// centre and right alignment.
        /// </summary>
        private Point _ScrollOffset;
        /// <summary>
        /// The ordered ends of the selection as (column, line), filled by UpdateSelection so that
        /// the start never comes after the end in text order.
        /// </summary>
        private Point _SelectionStartPos;
        private Point _SelectionEndPos;
        private string _PlaceholderText;
        /// <summary>
        /// Whole lines that fit in the content height, found by integer division: for example, 100
        /// px of content with a 16 px font gives 6.
        /// </summary>
        private int _MaxVisibleLines;
        /// <summary>
        /// Widest line measured so far, in pixels. TextBoxLine.Update only raises it; Clear sets it
        /// back to zero.
        /// </summary>
        private int _MaxLineWidth;
        /// <summary>
        /// The caret's content-space X, kept so that Up and Down stay in the same visual column
        /// when they pass through shorter lines.
        /// </summary>
        private int _PreservedX;
        private char _PasswordChar;
        private bool _UseSystemPasswordChar;
        private bool _Multiline;
        /// <summary>
        /// Set just before an edit assigns Text, telling OnTextChanged to keep the already-edited
        /// _Lines. OnTextChanged clears it again.
        /// </summary>
        private bool _IsInputChange;
        private bool _HasVertical;
        private bool _HasHorizontal;
        private bool _HideSelection;
        /// <summary>
        /// True only while OnUpDown moves the caret, so UpdateCaret does not overwrite _PreservedX.
        /// </summary>
        private bool _PreserveX;

        #region Fields

        /// <summary>
        /// Models the selection as an anchor (Origin) and a signed extension (Delta), with the
        /// caret at Origin + Delta. For example, Origin 5 and Delta -3 put the caret at 2 and
        /// select characters 2 to 5. Position fields cache the same points as (column, line) and in
        /// pixels, and the blink timer toggles visibility.
        /// </summary>
        public class Caret
        {
            /// <summary>
            /// Caret location in client space.
            /// </summary>
            public Point Location { get; set; }

            /// <summary>
            /// Normalized location with origin.
            /// </summary>
            public Point Offset { get; set; }

            /// <summary>
            /// Normalized text position with origin.
            /// </summary>
            public Point OriginPosition { get; set; }

            /// <summary>
            /// Text position.
            /// </summary>
            public Point IndexPosition { get; set; }

            /// <summary>
            /// Current caret change offset.
            /// </summary>
            public int Delta { get; set; }

            /// <summary>
            /// Caret box position to change from.
            /// </summary>
            public int Origin { get; set; }

            /// <summary>
            /// Caret blink timer.
            /// </summary>
            public float Timer { get; private set; }

            /// <summary>
            /// Time in which the caret is visible.
            /// </summary>
            private const float VISIBLE_TIME = 0.6f;

            private TextBox _Owner;
            private bool _Visible;

            /// <summary>
            /// Whether the caret is visible and should rendered.
            /// </summary>
            public bool Visible
            {
                get { return _Visible; }
                set
                {
                    // Skipping unchanged values avoids repainting the owner on every redundant
                    // set.
                    if (_Visible == value)
                        return;

                    _Visible = value;

                    _Owner.Invalidate();
                }
            }

            /// <summary>
            /// Can be lower than Origin when the selection was extended backwards.
            /// </summary>
            public int Index { get { return Origin + Delta; } }

            public Caret(TextBox InOwner)
            {
                Location = IndexPosition = Point.Empty;
                // Starts visible so the caret shows immediately after focus, before the first
                // blink.
                _Owner = InOwner; _Visible = true;
            }

            /// <summary>
            /// Resets the blink timer and sets <c>Visible</c> to true.
            /// </summary>
            public virtual void ResetVisible()
            {
                Timer = 0f; Visible = true;
            }

            /// <summary>
            /// Increments the blink timer and manages caret visibility.
            /// </summary>
            public virtual void Tick(float DeltaTime)
            {
                // Subtracting instead of zeroing keeps the leftover time: a timer of 0.5 plus a
                // 0.15 step becomes 0.05 and flips visibility.
                Timer += DeltaTime;
                if (Timer >= VISIBLE_TIME)
                {
                    Timer -= VISIBLE_TIME; Visible = !Visible;
                }
            }
        }

        /// <summary>
        /// A text line that takes its font and measuring from the owning box, works out its own
        /// horizontal Start from the box alignment, and caches the pixel span of its selected part
        /// for RenderContent.
        /// </summary>
        public class TextBoxLine : TextLine
        {
            private readonly TextBox _Owner;

            /// <summary>
            /// Starting position for selecting characters.
            /// </summary>
            public int SelectionStart { get; set; }

            /// <summary>
            /// Number of characters to include when selecting.
            /// </summary>
            public int SelectionLength { get; set; }

            /// <summary>
            /// Left and right pixel edges of the selected part in content space; RenderContent
            /// subtracts the scroll offset from them.
            /// </summary>
            public int SelectionX1 { get; private set; }

            public int SelectionX2 { get; private set; }

            /// <summary>
            /// Forwarding to the owner's Font means every line follows a font change without being
            /// rebuilt.
            /// </summary>
            protected override SpriteFont Font { get { return _Owner?.Font; } }

            /// <summary>
            /// The base gets a null font because the Font override above supplies it.
            /// </summary>
            public TextBoxLine(TextBox InOwner, string InText) : base(null, InText) => _Owner = InOwner;

            /// <summary>
            /// Updates the position of text and sets the maximum line width of the text box if changed.
            /// </summary>
            /// <param name="InIndex">Index of line.</param>
            /// <param name="InSizeChanged">Whether or not to update width and height.</param>
            public override bool Update(int InIndex, bool InSizeChanged)
            {
                // A size change left pending while the line was hidden is measured now too.
                bool SizeChanged = InSizeChanged || UpdateSize;
                // When the base update reports that nothing was done, the maximum width, alignment
                // and selection edges are left unchanged.
                if (!base.Update(InIndex, InSizeChanged))
                    return false;

                if (SizeChanged && Width > _Owner._MaxLineWidth)
                    _Owner._MaxLineWidth = Width++;

                // Start depends on alignment. With content Left 2 and Width 100 and a 40 px line,
                // centre gives 2 + 30 = 32, right gives 2 + 100 - 40 - 1 = 61, and left gives 2.
                int Flags = (int)_Owner.TextAlign;
                if ((Flags & TextBox.ALIGN_CENTER_MASK) > 0)
                    Start = _Owner.ContentRectangle.Left + (_Owner.ContentRectangle.Width - Width) / 2;
                else if ((Flags & TextBox.ALIGN_RIGHT_MASK) > 0)
                    Start = _Owner.ContentRectangle.Left + _Owner.ContentRectangle.Width - Width - 1;
                else
                    Start = _Owner.ContentRectangle.Left;

                // Selection edges are only recomputed when the stored range fits inside the line's
                // text; any other range keeps the previous edges.
                if (SelectionStart >= 0 &&
                    SelectionLength >= 0 &&
                    SelectionStart + SelectionLength <= Text.Length)
                {
                    // A partial selection is measured. A selection covering the whole text reuses
                    // Start and Width.
                    if (SelectionLength < Text.Length)
                    {
                        // X1 is the width of the text before the selection, measured through the
                        // owner so that password masking is applied.
                        int OffsetX = _Owner.MeasureText(Text.Substring(0, SelectionStart), _Owner.Font).Width;
                        SelectionX1 = Start + OffsetX;
                        // Adds the kerning between the character before the selection and the
                        // first selected character, so the highlight starts where that glyph is
                        // actually drawn.
                        if (SelectionStart > 0 &&
                            SelectionStart < Text.Length)
                            SelectionX1 += _Owner.Font.GetKerningAmount(Text[SelectionStart - 1], Text[SelectionStart]);

                        // The selected run is measured with OffsetX as its starting point, so the
                        // renderer can account for what precedes it.
                        SelectionX2 = SelectionX1 + _Owner.MeasureText(Text.Substring(SelectionStart, SelectionLength), _Owner.Font, OffsetX).Width;
                    }
                    else
                    {
                        SelectionX1 = Start;
                        SelectionX2 = SelectionX1 + Width;
                    }
                }

                return true;
            }

            protected override int MeasureTextWidth(string InText, SpriteFont InFont)
            {
                if (_Owner == null)
                    return base.MeasureTextWidth(InText, InFont);

                return _Owner.MeasureText(InText, InFont).Width;
            }

            protected override bool IsVisible(int InIndex)
            {
                if (Font == null)
                    return false;

                // Index -1 is how UpdateCaret and UpdateLines force an update, whatever the scroll
                // position.
                if (InIndex == -1)
                    return true;

                int FirstVisibleLine = _Owner._ScrollOffset.Y / _Owner.Font.TextHeight;
                int LastVisibleLine = FirstVisibleLine + _Owner._MaxVisibleLines;

                return
                    InIndex >= FirstVisibleLine &&
                    InIndex <= LastVisibleLine;
            }

            /// <summary>
            /// Zeroing the selection prevents a stale range from surviving a text change;
            /// UpdateSelection sets the range again for selected lines.
            /// </summary>
            protected override void SetText(string InText) { base.SetText(InText); SelectionStart = SelectionLength = 0; }
        }

        #endregion

        #region Properties

        public override EContentAlignment TextAlign
        {
            set
            {
                // Keeps the horizontal part of the alignment and forces the vertical part to Top
                // when multiline and Middle when single-line.
                value = AdjustTextAlign(value);
                base.TextAlign = value;
            }
        }

        public override string Text
        {
            set
            {
                // Text assigned from outside is truncated to MaxLength before the base stores it
                // and raises the change.
                if (value.Length > MaxLength)
                    value = value.Substring(0, MaxLength);

                base.Text = value;
            }
        }

        /// <summary>
        /// Changes the case of all typed characters and text.
        /// </summary>
        public ECharacterCasing CharacterCasing
        {
            get { return _CharacterCasing; }
            set { SetCharacterCasing(value); }
        }

        /// <summary>
        /// Which scroll bars are shown in a multiline text box.
        /// </summary>
        public EScrollBars ScrollBars
        {
            get { return _ScrollBars; }
            set { SetScrollBars(value); }
        }

        /// <summary>
        /// Color of highlighting when focused.
        /// </summary>
        public Color ActiveSelectionColor
        {
            get { return _ActiveSelectionColor; }
            set { SetActiveSelectionColor(value); }
        }

        /// <summary>
        /// Color of highlighting when not focused.
        /// </summary>
        public Color InactiveSelectionColor
        {
            get { return _InactiveSelectionColor; }
            set { SetInactiveSelectionColor(value); }
        }

        /// <summary>
        /// Color of caret.
        /// </summary>
        public Color CaretColor
        {
            get { return _CaretColor; }
            set { SetCaretColor(value); }
        }

        /// <summary>
        /// Selected text in textbox.
        /// </summary>
        public string SelectedText
        {
            // SelectionStart and SelectionLength come from the caret anchor and extension, so this
            // is the same range whichever direction it was selected in.
            get { return Text.Substring(SelectionStart, SelectionLength); }
            set { SetSelectedText(value); }
        }

        /// <summary>
        /// Starting position of text selected.
        /// </summary>
        public int SelectionStart
        {
            // The lower of Origin and Origin + Delta; for example, Origin 7 and Delta -3 give 4.
            get { return _Caret.Delta > 0 ? _Caret.Origin : _Caret.Origin + _Caret.Delta; }
            set { SetSelectionStart(value); }
        }

        /// <summary>
        /// Number of characters selected in text.
        /// </summary>
        public int SelectionLength
        {
            get { return Math.Abs(_Caret.Delta); }
            set { SetSelectionLength(value); }
        }

        /// <summary>
        /// Character used to mask characters of a password in a single-line TextBox control.
        /// </summary>
        public char PasswordChar
        {
            get { return _PasswordChar; }
            set { SetPasswordChar(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the system password character.
        /// </summary>
        public bool UseSystemPasswordChar
        {
            get { return _UseSystemPasswordChar; }
            set { SetUseSystemPasswordChar(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a multiline TextBox control.
        /// </summary>
        public bool Multiline
        {
            get { return _Multiline; }
            set { SetMultiline(value); }
        }

        /// <summary>
        /// Shown when text is empty.
        /// </summary>
        public string PlaceholderText
        {
            get { return _PlaceholderText; }
            set { SetPlaceholderText(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selected text in the TextBox control is hidden when the control loses focus.
        /// </summary>
        public bool HideSelection
        {
            get { return _HideSelection; }
            set { SetHideSelection(value); }
        }

        /// <summary>
        /// Gets or sets the maximum number of characters the user can type or paste into the text box control.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the contents of the edit control have been modified.
        /// </summary>
        public bool Modified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text in the edit control can be changed or not.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Whether or not shortcuts are handled.
        /// </summary>
        public bool ShortcutsEnabled { get; set; }

        /// <summary>
        /// Whether or not return insertion is enabled.
        /// </summary>
        public bool AcceptsReturn { get; set; }

        /// <summary>
        /// Whether or not tab insertion is enabled.
        /// </summary>
        public bool AcceptsTab { get; set; }

        public List<TextLine> Lines { get { return _Lines; } }

        /// <summary>
        /// Reads the focus state at each call; rendering itself uses _SelectionColorVector, which
        /// focus changes switch.
        /// </summary>
        public Color SelectionColor { get { return Focused ? _ActiveSelectionColor : _InactiveSelectionColor; } }

        #endregion

        #region Public

        /// <summary>
        /// Clears the text box of text.
        /// </summary>
        public virtual void Clear()
        {
            // Resetting the width lets the horizontal scroll range shrink, since line updates only
            // ever raise it.
            _MaxLineWidth = 0; Text = string.Empty;
        }

        /// <summary>
        /// Copies current selection to clipboard.
        /// </summary>
        public virtual void Copy()
        {
            // Copying is refused while a password mask is in effect, so masked text does not reach
            // the clipboard.
            if (_PasswordChar != DEFAULT_PASS_CHAR ||
                _UseSystemPasswordChar)
                return;

            CopySelectedText(false);
        }

        /// <summary>
        /// Cuts current selection to clipboard.
        /// </summary>
        public virtual void Cut()
        {
            // Cutting is refused under a password mask for the same reason as Copy, so the text is
            // neither copied nor removed.
            if (_PasswordChar != DEFAULT_PASS_CHAR ||
                _UseSystemPasswordChar)
                return;

            CopySelectedText(true);
        }

        /// <summary>
        /// Pastes text at caret position.
        /// </summary>
        public virtual void Paste()
        {
            string PasteText = Clipboard.Instance.GetText();
            // InsertText replaces any selection and applies the read-only, newline, length and
            // casing rules to the pasted text.
            InsertText(PasteText);
        }

        /// <summary>
        /// Adjusts _ScrollOffset so that the caret lies inside the content area, then clamps the
        /// result so no empty space shows past the widest line or the last line. It only rebuilds
        /// the box when the offset actually changed.
        /// </summary>
        public virtual void ScrollToCaret()
        {
            if (Font == null)
                return;

            TextLine CurrentLine = _Lines[_Caret.IndexPosition.Y];
            // The caret position relative to the content rectangle; a negative value or one past
            // the width or visible height means the caret is off-screen.
            Point RelativeCaretPos = new Point(_Caret.Location.X - ContentRectangle.Left, _Caret.Location.Y - ContentRectangle.Top);
            Point OldOffset = _ScrollOffset;

            int ScrollAmount = CurrentLine.Start - _ScrollOffset.X;
            int MaxVisibleHeight = (_MaxVisibleLines * Font.TextHeight);
            int OffsetX = _ScrollOffset.X;
            int OffsetY = _ScrollOffset.Y;

            // The horizontal shift is clamped with a cap of MAX_HORIZONTAL_SCROLL_PERCENT of the
            // content width, for example 40 px for a 200 px box. On the right it is clamped from
            // below by the smallest shift that puts the caret back on the right edge.
            if (RelativeCaretPos.X < 0 || RelativeCaretPos.X >= ContentRectangle.Width)
            {
                int MaxScrollOffset = (int)(ContentRectangle.Width * MAX_HORIZONTAL_SCROLL_PERCENT);
                int HScrollAmount = RelativeCaretPos.X >= 0
                    ? MathHelper.Clamp(ScrollAmount + CurrentLine.Width - ContentRectangle.Right + 1, RelativeCaretPos.X - ContentRectangle.Width + 1, MaxScrollOffset)
                    : MathHelper.Clamp(ScrollAmount - ContentRectangle.Left, RelativeCaretPos.X, -MaxScrollOffset);

                OffsetX += HScrollAmount;
            }

            // Scrolls vertically only as far as needed to show the whole caret line. For example,
            // with 96 px visible, 16 px lines and the caret at relative Y 96, OffsetY grows by 16.
            if (RelativeCaretPos.Y < 0 || RelativeCaretPos.Y + Font.TextHeight > MaxVisibleHeight)
            {
                if (RelativeCaretPos.Y < 0)
                    OffsetY += RelativeCaretPos.Y;
                else
                    OffsetY += RelativeCaretPos.Y + Font.TextHeight - MaxVisibleHeight;
            }

            // In single-line mode this pulls back any scroll that would leave a gap to the right
            // of the text end, for example after characters are deleted near the end.
            if (!_Multiline &&
                OffsetX > 0 &&
                ScrollAmount + CurrentLine.Width + 1 < ContentRectangle.Right)
                OffsetX -= Math.Min(ContentRectangle.Right - ScrollAmount - CurrentLine.Width - 1, OffsetX);

            // Stops scrolling past the widest line: the offset is reduced until the remaining
            // width fills the content area, or to zero.
            if (OffsetX > 0 &&
                _MaxLineWidth - OffsetX < ContentRectangle.Width)
                OffsetX -= Math.Min(ContentRectangle.Width - _MaxLineWidth + OffsetX, OffsetX);

            // Vertical counterpart: the offset is reduced so that the last line sits at the bottom
            // instead of leaving empty rows below it.
            if (OffsetY > 0 &&
                (_Lines.Count * Font.TextHeight) - OffsetY < MaxVisibleHeight)
                OffsetY -= Math.Min(MaxVisibleHeight - ((_Lines.Count * Font.TextHeight) - OffsetY), OffsetY);

            _ScrollOffset = new Point(OffsetX, OffsetY);
            if (_ScrollOffset != OldOffset)
                UpdateBox(true);
        }

        public virtual void Select(int InStart, int InLength)
        {
            // Start is set before length because SetSelectionStart clamps the existing extension
            // to the text that remains after the new start.
            SelectionStart = InStart; SelectionLength = InLength;
        }

        public virtual void SelectAll()
        {
            SelectionStart = 0; SelectionLength = Text.Length;
        }

        public virtual void DeselectAll()
        {
            SelectionLength = 0;
        }

        #endregion

        #region Protected

        protected override void SetupControl()
        {
            base.SetupControl();

            // Only the left mouse button drives the press and drag selection.
            _ClickButtons = EInput.MouseLButton;
            MaxLength = short.MaxValue;
            CursorType = Cursor.Instance.IBeam;
            ShortcutsEnabled = true;
            TabStop = true;

            _HoverChangeCursor = false;
            // The box begins with one empty line so that the caret's line index is valid before
            // any text is set.
            _Lines = new List<TextLine>
                                 { new TextBoxLine(this, string.Empty) };
            _Caret = new Caret(this);
            _ScrollTimer = new Stopwatch();

            // Both bars are created but not yet added as children; UpdateScrollBars adds them when
            // ScrollBars and Multiline call for them.
            _VScroll =
                new ScrollBar()
                {
                    Orientation = EOrientation.Vertical,
                    CanFocus = false,
                    TabStop = false
                };

            _HScroll =
                new ScrollBar()
                {
                    Orientation = EOrientation.Horizontal,
                    CanFocus = false,
                    TabStop = false
                };

            _VScroll.Scroll += VScroll_Scroll;
            _HScroll.Scroll += HScroll_Scroll;
        }

        protected override void SetupStyle()
        {
            base.SetupStyle();

            // Going through the property setters also fills the cached colour vectors used by
            // rendering.
            CaretColor = Color.White;
            ActiveSelectionColor = Color.CornflowerBlue;
            InactiveSelectionColor = Color.Gray;
            Padding = new Padding(1);
            Border = new Padding(1);
            BorderStyle = EBorderStyle.Solid;
        }

        protected override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            // Keeps auto-scrolling a drag selection while the mouse rests outside the content
            // area.
            if (_ScrollTimer.IsRunning &&
                _ScrollTimer.Elapsed.TotalSeconds >= SCROLL_TIME)
                Graphics_MouseMove_Internal(Desktop.CurrentMouseArgs);

            _Caret.Tick(InDeltaTime);
        }

        protected override void Activate()
        {
            base.Activate();

            // Recomputes the caret's position from its index, because text, font or layout may
            // have changed while the box had no focus.
            UpdateCaret(null);

            _SelectionColorVector = _ActiveSelectionColor.ToVector4();
            // Restarts the blink so the caret shows at once on focus.
            _Caret.ResetVisible();
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            _SelectionColorVector = _InactiveSelectionColor.ToVector4();
        }

        protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
        {
            // Shortcuts only run when a modifier is held and ShortcutsEnabled is set;
            // OnHandleInput runs afterwards either way.
            if (InArgs.Modifiers != EKeyModifiers.None &&
                ShortcutsEnabled)
                OnHandleShortcuts(InArgs);

            OnHandleInput(InArgs);

            base.Graphics_PreviewKeyDown(InArgs);
        }

        protected override void Graphics_KeyPress(KeyPressEventArgs InArgs)
        {
            // Only characters at or above space, minus the one excluded code, are inserted here.
            // Return, Tab and deletion are handled in the key-down path instead.
            if (InArgs.KeyChar >= ' ' &&
                InArgs.KeyChar != '\x007F')
                InsertText(InArgs.KeyChar.ToString());

            base.Graphics_KeyPress(InArgs);
        }

        protected override void Graphics_MouseMove(MouseEventArgs InArgs)
        {
            base.Graphics_MouseMove(InArgs);

            if (State == EControlState.Normal)
                return;

            // Uses the I-beam cursor over the text area and the default cursor over the border or
            // the scroll bars.
            bool IsWithin = ClippedBounds.Contains(InArgs.Location);
            bool IsWithinContents = ClippedContentRectangle.Contains(InArgs.Location);

            if (IsWithinContents)
                Desktop.Graphics.Window.CursorType = CursorType;
            else if (IsWithin)
                Desktop.Graphics.Window.CursorType = Cursor.Instance.Default;

            if (State != EControlState.Press)
                return;

            // Inside the content the auto-scroll timer is stopped; outside it is restarted, so
            // Tick repeats the move while the drag stays out there.
            if (IsWithinContents)
                _ScrollTimer.Reset();
            else _ScrollTimer.Restart();

            UpdateCaret(InArgs);

            // Origin stays where the press set it, so only Delta changes: dragging from index 4 to
            // index 9 gives a Delta of 5.
            int NewDelta = IndexFromPosition(_Caret.IndexPosition);
            _Caret.Delta = NewDelta - _Caret.Origin;
            UpdateSelection();
            ScrollToCaret();
        }

        protected override void Graphics_MouseWheel(MouseEventArgs InArgs)
        {
            base.Graphics_MouseWheel(InArgs);

            if (Font == null ||
                !Form.Focused ||
                !Focused)
                return;

            // Wheel delta is divided by 40 with integer division and scaled by the line height. A
            // delta of 120 scrolls 3 lines up, and a delta under 40 scrolls nothing.
            Scroll(new Point(_ScrollOffset.X, _ScrollOffset.Y - InArgs.Delta / 40 * Font.TextHeight), false);
            // Called without the control rebuild, so the scroll bars take the new offset as their
            // values.
            UpdateScrollBars(false, true);
        }

        protected override void UpdateRectangles()
        {
            base.UpdateRectangles();

            // Integer division counts only whole lines; a partial line at the bottom is not
            // counted.
            if (Font != null)
                _MaxVisibleLines = ContentRectangle.Height / Font.TextHeight;

            if (_HasVertical)
            {
                // When both bars are shown, each is shortened by the other's thickness so they do
                // not overlap in the corner. A 200×100 client area gives a 17×83 vertical bar at
                // (183, 0) and a 183×17 horizontal bar at (0, 83).
                int VScrollHeight = _HasHorizontal
                    ? ClientRectangle.Height - SCROLLBAR_SIZE
                    : ClientRectangle.Height;
                _VScroll.Size = new Size(SCROLLBAR_SIZE, VScrollHeight);
                _VScroll.Location = new Point(ClientRectangle.Width - _VScroll.Width, 0);
            }

            if (_HasHorizontal)
            {
                int HScrollWidth = _HasVertical
                    ? ClientRectangle.Width - SCROLLBAR_SIZE
                    : ClientRectangle.Width;
                _HScroll.Size = new Size(HScrollWidth, SCROLLBAR_SIZE);
                _HScroll.Location = new Point(0, ClientRectangle.Height - _HScroll.Height);
            }
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            UpdateBox(true);
        }

        /// <summary>
        /// The order matters: visible lines are measured first so the caret location can use their
        /// Start. Selection edges are then set on measured lines, and the scroll bars are synced
        /// last from the updated widths.
        /// </summary>
        protected virtual void UpdateBox(bool InUpdateValues)
        {
            UpdateLines();
            UpdateCaretLocation(_Lines[_Caret.IndexPosition.Y] as TextBoxLine);
            UpdateSelection();
            UpdateScrollBars(false, InUpdateValues);
            Invalidate();
        }

        protected virtual void UpdateCaret(MouseEventArgs InArgs)
        {
            if (InArgs != null)
            {
                // Converts the mouse Y into a line index. With mouse Y 50, offset 0, content top
                // 2, scroll Y 16 and a 16 px font, (50 - 2 + 16) / 16 = 4, clamped to the existing
                // lines.
                int RelativeIndexY = (int)(InArgs.Y - OffsetVector.Y - ContentRectangle.Top + _ScrollOffset.Y);
                _Caret.IndexPosition = new Point(_Caret.IndexPosition.X, MathHelper.Clamp(RelativeIndexY / Font.TextHeight, 0, _Lines.Count - 1));
            }
            else
                _Caret.IndexPosition = PositionFromIndex(_Caret.Index);

            TextBoxLine Line = _Lines[_Caret.IndexPosition.Y] as TextBoxLine;
            // Index -1 forces the caret line to be measured even when it is scrolled out of view,
            // because its Start is needed below.
            Line.Update(-1, true);
            UpdateLines();

            if (InArgs != null)
            {
                // The column is the character nearest to the mouse X, measured from the line's
                // aligned Start and shifted by the horizontal scroll.
                int RelativeIndexX = (int)(InArgs.X - OffsetVector.X - Line.Start + _ScrollOffset.X);
                _Caret.IndexPosition = new Point(GetCharacterIndex(Line.Text, Font, RelativeIndexX), _Caret.IndexPosition.Y);
            }

            UpdateCaretLocation(Line);
            // Up and Down leave _PreservedX alone; every other caret move records the new X as the
            // column to keep.
            if (!_PreserveX)
                _PreservedX = _Caret.Offset.X;

            UpdateVectors();
        }

        protected virtual void UpdateCaretLocation(TextBoxLine InLine)
        {
            InLine.Update(_Caret.IndexPosition.Y, false);

            // A column past the end of the line means the index is stale, so the caret location is
            // left unchanged.
            if (Font == null ||
                _Caret.IndexPosition.X > InLine.Text.Length)
                return;

            int OffsetX = InLine.Start + MeasureText(InLine.Text.Substring(0, _Caret.IndexPosition.X), Font).Width;
            // Multiline caret rows start at the content top. Single-line text is centred
            // vertically: a top of 2, a height of 30 and a 16 px font give 2 + (30 - 16 + 1) / 2 =
            // 9.
            int OffsetY = (_Multiline ? ContentRectangle.Top : ContentRectangle.Top + (ContentRectangle.Height - Font.TextHeight + 1) / 2) + (_Caret.IndexPosition.Y * Font.TextHeight);

            _Caret.Offset = new Point(OffsetX, OffsetY);
            _Caret.Location = new Point(_Caret.Offset.X - _ScrollOffset.X, _Caret.Offset.Y - _ScrollOffset.Y);
            // Any caret move restarts the blink so the caret is shown while it moves.
            _Caret.ResetVisible();
        }

        protected virtual void UpdateScrollBars(bool InCheckControls, bool InUpdateValues)
        {
            // Rebuilding removes every child control, and only the bars needed by the current
            // setting are added back.
            if (InCheckControls)
                Controls.Clear();

            // A single-line box shows no bars, but a rebuild has still cleared any old ones.
            if (!_Multiline)
                return;

            _HasVertical = _ScrollBars == EScrollBars.Vertical || _ScrollBars == EScrollBars.Both;
            _HasHorizontal = _ScrollBars == EScrollBars.Horizontal || _ScrollBars == EScrollBars.Both;

            if (InCheckControls)
            {
                if (_HasVertical)
                    Controls.Add(_VScroll);

                if (_HasHorizontal)
                    Controls.Add(_HScroll);

                PerformLayout();
            }

            // A bar is only enabled while the content overflows; a disabled bar has its range and
            // value zeroed.
            _VScroll.Enabled = Font != null && _Lines.Count > _MaxVisibleLines;
            if (!_VScroll.Enabled)
                _VScroll.Maximum = _VScroll.Value = 0;

            _HScroll.Enabled = Font != null && _MaxLineWidth > ContentRectangle.Width;
            if (!_HScroll.Enabled)
                _HScroll.Maximum = _HScroll.Value = 0;

            if (_HasVertical && _VScroll.Enabled)
            {
                // Vertical values count lines, with a page of visible lines. Horizontal values
                // count pixels, with a page of the content width.
                _VScroll.Maximum = Math.Max(_Lines.Count - 1, 0);
                _VScroll.LargeChange = Math.Max(_MaxVisibleLines, 0);
            }

            if (_HasHorizontal && _HScroll.Enabled)
            {
                _HScroll.Maximum = Math.Max(_MaxLineWidth - 1, 0);
                _HScroll.LargeChange = Math.Max(ContentRectangle.Width, 0);
            }

            if (!InUpdateValues)
                return;

            // Clamps the current offset to the new limits before the bar values are taken from it.
            Scroll(_ScrollOffset, false);

            if (_HasVertical && _VScroll.Enabled)
                _VScroll.Value = MathHelper.Clamp(_ScrollOffset.Y / Font.TextHeight, _VScroll.Minimum, _VScroll.Maximum);

            if (_HasHorizontal && _HScroll.Enabled)
            {
                int AlignFlags = (int)TextAlign;
                int ScrollValue = 0;

                // For centre and right alignment the X offset can be negative, so it is shifted
                // into the bar's 0-based range. Right aligned with Maximum 299 and LargeChange
                // 200, offsets from -100 to 0 become values from 0 to 100.
                if ((AlignFlags & ALIGN_CENTER_MASK) != 0)
                    ScrollValue = (_HScroll.Maximum - _HScroll.LargeChange + 1) / 2 + _ScrollOffset.X;
                else if ((AlignFlags & ALIGN_RIGHT_MASK) != 0)
                    ScrollValue = _HScroll.Maximum - _HScroll.LargeChange + 1 + _ScrollOffset.X;
                else
                    ScrollValue = _ScrollOffset.X;

                _HScroll.Value = MathHelper.Clamp(ScrollValue, _HScroll.Minimum, _HScroll.Maximum);
            }
        }

        protected virtual void UpdateSelection()
        {
            if (Font == null)
                return;

            // With no selection both ends are the caret. Otherwise the anchor is the start when
            // Delta is positive and the end when it is negative.
            _SelectionStartPos = _SelectionEndPos = _Caret.IndexPosition;

            if (_Caret.Delta > 0)
                _SelectionStartPos = _Caret.OriginPosition;
            else if (_Caret.Delta < 0)
                _SelectionEndPos = _Caret.OriginPosition;

            for (int I = _SelectionStartPos.Y; I <= _SelectionEndPos.Y; I++)
            {
                if (I < 0 ||
                    I >= _Lines.Count)
                    continue;

                TextBoxLine Line = _Lines[I] as TextBoxLine;

                if (I == _SelectionStartPos.Y &&
                    _SelectionStartPos.X > 0)
                {
                    Line.SelectionStart = _SelectionStartPos.X;
                    Line.SelectionLength = I != _SelectionEndPos.Y ? Line.Text.Length - _SelectionStartPos.X : _SelectionEndPos.X - _SelectionStartPos.X;
                }
                else
                {
                    Line.SelectionStart = 0;
                    Line.SelectionLength = I == _SelectionEndPos.Y && _SelectionEndPos.X < Line.Text.Length ? _SelectionEndPos.X : Line.Text.Length;
                }

                // Only lines inside the current selection are refreshed here; lines outside it are
                // not touched by this loop.
                Line.Update(I, false);
                Invalidate();
            }
        }

        protected virtual void UpdateLines()
        {
            if (Font == null)
                return;

            // Only lines in the visible range that flag a pending update are remeasured;
            // off-screen lines wait until they scroll into view.
            int FirstVisibleLine = _ScrollOffset.Y / Font.TextHeight;
            int LastVisibleLine = Math.Min(FirstVisibleLine + _MaxVisibleLines, _Lines.Count - 1);
            for (int I = FirstVisibleLine; I <= LastVisibleLine; I++)
            {
                TextBoxLine Line = _Lines[I] as TextBoxLine;

                if (Line.NeedsUpdate)
                    Line.Update(-1, Line.UpdateSize);
            }
        }

        protected virtual void UpdatePasswordChar()
        {
            // Masking changes glyph widths, so every line is remeasured, not just the visible
            // ones.
            for (int I = 0; I < _Lines.Count; I++)
                _Lines[I].Update(I, true);

            UpdateBox(true);
        }

        protected override void RenderContent(SpriteRenderer InRenderer)
        {
            if (Desktop.DesktopTex == null ||
                Form == null ||
                Font == null)
                return;

            // Selection highlights are drawn only for selected lines inside the visible range.
            int FirstLine = Math.Max(_SelectionStartPos.Y, _ScrollOffset.Y / Font.TextHeight);
            int LastLine = Math.Min(_SelectionEndPos.Y, FirstLine + _MaxVisibleLines);

            // An inactive selection is still drawn unless HideSelection is set.
            if (_Caret.Delta != 0 &&
                (Focused ||
                 !_HideSelection))
            {
                int IndexStart = MathHelper.Clamp(FirstLine, 0, _Lines.Count - 1);
                int IndexEnd = MathHelper.Clamp(LastLine, 0, _Lines.Count - 1);

                for (int I = IndexStart; I <= IndexEnd; I++)
                {
                    TextBoxLine Line = _Lines[I] as TextBoxLine;
                    if (Line == null)
                        continue;

                    int ContentY = (int)OffsetVector.Y + ContentRectangle.Top;
                    // A single-line box centres its row vertically, to match the caret placement
                    // in UpdateCaretLocation.
                    if (!_Multiline)
                        ContentY += ContentRectangle.Height / 2 - Font.TextHeight / 2;

                    int LineY = ContentY + I * Font.TextHeight - _ScrollOffset.Y;
                    Point MinMaxX = new Point(((int)OffsetVector.X + Line.SelectionX1) - _ScrollOffset.X, ((int)OffsetVector.X + Line.SelectionX2) - _ScrollOffset.X);
                    Point MinMaxY = new Point(LineY, LineY + Font.TextHeight);
                    // Clamping to the clipped content area keeps highlights inside the box, and
                    // the right or bottom edge is never set before the left or top.
                    MinMaxX = new Point(MathHelper.Clamp(MinMaxX.X, ClippedContentRectangle.Left, ClippedContentRectangle.Right),
                                        MathHelper.Clamp(MinMaxX.Y, MinMaxX.X, ClippedContentRectangle.Right));
                    MinMaxY = new Point(MathHelper.Clamp(MinMaxY.X, ClippedContentRectangle.Top, ClippedContentRectangle.Bottom),
                                        MathHelper.Clamp(MinMaxY.Y, MinMaxY.X, ClippedContentRectangle.Bottom));
                    Vector2 SelectionPos = new Vector2(MinMaxX.X, MinMaxY.X);
                    Vector2 SelectionScale = new Vector2(MinMaxX.Y - MinMaxX.X, MinMaxY.Y - MinMaxY.X);

                    InRenderer.Draw(Desktop.DesktopTex, SelectionPos, SelectionScale, Desktop.WhiteSource, GetFinalColor(_SelectionColorVector));
                }
            }

            // The highlight is drawn before the base content so the text shows on top of it.
            base.RenderContent(InRenderer);

            // The caret is only drawn while the box and its form are focused, during the blink's
            // visible phase, when a full line fits, and when the caret lies inside the content.
            if (!Form.Focused ||
                !Focused ||
                !_Caret.Visible ||
                ContentRectangle.Height < Font.TextHeight ||
                !ContentRectangle.Contains(_Caret.Location))
                return;

            Vector2 Position = OffsetVector + _Caret.Location.ToVector2();
            Vector2 Dimensions = new Vector2(1, Font.TextHeight);

            InRenderer.Draw(Desktop.DesktopTex, Position, Dimensions, Desktop.WhiteSource, GetFinalColor(_CaretColorVector));
        }

        protected override void RenderText(SpriteRenderer InRenderer, ETextFormatFlags InFlags, ref Rectangle InTextBounds)
        {
            if (!string.IsNullOrEmpty(Text))
                DrawText(InRenderer, _Lines, Font, ref InTextBounds, Vector4.One, InFlags);
            else if (!string.IsNullOrEmpty(_PlaceholderText))
                TextRenderer.DrawText(InRenderer, _PlaceholderText, Font, InTextBounds, new Vector4(Vector3.One, 0.5f), InFlags);
        }

        protected void SetCharacterCasing(ECharacterCasing InCharacterCasing)
        {
            if (_CharacterCasing == InCharacterCasing)
                return;

            _CharacterCasing = InCharacterCasing;

            // Existing text is converted through the Text setter, which rebuilds the lines; Normal
            // leaves the text as it is.
            if (_CharacterCasing == ECharacterCasing.Lower)
                Text = Text.ToLower();
            else if (_CharacterCasing == ECharacterCasing.Upper)
                Text = Text.ToUpper();
        }

        protected void SetScrollBars(EScrollBars InScrollBars)
        {
            if (_ScrollBars == InScrollBars)
                return;

            _ScrollBars = InScrollBars;
            // Rebuilds the child bars and resyncs their values for the new setting.
            UpdateScrollBars(true, true);
        }

        protected void SetCaretColor(Color InCaretColor)
        {
            if (_CaretColor == InCaretColor)
                return;

            _CaretColor = InCaretColor;
            _CaretColorVector = _CaretColor.ToVector4();
        }

        protected void SetActiveSelectionColor(Color InActiveSelectionColor)
        {
            if (_ActiveSelectionColor == InActiveSelectionColor)
                return;

            _ActiveSelectionColor = InActiveSelectionColor;

            // Only the colour currently in use is copied to the cached vector, and a repaint is
            // only needed when a selection is visible.
            if (Focused)
            {
                _SelectionColorVector = _ActiveSelectionColor.ToVector4();
                if (SelectionLength > 0)
                    Invalidate();
            }
        }

        protected void SetInactiveSelectionColor(Color InInactiveSelectionColor)
        {
            if (_InactiveSelectionColor == InInactiveSelectionColor)
                return;

            _InactiveSelectionColor = InInactiveSelectionColor;
            
            if (!Focused)
            {
                _SelectionColorVector = _InactiveSelectionColor.ToVector4();
                if (SelectionLength > 0)
                    Invalidate();
            }
        }

        protected void SetSelectedText(string InSelectedText)
        {
            // With no selection, assigning SelectedText has no effect and nothing is inserted at
            // the caret.
            if (_Caret.Delta == 0)
                return;

            InsertText(InSelectedText);
        }

        protected void SetSelectionStart(int InSelectionStart)
        {
            if (InSelectionStart < 0)
                throw new ArgumentOutOfRangeException(nameof(InSelectionStart));

            // The anchor becomes the new start, and the existing length is kept but forced
            // forward. For text of length 10, start 8 and a previous Delta of -5 give Origin 8 and
            // Delta min(5, 2) = 2.
            _Caret.Origin = Math.Min(InSelectionStart, Text.Length);
            _Caret.Delta = Math.Min(Math.Abs(_Caret.Delta), Text.Length - _Caret.Origin);
            _Caret.OriginPosition = PositionFromIndex(_Caret.Origin);
            UpdateCaret(null);
            UpdateSelection();
        }

        protected void SetSelectionLength(int InSelectionLength)
        {
            if (InSelectionLength < 0)
                throw new ArgumentOutOfRangeException(nameof(InSelectionLength));

            // A backward selection is first turned around so the anchor is at its lower end.
            // Origin 7 with Delta -3 becomes Origin 4, and the new length then extends rightwards
            // from SelectionStart.
            if (_Caret.Delta < 0)
            {
                _Caret.Origin += _Caret.Delta;
                _Caret.OriginPosition = PositionFromIndex(_Caret.Origin);
            }
            // The length is cut to what remains after the anchor.
            _Caret.Delta = Math.Min(InSelectionLength, Text.Length - _Caret.Origin);

            UpdateCaret(null);
            UpdateSelection();
        }

        protected void SetPasswordChar(char InPasswordChar)
        {
            if (_PasswordChar == InPasswordChar)
                return;

            _PasswordChar = InPasswordChar;
            UpdatePasswordChar();
        }

        protected void SetUseSystemPasswordChar(bool InUseSystemPasswordChar)
        {
            if (_UseSystemPasswordChar == InUseSystemPasswordChar)
                return;

            _UseSystemPasswordChar = InUseSystemPasswordChar;
            UpdatePasswordChar();
        }

        protected void SetMultiline(bool InMultiline)
        {
            if (_Multiline == InMultiline)
                return;

            _Multiline = InMultiline;

            // The vertical part of the alignment has to follow the mode: Top when multiline,
            // Middle when single-line.
            TextAlign = AdjustTextAlign(TextAlign);
            UpdateScrollBars(true, true);
        }

        protected void SetPlaceholderText(string InPlaceholderText)
        {
            if (_PlaceholderText == InPlaceholderText)
                return;

            _PlaceholderText = InPlaceholderText;
            if (string.IsNullOrEmpty(Text))
                Invalidate();
        }

        protected void SetHideSelection(bool InHideSelection)
        {
            if (_HideSelection == InHideSelection)
                return;

            _HideSelection = InHideSelection;
            if (SelectionLength > 0)
                Invalidate();
        }

        protected override ETextFormatFlags GetTextFormatFlags()
        {
            // Vertical centring is removed from the flags; the text is positioned using the line
            // Start values and the scroll offset.
            ETextFormatFlags TextFlags = base.GetTextFormatFlags() & ~ETextFormatFlags.VerticalCenter;

            return TextFlags;
        }

        protected override Rectangle GetContentRectangle()
        {
            Rectangle Rect = base.GetContentRectangle();

            if (!_Multiline)
                return Rect;

            int Width = Rect.Width;
            int Height = Rect.Height;

            // Space for a bar is taken away as soon as the ScrollBars setting asks for it, whether
            // or not the bar is enabled.
            if (_ScrollBars == EScrollBars.Vertical ||
                _ScrollBars == EScrollBars.Both)
                Width -= _VScroll.Width;
            if (_ScrollBars == EScrollBars.Horizontal ||
                _ScrollBars == EScrollBars.Both)
                Height -= _HScroll.Height;

            return new Rectangle(Rect.X, Rect.Y, Width, Height);
        }

        protected override bool ShouldRenderText()
        {
            // Text is still rendered when only a placeholder is set, so RenderText can draw it.
            return Font != null && TextVisible
                && (!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(_PlaceholderText));
        }

        protected virtual EContentAlignment AdjustTextAlign(EContentAlignment InTextAlign)
        {
            int Flags = (int)InTextAlign;
            if ((Flags & ALIGN_CENTER_MASK) > 0)
                InTextAlign = _Multiline ? EContentAlignment.TopCenter : EContentAlignment.MiddleCenter;
            else if ((Flags & ALIGN_RIGHT_MASK) > 0)
                InTextAlign = _Multiline ? EContentAlignment.TopRight : EContentAlignment.MiddleRight;
            else
                InTextAlign = _Multiline ? EContentAlignment.TopLeft : EContentAlignment.MiddleLeft;

            return InTextAlign;
        }

        /// <summary>
        /// Finds the text position in (<c>Lines</c>) based on the global character index.
        /// </summary>
        /// <param name="InIndex">Index to normalize with (<c>Lines</c>) [<c>Index</c>].</param>
        /// <returns><c>X</c>: Index in text line, <c>Y</c>: Line number.</returns>
        protected virtual Point PositionFromIndex(int InIndex)
        {
            // Each line break counts as one character. For lines "ab" and "cde", index 2 gives (2,
            // 0) and index 3 gives (0, 1).
            int BufferIndex = 0;

            for (int I = 0; I < _Lines.Count; I++)
            {
                int LastOffset = BufferIndex;
                BufferIndex += _Lines[I].Text.Length;

                // An index exactly at a line's end maps to that line's end, not to the start of
                // the next line.
                if (BufferIndex >= InIndex)
                    return new Point(InIndex - LastOffset, I);
                else
                    BufferIndex++;
            }

            // An index beyond the text falls back to (0, 0).
            return Point.Empty;
        }

        /// <summary>
        /// Finds the global character index based on the text position in (<c>Lines</c>).
        /// </summary>
        protected virtual int IndexFromPosition(Point InPos)
        {
            // The inverse of PositionFromIndex: (1, 1) over lines "ab" and "cde" gives 1 + 3 = 4.
            // The line index is assumed to be inside _Lines.
            int Index = InPos.X;
            for (int I = 0; I < InPos.Y; I++)
                Index += _Lines[I].Text.Length + 1;

            return Index;
        }

        /// <summary>
        /// Finds the text index of the next character outside the current word.
        /// </summary>
        /// <param name="InDelta">[1: Next, -1: Previous]</param>
        protected virtual int GetNextWordIndex(int InDelta)
        {
            int PreviousChar = -1;
            int I = _Caret.Index;
            int Index = I;
            bool WasSpace = false;

            if (InDelta == 0)
                return Index;

            // Moving left starts at the character just before the caret.
            if (InDelta < 0)
                I--;

            for (; I >= 0 && I < Text.Length; I += InDelta)
            {
                char Character = Text[I];
                bool IsCurrentSpace = IsSpace(Character);

                // The walk stops at a line break, at a change between alphanumeric and other
                // characters outside spaces, at the first non-space after spaces when moving
                // right, or at the first space after a word when moving left. The first character
                // never stops it.
                if (PreviousChar != -1 &&
                    Character != PreviousChar &&
                    (Character == '\n' ||
                     PreviousChar == '\n' ||
                     (IsLetterOrNumber(Character) != IsLetterOrNumber(PreviousChar) &&
                      !IsCurrentSpace &&
                      !WasSpace) ||
                     (InDelta > 0 &&
                      WasSpace &&
                      !IsCurrentSpace) ||
                     (InDelta < 0 &&
                      IsCurrentSpace &&
                      !WasSpace)))
                    break;
                else
                {
                    Index = I;
                    PreviousChar = Character;
                    WasSpace = IsCurrentSpace;
                }
            }

            // Moving right lands one past the last character walked. In "foo bar" from index 0,
            // the walk ends on the space at 3 and returns 4; from 7 moving left it returns 4.
            if (InDelta > 0)
                Index += InDelta;

            return MathHelper.Clamp(Index, 0, Text.Length);
        }

        protected virtual bool IsSpace(int InValue)
        {
            return InValue == TextRenderer.TAB_BYTE ||
                InValue == TextRenderer.SPACE_BYTE;
        }

        protected virtual bool IsLetter(int InValue)
        {
            // Only the code ranges tested here count as letters, so other characters count as
            // non-letters in word jumps.
            return (InValue >= 65 && InValue <= 90) || (InValue >= 97 && InValue <= 122);
        }

        protected virtual bool IsLetterOrNumber(int InValue)
        {
            return IsLetter(InValue) || (InValue >= 48 && InValue <= 57);
        }

        /// <param name="InDelta">[1: Expand right, -1: Expand left].</param>
        protected virtual void ChangeSelection(int InDelta)
        {
            // Only the extension moves, and it is clamped so that Origin + Delta stays between 0
            // and the text length.
            _Caret.Delta = MathHelper.Clamp(_Caret.Delta + InDelta, -_Caret.Origin, Text.Length - _Caret.Origin);
            _Caret.IndexPosition = PositionFromIndex(_Caret.Index);
            UpdateSelection();
            UpdateCaret(null);
            ScrollToCaret();
        }

        /// <param name="InDelta">[0: Caret not moved, 1: Caret moved right, -1: Caret moved left].</param>
        /// <param name="InIgnoreSelection">Whether to ignore selection when moving caret.</param>
        protected virtual void MoveCaret(int InDelta, bool InIgnoreSelection = false)
        {
            // With no selection, or when told to ignore it, the caret moves by InDelta. Otherwise
            // the selection collapses to its end in the direction moved, so Right on a selection
            // from 2 to 6 leaves the caret at 6.
            if (_Caret.Delta == 0 ||
                InIgnoreSelection)
                _Caret.Origin = MathHelper.Clamp(_Caret.Index + InDelta, 0, Text.Length);
            else _Caret.Origin = InDelta > 0 ? SelectionStart + SelectionLength : SelectionStart;
            _Caret.Delta = 0;

            UpdateCaret(null);
            // The anchor position is copied after UpdateCaret has worked out the new line and
            // column.
            _Caret.OriginPosition = _Caret.IndexPosition;
            UpdateSelection();
            ScrollToCaret();
        }

        protected virtual void Scroll(Point InPos, bool InIsInputChange = false)
        {
            if (Font == null)
                return;

            Point LastOffset = _ScrollOffset;
            _ScrollOffset = InPos;

            int HStart = 0;
            // The horizontal range is 0 to the overflow for left alignment, centred on 0 for
            // centre, and ends at 0 for right. With a 300 px widest line in a 200 px box, centre
            // allows -50 to 50 and right allows -100 to 0.
            int HEnd = _MaxLineWidth > ContentRectangle.Width ? _MaxLineWidth - ContentRectangle.Width : 0;
            int AlignFlags = (int)TextAlign;
            if ((AlignFlags & ALIGN_CENTER_MASK) != 0)
            {
                HStart = -(HEnd / 2);
                HEnd += HStart;
            }
            else if ((AlignFlags & ALIGN_RIGHT_MASK) != 0)
            {
                HStart = -HEnd;
                HEnd = 0;
            }

            int MinX = HStart;
            int MaxX = HEnd;

            int MinY = 0;
            // The vertical limit lets the last line sit at the bottom: 20 lines with 6 visible at
            // 16 px give 224.
            int MaxY = Math.Max((_Lines.Count - _MaxVisibleLines) * Font.TextHeight, 0);

            int OffsetX = MathHelper.Clamp(_ScrollOffset.X, MinX, MaxX);
            int OffsetY = MathHelper.Clamp(_ScrollOffset.Y, MinY, MaxY);

            _ScrollOffset = new Point(OffsetX, OffsetY);
            // Changes that come from a scroll bar pass true, so the rebuild skips rewriting that
            // bar's value while it is being dragged.
            if (_ScrollOffset != LastOffset)
                UpdateBox(!InIsInputChange);
        }

        protected virtual void CopySelectedText(bool InCutSelection)
        {
            if (_Caret.Delta == 0)
                return;

            Clipboard.Instance.SetText(Text.Substring(SelectionStart, SelectionLength));
            if (InCutSelection)
                RemoveSelectedText();
        }

        protected virtual void RemoveSelectedText()
        {
            RemoveText(SelectionStart, SelectionLength);
        }

        protected virtual void RemoveCharacter(int InIndex)
        {
            RemoveText(InIndex, 1);
        }

        /// <summary>
        /// Removes text at specific location in (<c>Text</c>).
        /// </summary>
        /// <param name="InStart">Starting point to remove from.</param>
        /// <param name="InLength">Number of characters to remove from <c>InStart</c>.</param>
        protected virtual void RemoveText(int InStart, int InLength)
        {
            // Read-only boxes, empty lengths and ranges outside Text are ignored.
            if (ReadOnly ||
                InStart < 0 ||
                InLength <= 0 ||
                InStart + InLength > Text.Length)
                return;

            string NewText = Text.Substring(0, InStart) + Text.Substring(InStart + InLength);

            Point StartPos = PositionFromIndex(InStart);
            string[] RemovedLines = Text.Substring(InStart, InLength).Split('\n');

            string LeftText = _Lines[StartPos.Y].Text.Substring(0, StartPos.X);
            string RightText = _Lines[StartPos.Y + RemovedLines.Length - 1].Text.Substring((RemovedLines.Length > 1 ? 0 : StartPos.X) + RemovedLines[RemovedLines.Length - 1].Length);
            _Lines[StartPos.Y].Text = LeftText + RightText;

            // Lines fully or partly covered by the removed range are dropped after the join.
            if (RemovedLines.Length > 1)
                _Lines.RemoveRange(StartPos.Y + 1, RemovedLines.Length - 1);

            _Caret.IndexPosition = StartPos;
            UpdateCaret(null);

            // The flag has to be set before Text is assigned, so OnTextChanged keeps the lines
            // edited above and does not rebuild them.
            _IsInputChange = true;
            // Clearing the length collapses a backward selection onto its lower end, which is
            // where the text was removed.
            SelectionLength = 0;
            Text = NewText;
            ScrollToCaret();
            OnModified();
        }

        /// <summary>
        /// Inserts or replaces text at caret position in (<c>Text</c>).
        /// </summary>
        /// <param name="InText">Text to insert.</param>
        protected virtual void InsertText(string InText)
        {
            if (ReadOnly)
                return;

            // Any selection is replaced by the insertion; with no selection RemoveText does
            // nothing because the length is zero.
            RemoveSelectedText();

            if (!_Multiline)
                InText = InText.Replace('\n'.ToString(), string.Empty);

            // Text beyond MaxLength is cut: with MaxLength 10 and 8 characters present, inserting
            // "abcd" inserts "ab".
            if (Text.Length + InText.Length > MaxLength)
                InText = InText.Substring(0, Math.Max(MaxLength - Text.Length, 0));

            if (string.IsNullOrEmpty(InText))
                return;

            if (_CharacterCasing != ECharacterCasing.Normal)
                InText = _CharacterCasing == ECharacterCasing.Lower ? InText.ToLower() : InText.ToUpper();

            string[] InNewLines = InText.Split('\n');
            string CurrentText = _Lines[_Caret.IndexPosition.Y].Text;
            int LengthBefore = _Caret.IndexPosition.X;

            // The first inserted piece joins the text left of the caret, and each later piece
            // becomes a new line. Inserting "X\nY" at column 2 of "hello" gives "heX" and a new
            // line "Y", with the caret at (1, 1).
            _Lines[_Caret.IndexPosition.Y].Text = CurrentText.Substring(0, LengthBefore) + InNewLines[0];
            for (int I = 1; I < InNewLines.Length; I++)
                _Lines.Insert(_Caret.IndexPosition.Y + I, new TextBoxLine(this, InNewLines[I]));

            int NewCaretPosY = _Caret.IndexPosition.Y + InNewLines.Length - 1;
            int NewCaretPosX = _Lines[_Caret.IndexPosition.Y].Text.Length;

            _Caret.IndexPosition = new Point(NewCaretPosX, NewCaretPosY);
            // The original text to the right of the caret moves to the end of the last inserted
            // line, giving "Yllo" in the example above.
            _Lines[_Caret.IndexPosition.Y].Text += CurrentText.Substring(LengthBefore);
            UpdateCaret(null);

            _IsInputChange = true;
            // The flat text is rebuilt at SelectionStart, which is the caret position once the
            // selection has been removed, and the flag keeps the lines already edited.
            Text = Text.Substring(0, SelectionStart) + InText + Text.Substring(SelectionStart);
            // Moving the start past the inserted text places the caret after it.
            SelectionStart += InText.Length;

            ScrollToCaret();
            OnModified();
        }

        /// <summary>
        /// Finds the text size based on the current font and input text.
        /// </summary>
        /// <param name="InText">Text to measure.</param>
        /// <param name="InFont">Font to measure with.</param>
        /// <param name="InOffset">Starting point when measuring.</param>
        protected virtual Size MeasureText(string InText, SpriteFont InFont, int InOffset = 0)
        {
            if (InFont == null ||
                string.IsNullOrEmpty(InText))
                return Size.Empty;

            // The mask character is set only while measuring and then restored, so other text
            // drawn by the renderer is not affected.
            TextRenderer.PassChar = _UseSystemPasswordChar ? SYSTEM_PASS_CHAR : _PasswordChar;
            Size Measurement = TextRenderer.MeasureText(InText, InFont, InOffset);
            TextRenderer.PassChar = DEFAULT_PASS_CHAR;
            return Measurement;
        }

        /// <summary>
        /// Finds text index in <c>InText</c> of the closest character in the x axis.
        /// </summary>
        /// <param name="InText">Text to look in.</param>
        /// <param name="InFont">Font to measure with.</param>
        /// <param name="InX">Position in X axis to measure against.</param>
        /// <param name="InOffset">Starting position when measuring.</param>
        protected virtual int GetCharacterIndex(string InText, SpriteFont InFont, int InX, int InOffset = 0)
        {
            if (InFont == null ||
                string.IsNullOrEmpty(InText))
                return 0;

            TextRenderer.PassChar = _UseSystemPasswordChar ? SYSTEM_PASS_CHAR : _PasswordChar;
            int Offset = TextRenderer.GetCharacterIndex(InText, InFont, InX, InOffset);
            TextRenderer.PassChar = DEFAULT_PASS_CHAR;
            return Offset;
        }

        /// <summary>
        /// Draws text on sprite renderer with specified font, color, layout bounds, and formatting.
        /// </summary>
        /// <param name="InRenderer">Sprite renderer.</param>
        /// <param name="InLines">Lines of text to draw.</param>
        /// <param name="InFont">Font to draw with.</param>
        /// <param name="InBounds">Layout bounds to draw within.</param>
        /// <param name="InForeColor">Color of text.</param>
        /// <param name="InFlags">Format flags.</param>
        protected virtual void DrawText(SpriteRenderer InRenderer, List<TextLine> InLines, SpriteFont InFont, ref Rectangle InBounds, Vector4 InForeColor, ETextFormatFlags InFlags)
        {
            TextRenderer.DrawOffset = new Point(-_ScrollOffset.X, -_ScrollOffset.Y);
            // Right-aligned text is drawn one more pixel to the left.
            if (((int)TextAlign & ALIGN_RIGHT_MASK) != 0)
                TextRenderer.DrawOffset = TextRenderer.DrawOffset.Offset(-1, 0);

            TextRenderer.PassChar = _UseSystemPasswordChar ? SYSTEM_PASS_CHAR : _PasswordChar;
            TextRenderer.DrawText(InRenderer, InLines, InFont, InBounds, InForeColor, InFlags);
            TextRenderer.PassChar = DEFAULT_PASS_CHAR;
            TextRenderer.DrawOffset = Point.Empty;
        }

        protected override void OnFontChanged(EventArgs InArgs)
        {
            // A new font changes the line height, so the visible line count, every line width and
            // the scroll position are all reset.
            if (Font != null)
                _MaxVisibleLines = ContentRectangle.Height / Font.TextHeight;

            for (int I = 0; I < _Lines.Count; I++)
                _Lines[I].Update(I, true);

            Scroll(Point.Empty);
            UpdateBox(true);
            base.OnFontChanged(InArgs);
        }

        protected override void OnTextAlignChanged(EventArgs InArgs)
        {
            // Alignment only moves lines, so they are repositioned without being remeasured.
            for (int I = 0; I < _Lines.Count; I++)
                _Lines[I].Update(I, false);

            // The horizontal offset goes back to 0 because its valid range depends on alignment;
            // the vertical offset is kept.
            Scroll(new Point(0, _ScrollOffset.Y));
            UpdateScrollBars(false, true);
            base.OnTextAlignChanged(InArgs);
        }

        protected override void OnTextChanged(EventArgs InArgs)
        {
            // Text set from outside rebuilds all lines and clears the selection; text set by an
            // edit only clears the flag.
            if (!_IsInputChange)
            {
                string[] NewLines = Text.Split('\n');

                _Lines.Clear();
                for (int I = 0; I < NewLines.Length; I++)
                    _Lines.Add(new TextBoxLine(this, NewLines[I]));

                UpdateCaret(null);
                UpdateBox(true);

                Select(0, 0);
            }
            else
                _IsInputChange = false;

            base.OnTextChanged(InArgs);
        }

        protected override void OnPress(MouseEventArgs InArgs)
        {
            base.OnPress(InArgs);

            if (Font == null)
                return;

            // The press places the caret under the mouse and makes that point the new anchor with
            // no extension, so a following drag selects from it.
            UpdateCaret(InArgs);

            UpdateSelection();
            _Caret.OriginPosition = _Caret.IndexPosition;
            _Caret.Origin = IndexFromPosition(_Caret.IndexPosition);
            _Caret.Delta = 0;
            ScrollToCaret();
        }

        protected virtual void OnHandleShortcuts(PreviewKeyDownEventArgs InArgs)
        {
            // Control with A selects all, C or Insert copies, X cuts and V pastes; Shift with
            // Insert pastes and Shift with Delete cuts.
            if (InArgs.Modifiers == EKeyModifiers.Control)
            {
                if (InArgs.Key == EInput.KeyA)
                    SelectAll();
                else if (InArgs.Key == EInput.KeyC ||
                         InArgs.Key == EInput.KeyInsert)
                    Copy();
                else if (InArgs.Key == EInput.KeyX)
                    Cut();
                else if (InArgs.Key == EInput.KeyV)
                    Paste();
            }
            else if (InArgs.Modifiers == EKeyModifiers.Shift)
            {
                if (InArgs.Key == EInput.KeyInsert)
                    Paste();
                else if (InArgs.Key == EInput.KeyDelete)
                    Cut();
            }
        }

        protected virtual void OnHandleInput(PreviewKeyDownEventArgs InArgs)
        {
            if (InArgs.Alt)
                return;

            // Tab is taken when AcceptsTab is set and Control is not held. Return is taken only in
            // multiline mode, when AcceptsReturn is set or Control is held.
            if ((InArgs.Key == EInput.KeyTab && AcceptsTab && !InArgs.Control) ||
                 (InArgs.Key == EInput.KeyReturn && (AcceptsReturn || InArgs.Control) && _Multiline))
            {
                if (InArgs.Key == EInput.KeyReturn)
                    InsertText('\n'.ToString());
                else if (_SelectionEndPos.Y - _SelectionStartPos.Y > 0)
                    OnTabLines(InArgs);
                else if (!InArgs.Shift)
                    InsertText('\t'.ToString());

                // Marking the key handled stops it from being processed further, for example as
                // focus navigation.
                InArgs.Handled = true;
                return;
            }

            if (InArgs.Key == EInput.KeyEnd || InArgs.Key == EInput.KeyHome)
                OnHomeEnd(InArgs);
            else if (InArgs.Key == EInput.KeyRight || InArgs.Key == EInput.KeyLeft)
                OnLeftRight(InArgs);
            else if (InArgs.Key == EInput.KeyDown || InArgs.Key == EInput.KeyUp)
                OnUpDown(InArgs);
            else if (InArgs.Key == EInput.KeyDelete || InArgs.Key == EInput.KeyBack)
                OnBackDelete(InArgs);
        }

        protected virtual void OnTabLines(PreviewKeyDownEventArgs InArgs)
        {
            if (ReadOnly)
                return;

            int FirstLine = _SelectionStartPos.Y;
            int LastLine = _SelectionEndPos.Y;
            // A selection ending at column 0 leaves that last line untouched.
            if (_SelectionEndPos.X == 0)
                LastLine--;

            int FirstIndex = IndexFromPosition(new Point(0, FirstLine));
            int Delta = 0;
            int LastIndex = 0;

            StringBuilder NewText = new StringBuilder();
            NewText.Append(Text.Substring(0, FirstIndex));

            for (int I = FirstLine; I <= LastLine; I++)
            {
                TextBoxLine Line = _Lines[I] as TextBoxLine;
                if (Line == null)
                    continue;

                LastIndex += Line.Text.Length + 1;
                if (!string.IsNullOrEmpty(Line.Text))
                {
                    // Shift removes one leading tab where a line has one; otherwise every
                    // non-empty line gets a tab in front, and empty lines stay as they are.
                    if (InArgs.Shift &&
                        !string.IsNullOrEmpty(Line.Text) &&
                        (byte)Line.Text[0] == TextRenderer.TAB_BYTE)
                        Line.Text = Line.Text.Substring(1, Line.Text.Length - 1);
                    else if (!InArgs.Shift)
                        Line.Text = '\t' + Line.Text;
                }

                NewText.Append(Line.Text);
                if (I < LastLine)
                    NewText.Append('\n');
                Delta += Line.Text.Length + 1;
            }

            // LastIndex counts the original lengths plus line breaks, so this appends the text
            // after the last edited line. Selecting lines "a" and "b" gives "\ta\n\tb" and a
            // selection length of 6 - 1 = 5.
            NewText.Append(Text.Substring(FirstIndex + LastIndex - 1));

            _IsInputChange = true;
            Text = NewText.ToString();
            // The new selection spans the edited lines; _Lines were already changed in place, so
            // the flag keeps them.
            SelectionStart = FirstIndex;
            SelectionLength = Delta - 1;
            ScrollToCaret();
        }

        protected virtual void OnHomeEnd(PreviewKeyDownEventArgs InArgs)
        {
            int MoveDelta;
            if (InArgs.Key == EInput.KeyHome)
            {
                TextBoxLine Line = _Lines[_Caret.IndexPosition.Y] as TextBoxLine;
                int FirstChar = 0;
                if (!InArgs.Control)
                    while (FirstChar < Line.Text.Length && IsSpace(Line.Text[FirstChar])) FirstChar++;

                // Control with Home goes to index 0, and Control with End goes to the end of the
                // text.
                MoveDelta = InArgs.Control ? -_Caret.Index : _Caret.IndexPosition.X != FirstChar ? FirstChar - _Caret.IndexPosition.X : -_Caret.IndexPosition.X;
            }
            else
                MoveDelta = InArgs.Control ? Text.Length - _Caret.Index : _Lines[_Caret.IndexPosition.Y].Text.Length - _Caret.IndexPosition.X;

            if (InArgs.Shift)
                ChangeSelection(MoveDelta);
            else
                MoveCaret(MoveDelta, true);
        }

        protected virtual void OnLeftRight(PreviewKeyDownEventArgs InArgs)
        {
            int RightSelector = InArgs.Key == EInput.KeyLeft ? -1 : 1;

            // Control jumps by words using GetNextWordIndex; Shift without other modifiers extends
            // the selection by one character.
            if (InArgs.Control)
            {
                int NewIndex = GetNextWordIndex(RightSelector);

                if (InArgs.Shift)
                    ChangeSelection(NewIndex - _Caret.Index);
                else
                    MoveCaret(NewIndex - _Caret.Index, true);
            }
            else if (InArgs.Modifiers == EKeyModifiers.Shift)
                ChangeSelection(RightSelector);
            else
                MoveCaret(RightSelector);
        }

        protected virtual void OnUpDown(PreviewKeyDownEventArgs InArgs)
        {
            int DownSelector = InArgs.Key == EInput.KeyUp ? -1 : 1;

            if (InArgs.Control)
            {
                // Control with Up or Down scrolls one line and leaves the caret alone; with Shift
                // added it does nothing.
                if (!InArgs.Shift)
                    Scroll(new Point(_ScrollOffset.X, _ScrollOffset.Y + DownSelector * Font.TextHeight));
            }
            else
            {
                int IndexY = MathHelper.Clamp(_Caret.IndexPosition.Y + DownSelector, 0, _Lines.Count - 1);
                if (_Caret.IndexPosition.Y == IndexY)
                    return;

                TextBoxLine Line = _Lines[IndexY] as TextBoxLine;
                // The target column is the character nearest to the remembered X. A caret at X 120
                // keeps returning to 120 even after passing through a short line where it stopped
                // at X 40.
                int CharAtX = GetCharacterIndex(Line.Text, Font, _PreservedX - Line.Start);
                int NewIndex = IndexFromPosition(new Point(CharAtX, IndexY));
                // The flag is held only while the caret moves, so the remembered X survives this
                // move.
                _PreserveX = true;
                if (InArgs.Shift)
                    ChangeSelection(NewIndex - _Caret.Index);
                else
                    MoveCaret(NewIndex - _Caret.Index);
                _PreserveX = false;
            }
        }

        protected virtual void OnBackDelete(PreviewKeyDownEventArgs InArgs)
        {
            // With a selection, Backspace and Delete remove just the selection; with Control they
            // remove to the next word boundary in the key's direction.
            if (_Caret.Delta != 0)
                RemoveSelectedText();
            else if (InArgs.Control)
            {
                int Direction = InArgs.Key == EInput.KeyBack ? -1 : 1;
                int Index = InArgs.Control ? GetNextWordIndex(Direction) : 0;

                if (Direction > 0)
                    Select(_Caret.Index, Index - _Caret.Index);
                else
                    Select(Index, _Caret.Index - Index);

                RemoveSelectedText();
            }
            else if (InArgs.Key == EInput.KeyDelete)
                RemoveCharacter(_Caret.Origin);
            else if (_Caret.Origin > 0)
                RemoveCharacter(--_Caret.Origin);
        }

        protected virtual void OnModified()
        {
            _Caret.ResetVisible();
            Modified = true;
        }

        protected virtual void VScroll_Scroll(object InSender, ScrollEventArgs InArgs)
        {
            // Vertical bar values count lines, so they are scaled by the line height into pixels.
            Scroll(new Point(_ScrollOffset.X, InArgs.NewValue * Font.TextHeight), true);
        }

        protected virtual void HScroll_Scroll(object InSender, ScrollEventArgs InArgs)
        {
            int LocalValue = InArgs.NewValue;

            int AlignFlags = (int)TextAlign;
            // Reverses the shift done in UpdateScrollBars, so that a bar value maps back into the
            // negative offset range used by centre and right alignment.
            if ((AlignFlags & ALIGN_CENTER_MASK) != 0)
                LocalValue = InArgs.NewValue - (_HScroll.Maximum - _HScroll.LargeChange + 1) / 2;
            else if ((AlignFlags & ALIGN_RIGHT_MASK) != 0)
                LocalValue = InArgs.NewValue - (_HScroll.Maximum - _HScroll.LargeChange + 1);

            Scroll(new Point(LocalValue, _ScrollOffset.Y), true);
        }

        #endregion
    }
}
