using dalbeVia.Core;
using dalbeVia.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;

namespace dalbeVia.Forms
{
    /// <summary>
    /// Represents a Control that displays items in a dropdown-able list.
    /// </summary>
    public class ComboBox : Button
    {
        private const int ARROW_SIZE = 17;
        private const int SCROLLBAR_SIZE = 17;
        private DropDownPanel _ItemPanel;
        private PictureBox _ArrowImage;
        private ObjectCollection _Items;
        private Vector4 _SelectionColorVector;
        private Color _SelectionColor;
        private string _DisplayMember;
        private string _ValueMember;
        private int _DropDownWidth;
        private int _DropDownHeight;
        private int _MaxDropDownItems;
        private int _ItemHeight;
        private int _SelectedIndex;
        private bool _DroppedDown;

        /// <summary>
        /// Gets or sets the currently selected item in the ComboBox.
        /// </summary>
        public virtual object SelectedItem
        {
            // With no selection the index is minus one, and the list indexer throws.
            get => _Items[_SelectedIndex];
            set
            {
                // The lookup uses the item's equality. An item that is not in the list is silently
                // ignored.
                var Index = _Items.IndexOf(value);
                if (Index != -1) SelectedIndex = Index;
            }
        }

        public virtual object SelectedValue
        {
            get
            {
                var Item = _Items[SelectedIndex];
                var Info = GetValueInfo(Item);

                // If ValueMember names no property on the item, the item's text is used as the
                // value.
                if (Info == null) return Item.ToString();

                return Info.GetValue(Item, null);
            }
            set
            {
                var Item = _Items[_SelectedIndex];
                var Info = GetValueInfo(Item);

                // If ValueMember names no property, the whole list entry is replaced by the value,
                // which changes the item itself.
                if (Info == null) _Items[_SelectedIndex] = value;
                else Info.SetValue(Item, value, null);
            }
        }

        public virtual Color ArrowColor
        {
            get => _ArrowImage.ImageColor;
            set => _ArrowImage.ImageColor = value;
        }

        public virtual Color SelectionColor
        {
            get => _SelectionColor;
            set
            {
                if (_SelectionColor == value) return;
                _SelectionColor = value;
                _SelectionColorVector = _SelectionColor.ToVector4();
            }
        }

        public virtual string DisplayMember
        {
            get => _DisplayMember;
            set
            {
                if (_DisplayMember == value) return;
                _DisplayMember = value;
                if (_SelectedIndex >= 0) Text = GetDisplayText(_SelectedIndex);
                if (_DroppedDown) _ItemPanel.UpdatePanel();
            }
        }

        public virtual string ValueMember
        {
            get => _ValueMember;
            set
            {
                if (_ValueMember == value) return;
                _ValueMember = value;
            }
        }

        public virtual int DropDownWidth
        {
            get => _DropDownWidth;
            set
            {
                if (value < 1) throw new ArgumentOutOfRangeException(nameof(value));
                if (_DropDownWidth == value) return;
                _DropDownWidth = value;
            }
        }

        public virtual int DropDownHeight
        {
            get => _DropDownHeight;
            set
            {
                if (value < 1) throw new ArgumentOutOfRangeException(nameof(value));
                if (_DropDownHeight == value) return;
                _DropDownHeight = value;
            }
        }

        public virtual int MaxDropDownItems
        {
            get => _MaxDropDownItems;
            set
            {
                if (value < 1 || value > 100) throw new ArgumentOutOfRangeException(nameof(value));
                if (_MaxDropDownItems == value) return;
                _MaxDropDownItems = value;
                // The height is derived from the current ItemHeight, for example 20 * 8 = 160.
                // Changing ItemHeight later does not recompute it.
                DropDownHeight = ItemHeight * _MaxDropDownItems;
            }
        }

        public virtual int ItemHeight
        {
            get => _ItemHeight;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                if (_ItemHeight == value) return;
                _ItemHeight = value;
                if (_DroppedDown) _ItemPanel.UpdatePanel();
            }
        }

        public virtual int SelectedIndex
        {
            get => _SelectedIndex;
            set
            {
                // An empty list rejects every assignment. Minus one cannot be set here, so "no
                // selection" exists only from the initial field value.
                if (value < 0 || value >= Items.Count) throw new ArgumentOutOfRangeException(nameof(value));
                if (_SelectedIndex == value) return;
                _SelectedIndex = value;
                Invalidate();
                // SelectedIndexChanged fires before Text is updated, so its handlers still see the
                // previous display text. SelectionChangeCommitted fires after the text is updated.
                OnSelectedIndexChanged(EventArgs.Empty);
                Text = GetDisplayText(_SelectedIndex);
                OnSelectionChangeCommitted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets whether the DropDownPanel is dropped down.
        /// </summary>
        public virtual bool DroppedDown
        {
            get => _DroppedDown;
            set
            {
                // Nothing happens when the state is unchanged. Opening is refused while the
                // control has no parent, but closing is still allowed.
                if (_DroppedDown == value || Parent == null && value) return;
                _DroppedDown = value;

                // The panel's presence in the desktop's top controls is the real open state. If it
                // already matches the new value, no invalidation or event is raised.
                var Index = Desktop.TopControls.IndexOf(_ItemPanel);
                if (_DroppedDown == (Index != -1)) return;

                Invalidate();
                _ItemPanel.Invalidate();
                if (!_DroppedDown)
                {
                    Desktop.TopControls.RemoveAt(Index);
                    return;
                }

                // The combo is activated before the panel is added, and the panel is sized by Open
                // only after it is in the top controls. The DropDown event fires after that, once
                // the panel is already placed.
                Activate();
                Desktop.TopControls.Add(_ItemPanel);

                _ItemPanel.Open();
                OnDropDown(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A collection that stores the objects in the ComboBox.
        /// </summary>
        public virtual ObjectCollection Items { get => _Items; }

        /// <summary>
        /// Occurs before the dropdown of the ComboBox appears.
        /// </summary>
        public event EventHandler DropDown;
        /// <summary>
        /// Occurs when the selected index of the ComboBox changes.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Occurs when the selected index of the ComboBox changes.
        /// </summary>
        public event EventHandler SelectionChangeCommitted;

        /// <summary>
        /// Performs layout logic.
        /// </summary>
        public override void PerformLayout(Control InAffectedControl, string InAffectedProperty)
        {
            base.PerformLayout(InAffectedControl, InAffectedProperty);
            if (_DroppedDown) _ItemPanel.UpdatePanel();
        }

        /// <summary>
        /// Gets the index of the first item in the ComboBox starting with the specified String.
        /// </summary>
        public virtual int FindString(string InText) => FindString(InText, 0);

        /// <summary>
        /// Gets the index of the first item in the ComboBox starting with the specified String and optionally starting at the specified index.
        /// </summary>
        public virtual int FindString(string InText, int InStartIndex)
        {
            for (var Index = InStartIndex; Index < _Items.Count; Index++)
            {
                if (GetDisplayText(Index).StartsWith(InText)) return Index;
            }
            return -1;
        }

        /// <summary>
        /// Gets the index of the first item in the ComboBox that exactly matches the specified String.
        /// </summary>
        public virtual int FindStringExact(string InText) => FindStringExact(InText, 0);

        /// <summary>
        /// Gets the index of the first item in the ComboBox exactly matching the specified String and optionally starting at the specified index.
        /// </summary>
        public virtual int FindStringExact(string InText, int InStartIndex)
        {
            for (var Index = InStartIndex; Index < _Items.Count; Index++)
            {
                var Text = GetDisplayText(Index);
                if (InText == Text) return Index;
            }
            return -1;
        }

        /// <summary>
        /// Called when the Control is created.
        /// </summary>
        protected override void SetupControl()
        {
            _Items = new ObjectCollection();
            _ItemPanel = new DropDownPanel(this);
            _ArrowImage = new PictureBox();
            base.SetupControl();
            // Only the left mouse button counts as a click.
            _ClickButtons = EInput.MouseLButton;
            // The field is set directly because the SelectedIndex setter rejects minus one.
            _SelectedIndex = -1;
            // This must precede the MaxDropDownItems assignment, whose setter reads ItemHeight to
            // derive DropDownHeight.
            _ItemHeight = 20;

            MaxDropDownItems = 8;

            _ArrowImage.BackColor = Color.Transparent;
            // The arrow texture is rotated half a turn so it points the other way.
            _ArrowImage.ImageRotation = MathHelper.DegreesToRadians(180);
            _ArrowImage.ImageAlign = EContentAlignment.MiddleCenter;
            _ArrowImage.Click += ArrowImage_Click;

            Controls.Add(_ArrowImage);
        }

        /// <summary>
        /// Resets all style properties.
        /// </summary>
        protected override void SetupStyle()
        {
            base.SetupStyle();
            TextAlign = EContentAlignment.MiddleLeft;
            ArrowColor = SelectionColor = Color.CornflowerBlue;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing or resetting managed or unmanaged resources.
        /// </summary>
        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
            {
                // Closing first removes the panel from the desktop's top controls, so no disposed
                // panel stays there.
                DroppedDown = false;
                _ItemPanel.Dispose();
            }
            base.Dispose(InDisposing);
        }

        /// <summary>
        /// Called when a key is pressed.
        /// </summary>
        protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
        {
            base.Graphics_PreviewKeyDown(InArgs);

            _ItemPanel.Graphics_PreviewKeyDown_Internal(InArgs);
        }

        /// <summary>
        /// Updates the referenced desktop.
        /// </summary>
        protected override void UpdateDesktop(Desktop InDesktop)
        {
            base.UpdateDesktop(InDesktop);
            if (Desktop == null) return;

            _ArrowImage.Image = InDesktop.DesktopTex;
            _ArrowImage.ImageSource = Forms.Desktop.ArrowSource;
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();
            // The arrow sits inside the right padding. For example, a width of 120 and right
            // padding of 2 give x = 120 - 17 - 2 = 101.
            _ArrowImage.Location = new Point(ClientRectangle.Width - ARROW_SIZE - Padding.Right, Padding.Top);
            _ArrowImage.Size = new Size(ARROW_SIZE, ContentRectangle.Height);
        }

        /// <summary>
        /// Path-style ellipsis is removed from the inherited text flags.
        /// </summary>
        protected override ETextFormatFlags GetTextFormatFlags() => base.GetTextFormatFlags() & ~ETextFormatFlags.PathEllipsis;

        /// <summary>
        /// The text area is narrowed by the arrow width so text never runs under the arrow.
        /// </summary>
        protected override Rectangle GetContentRectangle() => base.GetContentRectangle().Increase(-ARROW_SIZE, 0);

        protected virtual string GetDisplayText(int InIndex)
        {
            var Item = _Items[InIndex];

            // Each missing piece falls back to the item's own text: no DisplayMember, no such
            // property, or a null property value.
            if (string.IsNullOrEmpty(DisplayMember)) return Item.ToString();

            var Info = Item.GetType().GetProperty(DisplayMember);
            if (Info == null) return Item.ToString();

            var Value = Info.GetValue(Item, null);
            if (Value == null) return Item.ToString();

            return Value.ToString();
        }

        protected virtual PropertyInfo GetValueInfo(object InObject)
        {
            if (InObject == null) throw new ArgumentNullException(nameof(InObject));
            // An empty ValueMember makes SelectedValue unusable in both directions.
            if (string.IsNullOrEmpty(ValueMember)) throw new InvalidOperationException(nameof(ValueMember));
            return InObject.GetType().GetProperty(ValueMember);
        }

        /// <summary>
        /// Raises the <see cref="ParentChanged"/> event.
        /// </summary>
        protected override void OnParentChanged(EventArgs InArgs)
        {
            base.OnParentChanged(InArgs);
            // A control that moves to another parent is always closed, since the panel's position
            // depends on the owner's location.
            DroppedDown = false;
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event.
        /// </summary>
        protected override void OnClick(EventArgs InArgs)
        {
            // The list only toggles when there is something to show.
            if (Items.Count > 0) DroppedDown = !_DroppedDown;
            base.OnClick(InArgs);
        }

        /// <summary>
        /// Raises the <see cref="DropDown"/> event.
        /// </summary>
        protected virtual void OnDropDown(EventArgs InArgs) => DropDown?.Invoke(this, InArgs);

        /// <summary>
        /// Raises the <see cref="SelectedIndexChanged"/> event.
        /// </summary>
        protected virtual void OnSelectedIndexChanged(EventArgs InArgs) => SelectedIndexChanged?.Invoke(this, InArgs);

        /// <summary>
        /// Raises the <see cref="SelectionChangeCommitted"/> event.
        /// </summary>
        protected virtual void OnSelectionChangeCommitted(EventArgs InArgs) => SelectionChangeCommitted?.Invoke(this, InArgs);

        protected virtual void ArrowImage_Click(object InSender, EventArgs InArgs) => OnClick(EventArgs.Empty);

        /// <summary>
        /// Represents the panel accessible when the ComboBox is dropped down.
        /// </summary>
        public class DropDownPanel : Panel
        {
            private ComboBox _Owner;
            private ScrollBar _VScroll;
            private int _TempSelectedIndex;

            private int TempSelectedIndex
            {
                get => _TempSelectedIndex;
                set
                {
                    if (_TempSelectedIndex == value) return;
                    _TempSelectedIndex = value;

                    // This is the row's top relative to the visible area, and the view scrolls
                    // just enough to show the whole row. With a row height of 20, a scroll of 100
                    // and a client height of 160, row 13 has top 160, so the scroll becomes 100 +
                    // 160 + 20 - 160 = 120.
                    var ItemTop = _TempSelectedIndex * _Owner._ItemHeight - _VScroll.Value;

                    if (ItemTop < 0) Scroll(_VScroll.Value + ItemTop);
                    else if (ItemTop + _Owner._ItemHeight > ClientRectangle.Height)
                        Scroll(_VScroll.Value + ItemTop + _Owner._ItemHeight - ClientRectangle.Height);

                    Invalidate();
                }
            }

            /// <summary>
            /// Constructs an instance of the <see cref="DropDownPanel"/> class.
            /// </summary>
            public DropDownPanel(ComboBox InOwner)
            {
                _Owner = InOwner;
            }

            public virtual void Open()
            {
                // The field is set directly so the scroll-into-view logic does not run before
                // UpdatePanel has sized the scrollbar.
                _TempSelectedIndex = _Owner._SelectedIndex;

                UpdatePanel();

                // This puts the selected row at the top. Scroll clamps the result, so minus one or
                // the last rows stay within range.
                if (_VScroll.Visible)
                    Scroll(_Owner._ItemHeight * _Owner._SelectedIndex);
            }

            public virtual void UpdatePanel()
            {
                Invalidate();

                UpdateForm();
                BackColor = _Owner.BackColor;
                InactiveBorderColor = _Owner.BorderColor;

                // The full content height includes the panel border.
                var TotalHeight = _Owner._ItemHeight * _Owner.Items.Count + Border.Vertical;

                var CalcHeight = Math.Min(_Owner._DropDownHeight, TotalHeight);
                var PosX = (int)_Owner.LocationVector.X;
                var PosY = 0;

                // The panel opens below the owner if it fits there, otherwise above. If it fits on
                // neither side it starts at the top of the screen and is cut to the screen height.
                if (Desktop.Graphics.Height - _Owner.LocationVector.Y - _Owner.Height > CalcHeight) PosY = (int)_Owner.LocationVector.Y + _Owner.Height;
                else if (_Owner.LocationVector.Y > CalcHeight) PosY = (int)_Owner.LocationVector.Y - CalcHeight;

                // The panel is never narrower than the combo itself.
                Bounds = new Rectangle(PosX, PosY, Math.Max(_Owner.Width, _Owner._DropDownWidth), Math.Min(CalcHeight, Desktop.Graphics.Height - PosY));

                _VScroll.Visible = TotalHeight > CalcHeight;

                if (!_VScroll.Visible)
                {
                    // With everything visible, scrolling is reset so rows are drawn from offset
                    // zero.
                    _VScroll.Maximum = _VScroll.Value = 0;
                    return;
                }

                _VScroll.Bounds = new Rectangle(ClientRectangle.Width - SCROLLBAR_SIZE, 0, SCROLLBAR_SIZE, ClientRectangle.Height);
                // Maximum is the full content height and LargeChange is the visible height, so
                // Scroll allows at most Maximum - LargeChange + 1. For example, 20 rows of 20 in a
                // 160-high panel allow values up to 241.
                _VScroll.Maximum = _Owner._ItemHeight * _Owner.Items.Count;
                _VScroll.LargeChange = Height;
                _VScroll.SmallChange = _Owner._ItemHeight;
            }

            /// <summary>
            /// Called when the Control is created.
            /// </summary>
            protected override void SetupControl()
            {
                base.SetupControl();
                _VScroll = new ScrollBar();
                _VScroll.CanFocus = false;
                _VScroll.Scroll += VScroll_Scroll;

                Controls.Add(_VScroll);

                CanFocus = false;
            }

            /// <summary>
            /// Resets all style properties.
            /// </summary>
            protected override void SetupStyle()
            {
                base.SetupStyle();
                BorderStyle = EBorderStyle.Custom;
                Border = new Padding(1);
            }

            protected override void UpdateForm()
            {
                Form = _Owner.Form;
                UpdateDesktop(_Owner.Desktop);
                UpdateChildren();
            }

            /// <summary>
            /// Renders the client area.
            /// </summary>
            protected override void RenderClient(SpriteRenderer InRenderer)
            {
                base.RenderClient(InRenderer);

                // Minus one means no row is highlighted.
                if (_TempSelectedIndex < 0) return;

                var ItemTop = _TempSelectedIndex * _Owner._ItemHeight - _VScroll.Value;

                // A row partly scrolled off the top is still drawn; only rows wholly outside the
                // view are skipped.
                if (ItemTop < -_Owner._ItemHeight) return;
                if (ItemTop >= ClientRectangle.Height) return;

                var Top = new Vector2(ClippedClientRectangle.X, ClippedClientRectangle.Y + ItemTop);
                var Size = new Vector2(ClientRectangle.Width, _Owner._ItemHeight);
                InRenderer.Draw(Desktop.DesktopTex, Top, Size, Forms.Desktop.WhiteSource, _Owner._SelectionColorVector);
            }

            /// <summary>
            /// Renders the text.
            /// </summary>
            protected override void RenderText(SpriteRenderer InRenderer, ETextFormatFlags InFlags, ref Rectangle InTextBounds)
            {
                // These are the first and last rows touching the view. A scroll of 50 with rows of
                // 20 and a height of 160 gives rows 2 to 10, capped at the last item.
                var StartIndex = _VScroll.Value / _Owner._ItemHeight;
                var EndIndex = Math.Min((_VScroll.Value + ClientRectangle.Height) / _Owner._ItemHeight, _Owner.Items.Count - 1);

                // This offset centres each line of text vertically within its row.
                var Y = _Owner._ItemHeight / 2 - Font.TextHeight / 2;

                for (var Index = StartIndex; Index <= EndIndex; Index++)
                {
                    var ItemTop = _Owner._ItemHeight * Index - _VScroll.Value + Y;

                    TextRenderer.DrawText(InRenderer, _Owner.GetDisplayText(Index), Font, ContentLocationVector + new Vector2(0, ItemTop), Vector4.One);
                }
            }

            /// <summary>
            /// Called when a key is pressed.
            /// </summary>
            protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
            {
                base.Graphics_PreviewKeyDown(InArgs);

                if (_Owner.Items.Count == 0) return;

                // While open, the arrow keys move from the highlighted row; while closed, they
                // move from the committed selection. Either way the owner's selection changes at
                // once.
                var SelectedIndex = _Owner._DroppedDown ? _TempSelectedIndex : _Owner.SelectedIndex;

                if (InArgs.Key == EInput.KeyLeft || InArgs.Key == EInput.KeyUp)
                    _Owner.SelectedIndex = TempSelectedIndex = Math.Max(SelectedIndex - 1, 0);
                else if (InArgs.Key == EInput.KeyRight || InArgs.Key == EInput.KeyDown)
                    _Owner.SelectedIndex = TempSelectedIndex = Math.Min(SelectedIndex + 1, _Owner.Items.Count - 1);
            }

            /// <summary>
            /// Called when the mouse cursor is moved.
            /// </summary>
            protected override void Graphics_MouseMove(MouseEventArgs InArgs)
            {
                if (State == EControlState.Hover)
                {
                    if (ClippedContentRectangle.Contains(InArgs.Location))
                    {
                        // The row is found from the cursor's height within the panel plus the
                        // scroll offset. It is clamped because the last row may not fill the view.
                        var Index = (int)((InArgs.Y - ClippedBounds.Y + _VScroll.Value) / (float)_Owner._ItemHeight);
                        TempSelectedIndex = MathHelper.Clamp(Index, 0, _Owner.Items.Count - 1);
                    }
                }
                base.Graphics_MouseMove(InArgs);
            }

            /// <summary>
            /// Called when a mouse button is down.
            /// </summary>
            protected override void Graphics_MouseDown(MouseEventArgs InArgs)
            {
                // A press outside both the panel and the combo closes the list and is not passed
                // on. A press on the combo goes through so its own click can toggle.
                if (!ClippedBounds.Contains(InArgs.Location) && !_Owner.ClippedBounds.Contains(InArgs.Location))
                {
                    _Owner.DroppedDown = false;
                    return;
                }
                base.Graphics_MouseDown(InArgs);
            }

            /// <summary>
            /// Called when the mouse wheel is moved.
            /// </summary>
            protected override void Graphics_MouseWheel(MouseEventArgs InArgs)
            {
                base.Graphics_MouseWheel(InArgs);
                // Each 120-unit wheel notch scrolls one row. Integer division means smaller deltas
                // do not scroll.
                Scroll(_VScroll.Value - InArgs.Delta / 120 * _Owner._ItemHeight);
            }

            protected override ETextFormatFlags GetTextFormatFlags() => ETextFormatFlags.VerticalCenter;

            protected override bool ShouldRenderText() => Font != null;

            /// <summary>
            /// Scrolls the vertical axis.
            /// </summary>
            protected virtual void Scroll(int InY)
            {
                _VScroll.Value = MathHelper.Clamp(InY, _VScroll.Minimum, _VScroll.Maximum - _VScroll.LargeChange + 1);
                // The rows have moved under the cursor, so the hover highlight is recomputed.
                Graphics_MouseMove_Internal(Desktop.LastMouseArgs);
                Invalidate();
            }

            /// <summary>
            /// Raises the <see cref="Click"/> event.
            /// </summary>
            protected override void OnClick(EventArgs InArgs)
            {
                base.OnClick(InArgs);

                // A selection is committed only when a row is hovered and highlighted.
                if (State == EControlState.Hover && _TempSelectedIndex >= 0)
                {
                    _Owner.SelectedIndex = _TempSelectedIndex;
                    _Owner.DroppedDown = false;
                }
            }

            protected virtual void VScroll_Scroll(object InSender, ScrollEventArgs InArgs) => Invalidate();
        }

        /// <summary>
        /// Represents a collection of objects for a ComboBox.
        /// </summary>
        public sealed class ObjectCollection : ICollection
        {
            private readonly List<object> _InnerList;

            /// <summary>
            /// Gets whether the collection is synchronized.
            /// </summary>
            public bool IsSynchronized => false;
            /// <summary>
            /// Gets the object this collection instance itself.
            /// </summary>
            public object SyncRoot => this;
            /// <summary>
            /// Gets or sets the object at the specified index.
            /// </summary>
            public object this[int Index]
            {
                get => _InnerList[Index];
                set => _InnerList[Index] = value;
            }
            /// <summary>
            /// Gets the number of items in the collection.
            /// </summary>
            public int Count => _InnerList.Count;
            /// <summary>
            /// Gets whether the collection is read-only.
            /// </summary>
            public bool IsReadOnly => false;

            /// <summary>
            /// Constructs an instance of the <see cref="ObjectCollection"/> class.
            /// </summary>
            public ObjectCollection()
            {
                _InnerList = new List<object>();
            }

            /// <summary>
            /// Returns an enumerator for the collection.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                // The enumerator reads the live list by index, so changes made during enumeration
                // are not detected.
                for (var Index = 0; Index < _InnerList.Count; Index++)
                    yield return _InnerList[Index];
            }

            /// <summary>
            /// Returns the zero-based index of the specified item within the ComboBox.
            /// </summary>
            public int IndexOf(object InObject) => _InnerList.IndexOf(InObject);

            /// <summary>
            /// Determines whether the specified object is located within the ComboBox.
            /// </summary>
            public bool Contains(object InObject) => _InnerList.Contains(InObject);

            /// <summary>
            /// Adds an object to the collection without sorting.
            /// </summary>
            public void Add(object InObject) => Insert(_InnerList.Count, InObject);

            /// <summary>
            /// Adds an array of objects to the collection.
            /// </summary>
            public void AddRange(object[] InObjects)
            {
                for (var Index = 0; Index < InObjects.Length; Index++)
                    Add(InObjects[Index]);
            }

            /// <summary>
            /// Adds an object to the specified index of the collection.
            /// </summary>
            public void Insert(int InIndex, object InObject)
            {
                // Null items are rejected, so display and value lookups always have an object to
                // work with.
                if (InObject == null)
                    throw new ArgumentException("No Object!");
                _InnerList.Insert(InIndex, InObject);
            }

            /// <summary>
            /// Moves an object to the new position.
            /// </summary>
            public void Move(object InObject, int InIndex)
            {
                // An object that is not in the collection is ignored. The target index applies to
                // the list after removal, so it shifts by one for items that were before the
                // target.
                var Index = _InnerList.IndexOf(InObject);

                if (Index == -1)
                    return;

                _InnerList.RemoveAt(Index);
                _InnerList.Insert(InIndex, InObject);
            }

            /// <summary>
            /// Copies the collection into an array.
            /// </summary>
            public void CopyTo(Array InArray, int InIndex)
            {
                // Items are copied in order starting at the given array offset. The array must
                // have room for Count elements from that offset.
                for (var Index = 0; Index < _InnerList.Count; Index++)
                    InArray.SetValue(_InnerList[Index], Index + InIndex);
            }

            /// <summary>
            /// Removes all objects from the collection.
            /// </summary>
            public void Clear() => _InnerList.Clear();

            /// <summary>
            /// Remove an object from the collection.
            /// </summary>
            public void Remove(object InObject) => _InnerList.Remove(InObject);

            /// <summary>
            /// Removes the object at the specified index.
            /// </summary>
            public void RemoveAt(int InIndex) => _InnerList.RemoveAt(InIndex);
        }
    }
}
