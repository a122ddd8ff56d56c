/*
 * Implements a scrolling multi-column list whose rows are controls under resizable column headers,
 * with selection by click, by keyboard and by dragging a rectangle. Columns, Items and
 * SelectedIndices are binding lists, and their ListChanged handlers keep the header panel, the
 * per-column item panels and the selection indices in step. Each item's sub-item at position i
 * goes into column i's ColumnItemsPanel list. Each such panel keeps as child controls only the
 * rows in view, worked out from the shared vertical scroll offset. The SelectionPanel parents
 * every column panel, draws highlights, the selector outline and the drag rectangle, and maps
 * mouse Y to a row through the owner. Scroll is the only method that assigns the scroll offset; it
 * clamps the offset, shifts the header and item panels and refreshes the scroll bars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
    /// <summary>
    /// Hosts four child controls created in SetupControl: a header panel, a SelectionPanel that
    /// parents the column item panels, and a horizontal and a vertical scroll bar.
    /// </summary>
    public class ListView
        : Control
    {
        

        /// <summary>
        /// Pairs a header control in the owner's header panel with a ColumnItemsPanel in the
        /// owner's item panel; setting Owner moves both of them into or out of a list view, at this
        /// column's index.
        /// </summary>
        public class Column
        {
            

            ListView _Owner;
            
            public ListView Owner
            {
                get { return _Owner; }
                // Going through SetOwner means assigning an owner also restyles the header and
                // places the header and panel in the owner's panels.
                set { SetOwner(value); }
            }



            Control _Header;

            public Control Header
            {
                get { return _Header; }
                set { SetHeader(value); }
            }



            /// <summary>
            /// Created once in Initialize and kept for the column's life; it holds the cell
            /// controls for this column.
            /// </summary>
            public ColumnItemsPanel Panel { get; private set; }



            public Column(Control InHeader)
            {
                Initialize(InHeader);
            }

            /// <summary>
            /// The label height is left at zero here; attaching the column to an owner resizes the
            /// header to the owner's HeaderHeight.
            /// </summary>
            public Column(string InText, int InWidth)
            {
                Label lbl = new Label()
                {
                    Size = new Size(InWidth, 0),
                    Text = InText,
                    TextWordBreak = false
                };
                Initialize(lbl);
            }
            
            public Column(string InText, int InWidth, EContentAlignment InAlign)
                : this(InText, InWidth)
            {
                Header.TextAlign = InAlign;
            }



            public virtual void UpdatePanel()
            {
                // Needs an owner. The width follows the header, and the height is the smaller of
                // all rows stacked and the visible item area. Example: ActualItemHeight 28 and 10
                // items give 280; with a 200 pixel item area the panel gets 200.
                Panel.Size = new Size(_Header.Width, Math.Min(_Owner.ActualItemHeight * _Owner._Items.Count, _Owner._ItemPanel.ContentSize.Height));
            }



            /// <summary>
            /// The panel is built before the header is set, because SetOwner and SetHeader both use
            /// it. With no owner yet, SetHeader only stores the control; styling and insertion wait
            /// until an owner is set.
            /// </summary>
            protected virtual void Initialize(Control InHeader)
            {
                Panel = new ColumnItemsPanel();
                Panel.StateChanged += Control_StateChanged;
                Panel.MouseDoubleClick += Control_MouseDoubleClick;
                Panel.ControlAdded += Panel_ControlAdded;
                Panel.ControlRemoved += Panel_ControlRemoved;
                SetHeader(InHeader);
            }

            



            /// <summary>
            /// Detaches the header and panel from the previous owner's panels, then attaches them
            /// to the new one at the column's index. A null owner only detaches.
            /// </summary>
            protected virtual void SetOwner(ListView InOwner)
            {
                if (_Owner == InOwner)
                {
                    return;
                }

                if (_Owner != null)
                {
                    int _Index;
                    if (_Header != null)
                    {
                        if ((_Index = _Owner._HeaderPanel.Controls.IndexOf(_Header)) != -1)
                        {
                            _Owner._HeaderPanel.Controls.RemoveAt(_Index);
                        }
                    }
                    if (Panel != null)
                    {
                        if ((_Index = _Owner._ItemPanel.Controls.IndexOf(Panel)) != -1)
                        {
                            _Owner._ItemPanel.Controls.RemoveAt(_Index);
                        }
                    }
                }
                
                // The panel gets the same owner, because its scrolling math reads the owner's item
                // height and item list.
                _Owner = Panel.Owner = InOwner;

                if (_Owner == null)
                {
                    return;
                }
                if (_Header != null)
                {
                    _Header.Size = new Size(_Header.Width, _Owner.HeaderHeight);
                }
                // The panel is inserted before the header is re-applied, so both sit at the same
                // position in their collections.
                InsertAtColumnPosition(_Owner._ItemPanel.Controls, Panel);
                // Clearing the field first stops SetHeader from returning on its equality check,
                // so it styles, hooks and inserts the same header into the new owner.
                Control _Old = _Header; _Header = null;
                SetHeader(_Old);
                UpdatePanel();
                // Brings the new panel in line with the owner's current vertical scroll position,
                // so its shown rows match the other columns.
                Panel.UpdateScroll(_Owner._ScrollOffset.Y);
            }

            /// <summary>
            /// Swaps the header control. The old one is unhooked and removed only while there is an
            /// owner; the new one is styled and inserted only when both it and an owner exist.
            /// </summary>
            protected virtual void SetHeader(Control InHeader)
            {
                if (_Header == InHeader)
                {
                    return;
                }

                if (_Header != null && _Owner != null)
                {
                    _Header.SizeChanged -= Header_SizeChanged;
                    _Owner._HeaderPanel.Controls.Remove(_Header);
                }

                _Header = InHeader;

                if (_Header == null || _Owner == null)
                {
                    return;
                }
                
                _Header.BorderStyle = EBorderStyle.Line;
                // Starts at the header panel's padding corner; UpdateColumns later moves it to its
                // x position.
                _Header.Location = new Point(Owner._HeaderPanel.Padding.Left, Owner._HeaderPanel.Padding.Top);
                _Header.MinimumSize = new Size(4, _Header.MinimumSize.Height);
                // The 4 pixel right-hand resize area lets the user drag the column width, and the
                // 4 pixel minimum width keeps that handle grabbable.
                _Header.ResizeArea = new Padding(0, 0, 4, 0);
                _Header.Border = new Padding(0, 0, 1, 0);
                _Header.Padding = new Padding(HEADER_PADDING);
                // Uses one border colour for both states, so the 1 pixel right border works as a
                // column separator that keeps its look whatever the header's state.
                _Header.ActiveBorderColor = _Header.InactiveBorderColor;
                _Header.BackColor = Color.Transparent;
                _Header.Sizable = true;
                _Header.NoFocusReorder = true;
                // Any width change, including a user drag, runs UpdateColumns from this column
                // onward.
                _Header.SizeChanged += Header_SizeChanged;
                UpdatePanel();
                
                InsertAtColumnPosition(_Owner._HeaderPanel.Controls, _Header);
            }

            /// <summary>
            /// Puts the control at this column's position among the owner's columns, so panels and
            /// headers keep the column order; past the end of the collection it is appended.
            /// </summary>
            private void InsertAtColumnPosition(ControlCollection InControls, Control InControl)
            {
                // Example: for the third column (position 2) when the collection holds one
                // control, 2 is past Count 1, so the control is appended instead.
                int _Pos = _Owner._Columns.IndexOf(this);
                if (_Pos >= 0 && _Pos <= InControls.Count)
                {
                    InControls.Insert(_Pos, InControl);
                }
                else
                {
                    InControls.Add(InControl);
                }
            }



            /// <summary>
            /// A press on the column panel or on one of its label cells becomes an item click, but
            /// not while a resize drag is in progress. OnItemClick finds the row from the mouse Y,
            /// not from the sender.
            /// </summary>
            protected virtual void Control_StateChanged(object InSender, EventArgs InArgs)
            {
                Control _Control = InSender as Control;
                if (_Control != null && _Control.State == EControlState.Press && _Control.ResizeState == EResizeState.None)
                {
                    Owner.OnItemClick();
                }
            }

            /// <summary>
            /// Raised only when something is selected, and the sender passed to
            /// ItemMouseDoubleClick is this Column, not the ListView.
            /// </summary>
            protected virtual void Control_MouseDoubleClick(object InSender, MouseEventArgs InArgs)
            {
                if (Owner.SelectedIndices.Count > 0)
                {
                    Owner.ItemMouseDoubleClick?.Invoke(this, InArgs);
                }
            }
            
            protected virtual void Header_SizeChanged(object InSender, EventArgs InArgs)
            {
                Owner.UpdateColumns(this);
            }

            /// <summary>
            /// Runs every time a cell control enters the panel, which happens repeatedly as rows
            /// scroll into view. Label cells get click and double-click hooks and lose focus; every
            /// cell is anchored and loses its border.
            /// </summary>
            protected virtual void Panel_ControlAdded(object InSender, ControlEventArgs InArgs)
            {
                if (Owner == null || InArgs.Control == null)
                {
                    return;
                }

                // Adding controls can change the row count the panel must cover, so its size is
                // refreshed first.
                UpdatePanel();

                if (InArgs.Control is Label)
                {
                    InArgs.Control.StateChanged += Control_StateChanged;
                    InArgs.Control.MouseDoubleClick += Control_MouseDoubleClick;
                    InArgs.Control.CanFocus = false;
                }
                InArgs.Control.Anchor = EAnchorStyles.Left | EAnchorStyles.Right | EAnchorStyles.Top;
                InArgs.Control.BorderStyle = EBorderStyle.None;
                InArgs.Control.NoFocusReorder = true;
            }

            /// <summary>
            /// Unhooks what Panel_ControlAdded hooked, so a label scrolled out and back in does not
            /// collect duplicate handlers.
            /// </summary>
            protected virtual void Panel_ControlRemoved(object InSender, ControlEventArgs InArgs)
            {
                if (InArgs.Control != null && InArgs.Control is Label)
                {
                    InArgs.Control.StateChanged -= Control_StateChanged;
                    InArgs.Control.MouseDoubleClick -= Control_MouseDoubleClick;
                }
            }
        }
        

        /// <summary>
        /// Shows one column's cells with virtualization. _List holds this column's cell for each
        /// row, and Controls holds only the slice starting at row _StackIndex, at most
        /// _MaxVisibleControls long. Cells are positioned by their offset from the first shown row,
        /// less the sub-row scroll remainder.
        /// </summary>
        public class ColumnItemsPanel
            : Panel
        {
            
            public ListView Owner { get; set; }



            BindingList<Control> _List;

            public BindingList<Control> List
            {
                get { return _List; }
            }



            /// <summary>
            /// Rows that fit in the content height plus two, for the rows cut off at the top and
            /// bottom. Example: height 200 and ActualItemHeight 28 give 200 / 28 + 2 = 9.
            /// </summary>
            int _MaxVisibleControls;

            /// <summary>
            /// Index of the first row in view.
            /// </summary>
            int _StackIndex;

            /// <summary>
            /// Pixels of the first shown row scrolled above the top edge.
            /// </summary>
            int _ModY;


            
            /// <summary>
            /// Example: InScrollY 70 with ActualItemHeight 28 gives first row 2 and remainder 14.
            /// If the first row changed, all controls are rebuilt; otherwise the existing ones are
            /// only moved.
            /// </summary>
            public void UpdateScroll(int InScrollY)
            {
                int _OldIndex = _StackIndex;
                _StackIndex = InScrollY / Owner.ActualItemHeight;
                _ModY = InScrollY - _StackIndex * Owner.ActualItemHeight;
                if (_StackIndex != _OldIndex)
                {
                    OnControlsReset();
                }
                else
                {
                    UpdateControls();
                }
            }



            protected override void SetupControl()
            {
                base.SetupControl();
                _List = new BindingList<Control>();
                _List.ListChanged += List_ListChanged;
                // Only the left button counts as a click on a column panel.
                _ClickButtons = EInput.MouseLButton;
            }

            /// <summary>
            /// Runs on resize. Controls are refreshed only when the number of rows that fit has
            /// changed.
            /// </summary>
            protected override void UpdateContent()
            {
                if (Owner == null)
                {
                    return;
                }
                int _OldMax = _MaxVisibleControls;
                _MaxVisibleControls = ContentSize.Height / Owner.ActualItemHeight + 2;
                if (_MaxVisibleControls != _OldMax)
                {
                    UpdateControls();
                }
            }

            /// <summary>
            /// First trims controls beyond capacity from the end, or appends cells for the
            /// following rows when under capacity. It then lays out each shown row from its offset
            /// to the first row.
            /// </summary>
            protected virtual void UpdateControls()
            {
                int _ControlCountDif = Controls.Count - _MaxVisibleControls;
                if (_ControlCountDif > 0)
                {
                    for (int _Index = 0; _Index < _ControlCountDif; _Index++)
                    {
                        Controls.RemoveAt(Controls.Count - 1);
                    }
                }
                else if (_ControlCountDif < 0)
                {
                    // Adds no more than the rows left in the list. Example: capacity 9, 3
                    // controls, 20 entries and first row 15 give min(6, 20 - 15 - 3) = 2.
                    int _Count = Math.Min(Math.Abs(_ControlCountDif), _List.Count - _StackIndex - Controls.Count);
                    for (int _Index = 0; _Index < _Count; _Index++)
                    {
                        // Controls.Count grows with each insert, so each pass takes the next row
                        // after those already shown.
                        InsertControl(_StackIndex + Controls.Count);
                    }
                }
                
                // The panel's position among the item panel's children is its column index,
                // because InsertAtColumnPosition keeps them in column order.
                int _ColumnIndex = Parent.Controls.IndexOf(this);
                int _Idx = 0;
                for (int _Index = 0; _Index < _MaxVisibleControls; _Index++)
                {
                    if (_StackIndex + _Index >= Owner.Items.Count)
                    {
                        break;
                    }
                    if (_Idx >= Controls.Count)
                    {
                        break;
                    }
                    // A row with fewer sub-items than this column's index gets no control, so the
                    // control index lags behind the row index from there on.
                    if (_ColumnIndex < Owner.Items[_StackIndex + _Index].SubItems.Count)
                    {
                        // Example: ItemPadding 2, ItemHeight 24 (ActualItemHeight 28), second
                        // shown row, remainder 14: top = 2 + 28 - 14 = 16, and width is the panel
                        // width minus 4.
                        Controls[_Idx++].Bounds = new Rectangle(Owner.ItemPadding, Owner.ItemPadding + Owner.ActualItemHeight * _Index - _ModY, Width - Owner.ItemPadding * 2, Owner.ItemHeight);
                    }
                }
            }

            /// <summary>
            /// Moves list entry InIndex into Controls at its offset from the first shown row; the
            /// offset must not exceed the current control count.
            /// </summary>
            protected virtual void InsertControl(int InIndex)
            {
                Control _Control = _List[InIndex];
                int _Idx = InIndex - _StackIndex;
                Controls.Insert(_Idx, _Control);
            }



            /// <summary>
            /// Inserts outside the shown slice leave the controls alone. Inside it, the cell is
            /// inserted, and UpdateControls trims the overflow and re-lays the rows.
            /// </summary>
            protected virtual void OnControlInsert(int InIndex)
            {
                if (InIndex < _StackIndex || InIndex >= _StackIndex + _MaxVisibleControls)
                {
                    return;
                }
                InsertControl(InIndex);
                UpdateControls();
            }

            /// <summary>
            /// Inside the shown slice, the control is removed, and UpdateControls refills from the
            /// list and re-lays the rows.
            /// </summary>
            protected virtual void OnControlRemoved(int InIndex)
            {
                if (InIndex < _StackIndex || InIndex >= _StackIndex + _MaxVisibleControls)
                {
                    return;
                }
                Controls.RemoveAt(InIndex - _StackIndex);
                UpdateControls();
            }

            /// <summary>
            /// Drops every shown control and rebuilds the slice from _StackIndex.
            /// </summary>
            protected virtual void OnControlsReset()
            {
                Controls.Clear();
                UpdateControls();
            }



            /// <summary>
            /// Maps binding-list changes of the full cell list onto the shown slice.
            /// </summary>
            protected virtual void List_ListChanged(object InSender, ListChangedEventArgs InArgs)
            {
                if (InArgs.ListChangedType == ListChangedType.ItemAdded)
                {
                    OnControlInsert(InArgs.NewIndex);
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.ItemDeleted)
                {
                    OnControlRemoved(InArgs.NewIndex);
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.Reset)
                {
                    OnControlsReset();
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.ItemChanged || InArgs.ListChangedType == ListChangedType.ItemMoved)
                {
                    // The control at the new index is removed (ItemChanged has no old index) and
                    // inserted again there.
                    OnControlRemoved(InArgs.NewIndex);
                    OnControlInsert(InArgs.NewIndex);
                }
            }
        }
        

        /// <summary>
        /// One row: SubItems holds its cell controls, matched to columns by position. Changes to
        /// SubItems while the item belongs to a list view rebuild that row in place.
        /// </summary>
        public class Item
        {
            

            BindingList<Control> _SubItems;

            public BindingList<Control> SubItems
            {
                get { return _SubItems; }
                private set { _SubItems = value; }
            }



            public ListView Owner { get; set; }



            public Item()
            {
                SubItems = new BindingList<Control>();
                SubItems.ListChanged += SubItems_ListChanged;
            }

            public Item(Control[] InValues)
                : this()
            {
                // Null entries are skipped, so later controls shift left into earlier columns.
                for (int _Index = 0; _Index < InValues.Length; _Index++)
                {
                    Control _Value = InValues[_Index];
                    if (_Value == null)
                    {
                        continue;
                    }
                    _SubItems.Add(_Value);
                }
            }

            public Item(string[] InValues)
                : this()
            {
                // Each string becomes a non-wrapping label cell.
                for (int _Index = 0; _Index < InValues.Length; _Index++)
                {
                    Label _Value = new Label()
                    {
                        Text = InValues[_Index],
                        TextWordBreak = false
                    };
                    _SubItems.Add(_Value);
                }
            }



            /// <summary>
            /// A null that was added is removed again at once, which raises a deletion and goes to
            /// OnSubItemRemoved. Sub-items beyond the column count are not shown, so they cause no
            /// rebuild.
            /// </summary>
            protected virtual void OnSubItemInsert(int InIndex)
            {
                if (_SubItems[InIndex] == null)
                {
                    _SubItems.RemoveAt(InIndex);
                    return;
                }
                if (Owner == null || Owner._Columns.Count <= InIndex)
                {
                    return;
                }
                OnSubItemsReset();
            }

            protected virtual void OnSubItemRemoved(int InIndex)
            {
                if (Owner == null || Owner._Columns.Count <= InIndex)
                {
                    return;
                }
                OnSubItemsReset();
            }
            
            /// <summary>
            /// Rebuilds the row by having the owner remove and re-insert it at the same index,
            /// keeping the selector and the row's selection. An item that is not in the owner's
            /// list is left alone.
            /// </summary>
            protected virtual void OnSubItemsReset()
            {
                if (Owner == null)
                {
                    return;
                }
                
                int _Index = Owner.Items.IndexOf(this);
                if (_Index == -1)
                {
                    return;
                }

                int _Selector = Owner._SelectorIndex;
                bool _Selected = Owner._SelectedIndices.Contains(_Index);
                // Removing drops the row from the selection and moves later selected indices
                // down; inserting moves them back, and the row's own state is restored after.
                Owner.OnItemRemoved(_Index);
                Owner.OnItemInsert(_Index);
                // OnItemRemoved clears the selector when it was on this row, so the saved value is
                // put back.
                Owner._SelectorIndex = _Selector;
                if (_Selected)
                {
                    Owner._SelectedIndices.Add(_Index);
                }
            }

            /// <summary>
            /// Routes sub-item changes to the handlers above; changes and moves are treated as a
            /// removal followed by an insert.
            /// </summary>
            protected virtual void SubItems_ListChanged(object InSender, ListChangedEventArgs InArgs)
            {
                if (InArgs.ListChangedType == ListChangedType.ItemAdded)
                {
                    OnSubItemInsert(InArgs.NewIndex);
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.ItemDeleted)
                {
                    OnSubItemRemoved(InArgs.NewIndex);
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.Reset)
                {
                    OnSubItemsReset();
                    return;
                }
                if (InArgs.ListChangedType == ListChangedType.ItemChanged || InArgs.ListChangedType == ListChangedType.ItemMoved)
                {
                    OnSubItemRemoved(InArgs.ListChangedType == ListChangedType.ItemChanged ? InArgs.OldIndex : InArgs.NewIndex);
                    OnSubItemInsert(InArgs.NewIndex);
                }
            }
        }
        

        /// <summary>
        /// Is the item area that parents the column panels. It draws highlights, the selector
        /// outline and the drag rectangle, and runs drag selection: a press arms it, the first move
        /// with the button held starts it, and release commits it.
        /// </summary>
        protected class SelectionPanel
            : Panel
        {
            
            public ListView Owner { get; set; }

            /// <summary>
            /// First row of the drag range, inclusive; -1 when the pointer is past the right edge
            /// of the columns.
            /// </summary>
            public int SelectionStart { get; protected set; }

            /// <summary>
            /// Last row of the drag range, inclusive.
            /// </summary>
            public int SelectionEnd { get; protected set; }

            public bool IsSelecting { get; set; }


            /// <summary>
            /// Where the drag started, in scrolled content coordinates (mouse position plus scroll
            /// offset).
            /// </summary>
            Point _SelectionOrigin;

            /// <summary>
            /// Drag rectangle in scrolled content coordinates, rebuilt on each move.
            /// </summary>
            Rectangle _SelectionRectangle;

            /// <summary>
            /// Whether Ctrl was held at the press; it keeps the existing selection and makes
            /// release toggle rows.
            /// </summary>
            bool _Control;

            /// <summary>
            /// Set by a press when drag selection is possible, and cleared by the first drag move
            /// or by release.
            /// </summary>
            bool _InitSelect;



            public void StopSelecting()
            {
                if (!IsSelecting)
                {
                    return;
                }

                IsSelecting = false;
                Invalidate();
            }



            protected override void SetupControl()
            {
                base.SetupControl();
                StateChanged += SelectionPanel_StateChanged;
            }



            /// <summary>
            /// Scrolls while a drag is in progress and the pointer is outside the content area,
            /// then re-runs the move handler so the range follows the new scroll.
            /// </summary>
            protected override void Tick(float InDeltaTime)
            {
                base.Tick(InDeltaTime);
                if (!IsSelecting)
                {
                    return;
                }
                int _DiffX = Desktop.CurrentMouseArgs.Location.X;
                int _DiffY = Desktop.CurrentMouseArgs.Location.Y;
                // Each diff becomes the distance past the nearest edge: negative left or above,
                // positive right or below, zero inside. Example: Right 300 and mouse X 320 scroll
                // 20 pixels right on this tick.
                if (_DiffX < ClippedContentRectangle.Left)
                {
                    _DiffX -= ClippedContentRectangle.Left;
                }
                else if (_DiffX > ClippedContentRectangle.Right)
                {
                    _DiffX -= ClippedContentRectangle.Right;
                }
                else
                {
                    _DiffX = 0;
                }
                if (_DiffY < ClippedContentRectangle.Top)
                {
                    _DiffY -= ClippedContentRectangle.Top;
                }
                else if (_DiffY > ClippedContentRectangle.Bottom)
                {
                    _DiffY -= ClippedContentRectangle.Bottom;
                }
                else
                {
                    _DiffY = 0;
                }
                
                if (_DiffX == 0 && _DiffY == 0)
                {
                    return;
                }
                
                Owner.Scroll(new Point(Owner._ScrollOffset.X + _DiffX, Owner._ScrollOffset.Y + _DiffY), true);
                Graphics_MouseMove_Internal(Desktop.CurrentMouseArgs);
            }

            /// <summary>
            /// Drawn in order, so each layer covers the last: highlights, then the selector outline
            /// when multi-select and selection are on, then the drag rectangle.
            /// </summary>
            protected override void RenderContent(SpriteRenderer InRenderer)
            {
                base.RenderContent(InRenderer);
                DrawSelectedItemRectangles(InRenderer);
                if (Owner._CanSelectItems && Owner._MultiSelect)
                {
                    DrawSelectorRectangle(InRenderer);
                }
                if (IsSelecting)
                {
                    DrawSelectionRectangle(InRenderer);
                }
            }

            /// <summary>
            /// While dragging, the preview matches what release will do. Unselected rows in the
            /// range are highlighted and selected rows in the range are not, because Ctrl release
            /// toggles them; without Ctrl the selection was already cleared at drag start.
            /// </summary>
            protected virtual void DrawSelectedItemRectangles(SpriteRenderer InRenderer)
            {
                List<int> _List = new List<int>();
                Vector4 _SelColor = GetFinalColor(Owner._SelectionColorVector);

                if (IsSelecting)
                {
                    for (int _Index = SelectionStart; _Index <= SelectionEnd; _Index++)
                    {
                        if (_Index >= 0 && _Index < Owner._Items.Count && !Owner._SelectedIndices.Contains(_Index))
                        {
                            _List.Add(_Index);
                        }
                    }
                }
                for (int _Index = 0; _Index < Owner._SelectedIndices.Count; _Index++)
                {
                    int _Item = Owner._SelectedIndices[_Index];
                    if (IsSelecting && _Item >= SelectionStart && _Item <= SelectionEnd)
                    {
                        continue;
                    }
                    _List.Add(_Item);
                }

                for (int _Index = 0; _Index < _List.Count; _Index++)
                {
                    Rectangle _ItemRect = GetItemRectangle(_List[_Index]);
                    // Fills the row rectangle with the selection colour, using the desktop's white
                    // source region.
                    InRenderer.Draw(Desktop.DesktopTex, new Vector2(_ItemRect.X, _ItemRect.Y), new Vector2(_ItemRect.Width, _ItemRect.Height), Desktop.WhiteSource, _SelColor);
                }
            }

            /// <summary>
            /// Draws a 1 pixel outline around the keyboard selector row, inset by SELECTOR_MARGIN.
            /// Nothing is drawn with no selector, a selector past the last row, or a rectangle that
            /// the inset leaves empty.
            /// </summary>
            protected virtual void DrawSelectorRectangle(SpriteRenderer InRenderer)
            {
                if (Owner._SelectorIndex == -1 || Owner._SelectorIndex >= Owner._Items.Count)
                {
                    return;
                }
                
                Vector4 _SelColor = GetFinalColor(Owner._SelectorColorVector);
                Rectangle _Rect = GetItemRectangle(Owner._SelectorIndex);
                _Rect.Inflate(-SELECTOR_MARGIN, -SELECTOR_MARGIN);

                if (_Rect.Size.Width <= 0)
                {
                    return;
                }
                if (_Rect.Size.Height <= 0)
                {
                    return;
                }

                // Top and bottom edges are full width; the side edges skip their first and last
                // pixel, which those already cover.
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y), new Vector2(_Rect.Width, 1), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y + _Rect.Height - 1), new Vector2(_Rect.Width, 1), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y + 1), new Vector2(1, _Rect.Height - 2), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X + _Rect.Width - 1, _Rect.Y + 1), new Vector2(1, _Rect.Height - 2), Desktop.WhiteSource, _SelColor);
            }

            /// <summary>
            /// After an armed press, the first move with the click button held starts a drag. The
            /// origin is stored in content coordinates, the owner's anchor row is taken from the
            /// mouse Y, and the selection is cleared unless Ctrl was held.
            /// </summary>
            protected override void Graphics_MouseMove(MouseEventArgs InArgs)
            {
                base.Graphics_MouseMove(InArgs);
                if (Owner == null)
                {
                    return;
                }

                if (_InitSelect && !IsSelecting && (_ClickButtons & InArgs.Button) != EInput.None)
                {
                    Point _MousePos = Desktop.CurrentMouseArgs.Location;
                    _SelectionOrigin = new Point(_MousePos.X + Owner._ScrollOffset.X, _MousePos.Y + Owner._ScrollOffset.Y);
                    Owner._SelectionStart = Owner.GetIndexFromPosition(Desktop.CurrentMouseArgs.Y);
                    if (!_Control)
                    {
                        Owner._SelectedIndices.Clear();
                    }
                    _InitSelect = false;
                    IsSelecting = true;
                }
                if (!IsSelecting)
                {
                    return;
                }
                UpdateSelectionIndices();
                Invalidate();
            }

            /// <summary>
            /// A press that never became a drag clears the selection unless Ctrl was held. After a
            /// drag, each row in range goes through OnItemSelect with append on and the selector
            /// left alone, so Ctrl toggles rows and a plain drag adds them.
            /// </summary>
            protected override void Graphics_MouseUp(MouseEventArgs InArgs)
            {
                if (_InitSelect && !_Control)
                {
                    Owner._SelectedIndices.Clear();
                }
                else if (IsSelecting && SelectionStart != -1)
                {
                    for (int _Index = SelectionStart; _Index <= SelectionEnd; _Index++)
                    {
                        if (_Index < 0 || _Index >= Owner._Items.Count)
                        {
                            continue;
                        }
                        Owner.OnItemSelect(_Index, false, _Control, true, false);
                    }
                }
                _InitSelect = false;
                StopSelecting();
                base.Graphics_MouseUp(InArgs);
            }
            
            /// <summary>
            /// Rebuilds the drag rectangle from the origin and the current mouse position, in
            /// either direction, and derives the row range from the owner's anchor row.
            /// </summary>
            protected virtual void UpdateSelectionIndices()
            {
                Point _MousePos = new Point(Desktop.CurrentMouseArgs.Location.X + Owner._ScrollOffset.X, Desktop.CurrentMouseArgs.Location.Y + Owner._ScrollOffset.Y);
                int _X = Math.Min(_SelectionOrigin.X, _MousePos.X);
                int _Y = Math.Min(_SelectionOrigin.Y, _MousePos.Y);
                int _Width = Math.Abs(_SelectionOrigin.X - _MousePos.X);
                int _Height = Math.Abs(_SelectionOrigin.Y - _MousePos.Y);
                _SelectionRectangle = new Rectangle(_X, _Y, _Width, _Height);

                // A rectangle whose left edge lies beyond the total column width covers no row.
                if (_SelectionRectangle.Location.X - ClippedContentRectangle.X >= Owner._ActualContentSize.Width)
                {
                    SelectionStart = SelectionEnd = -1;
                    return;
                }

                // Example: anchor row 5 and mouse over row 2 give the range 2 to 5.
                int _LocalY = Owner.GetIndexFromPosition(Desktop.CurrentMouseArgs.Y);
                SelectionStart = Math.Min(_LocalY, Owner._SelectionStart);
                SelectionEnd = Math.Max(_LocalY, Owner._SelectionStart);
            }

            /// <summary>
            /// Converts the rectangle back to view coordinates and clips it to one pixel outside
            /// the content area, so its outline is hidden where it runs past the view. It is filled
            /// at the opacity-scaled alpha and then outlined at full colour.
            /// </summary>
            protected virtual void DrawSelectionRectangle(SpriteRenderer InRenderer)
            {
                Vector4 _SelColor = GetFinalColor(Owner._SelectionRectangleColorVector);
                Point _Location = new Point(_SelectionRectangle.X - Owner._ScrollOffset.X, _SelectionRectangle.Y - Owner._ScrollOffset.Y);

                int _X = Math.Max(_Location.X, ClippedContentRectangle.Left - 1);
                int _Right = Math.Min(_Location.X + _SelectionRectangle.Width, ClippedContentRectangle.Right + 1);
                int _Y = Math.Max(_Location.Y, ClippedContentRectangle.Top - 1);
                int _Bottom = Math.Min(_Location.Y + _SelectionRectangle.Height, ClippedContentRectangle.Bottom + 1);

                Rectangle _Rect = new Rectangle(_X, _Y, _Right - _X, _Bottom - _Y);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y), new Vector2(_Rect.Width, _Rect.Height), Desktop.WhiteSource, new Vector4(_SelColor.X, _SelColor.Y, _SelColor.Z, _SelColor.W * Owner.SelectionRectangleOpacity));
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y), new Vector2(_Rect.Width, 1), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y + _Rect.Height - 1), new Vector2(_Rect.Width, 1), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X, _Rect.Y + 1), new Vector2(1, _Rect.Height - 2), Desktop.WhiteSource, _SelColor);
                InRenderer.Draw(Desktop.DesktopTex, new Vector2(_Rect.X + _Rect.Width - 1, _Rect.Y + 1), new Vector2(1, _Rect.Height - 2), Desktop.WhiteSource, _SelColor);
            }

            /// <summary>
            /// Row rectangle in view coordinates, as wide as all columns together. Example:
            /// ActualItemHeight 28, row 3, vertical scroll 40 put its top 84 - 40 = 44 below the
            /// content origin.
            /// </summary>
            protected virtual Rectangle GetItemRectangle(int InIndex)
            {
                int _X = (int)LocationVector.X + ActualBorder.Left + Padding.Left - Owner._ScrollOffset.X;
                int _Y = (int)LocationVector.Y + ActualBorder.Top + Padding.Top + (InIndex * Owner.ActualItemHeight) - Owner._ScrollOffset.Y;
                int _Width = Owner._ActualContentSize.Width;
                int _Height = Owner.ActualItemHeight;
                return new Rectangle(_X, _Y, _Width, _Height);
            }



            /// <summary>
            /// A press arms drag selection only when selection and multi-select are both on, and
            /// records whether Ctrl is down at that moment.
            /// </summary>
            protected virtual void SelectionPanel_StateChanged(object InSender, EventArgs InArgs)
            {
                if (Owner == null ||!Owner.CanSelectItems || !Owner.MultiSelect || State != EControlState.Press)
                {
                    return;
                }
                var _Window = Desktop.Graphics.Window;
                _Control = _Window.IsKeyDown(EInput.KeyLControl) || _Window.IsKeyDown(EInput.KeyRControl);
                _SelectionRectangle = Rectangle.Empty;
                _InitSelect = true;
            }
        }
        

        private const int DEFAULT_HEADER_HEIGHT = 32;
        private const int DEFAULT_ITEM_HEIGHT = 24;
        /// <summary>
        /// Thickness of both scroll bars, used for their size and for the corner left free when
        /// both show.
        /// </summary>
        private const int SCROLLBAR_SIZE = 17;
        private const int HEADER_PADDING = 4;
        private const int SELECTOR_MARGIN = 1;
        private const int SELECTOR_WIDTH = 1;



        BindingList<Column> _Columns;

        
        public BindingList<Column> Columns
        {
            get { return _Columns; }
        }


        public override string Text
        {
            // Assignments to Text are ignored.
            set { }
        }



        BindingList<Item> _Items;

        public BindingList<Item> Items
        {
            get { return _Items; }
        }



        BindingList<int> _SelectedIndices;

        public BindingList<int> SelectedIndices
        {
            get { return _SelectedIndices; }
        }



        ScrollBar _HScroll;

        ScrollBar _VScroll;

        /// <summary>
        /// Holds the column headers in column order.
        /// </summary>
        Panel _HeaderPanel;

        /// <summary>
        /// Holds the column item panels in column order, in the same order as the headers.
        /// </summary>
        SelectionPanel _ItemPanel;

        

        /// <summary>
        /// Vector forms of the colours, cached by the colour setters for drawing.
        /// </summary>
        Vector4 _SelectionColorVector;

        Vector4 _SelectorColorVector;

        Vector4 _SelectionRectangleColorVector;



        Color _HeaderColor;

        public Color HeaderColor
        {
            get { return _HeaderColor; }
            set { SetHeaderColor(value); }
        }



        Color _SelectionColor;

        public Color SelectionColor
        {
            get { return _SelectionColor; }
            set { SetSelectionColor(value); }
        }



        Color _SelectorColor;

        public Color SelectorColor
        {
            get { return _SelectorColor; }
            set { SetSelectorColor(value); }
        }



        Color _SelectionRectangleColor;

        public Color SelectionRectangleColor
        {
            get { return _SelectionRectangleColor; }
            set { SetSelectionRectangleColor(value); }
        }



        /// <summary>
        /// Pixels scrolled horizontally and vertically; only Scroll assigns it.
        /// </summary>
        Point _ScrollOffset;

        /// <summary>
        /// Sum of the header widths by rows times ActualItemHeight, recomputed in UpdateScrollBars.
        /// </summary>
        Size _ActualContentSize;



        /// <summary>
        /// Keyboard selector row; -1 means none.
        /// </summary>
        int _SelectorIndex;

        /// <summary>
        /// Anchor row for Shift ranges and drag ranges.
        /// </summary>
        int _SelectionStart;
        
        int _HeaderHeight;

        public int HeaderHeight
        {
            get { return _HeaderHeight; }
            set { SetHeaderHeight(value); }
        }



        int _ItemHeight;

        public int ItemHeight
        {
            get { return _ItemHeight; }
            set { SetItemHeight(value); }
        }

        protected int ActualItemHeight
        {
            // Example: ItemHeight 24 with ItemPadding 2 gives 28.
            get { return ItemHeight + _ItemPadding * 2; }
        }



        int _ItemPadding;

        public int ItemPadding
        {
            get { return _ItemPadding; }
            set { SetItemPadding(value); }
        }



        bool _MultiSelect;

        public bool MultiSelect
        {
            get { return _MultiSelect; }
            set { SetMultiSelect(value); }
        }



        bool _Scrollable;

        public bool Scrollable
        {
            get { return _Scrollable; }
            set { SetScrollable(value); }
        }



        bool _CanSelectItems;

        public bool CanSelectItems
        {
            get { return _CanSelectItems; }
            set { SetCanSelectItems(value); }
        }



        public float SelectionRectangleOpacity { get; set; }

        protected int ItemPanelHeight
        {
            // Height left for rows under the header; ScrollToIndex measures visibility against it.
            get { return ContentSize.Height - HeaderHeight; }
        }



        /// <summary>
        /// Raised after every single change to SelectedIndices, so one click can raise it several
        /// times.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// The sender is the Column whose panel or cell was double-clicked.
        /// </summary>
        public event EventHandler<MouseEventArgs> ItemMouseDoubleClick;



        /// <summary>
        /// Scrolls the least amount that brings the row fully into view; a row already in view
        /// causes no scroll. Example: ActualItemHeight 28, height 200, row 10 from offset 0: its
        /// bottom 308 is past 200, so the offset becomes 280 - 200 + 28 = 108.
        /// </summary>
        public void ScrollToIndex(int InIndex)
        {
            if (InIndex < 0 || InIndex >= _Items.Count)
            {
                return;
            }
            int _Y = ActualItemHeight * InIndex;
            if (_Y - _ScrollOffset.Y < 0)
            {
                Scroll(new Point(_ScrollOffset.X, _Y), true);
            }
            else if (_Y + ActualItemHeight - _ScrollOffset.Y > ItemPanelHeight)
            {
                Scroll(new Point(_ScrollOffset.X, _Y - ItemPanelHeight + ActualItemHeight), true);
            }
        }



        protected override void SetupControl()
        {
            base.SetupControl();
            // Both left and right buttons count as clicks on the list.
            _ClickButtons = EInput.MouseLButton | EInput.MouseRButton;
            TabStop = true;
            _Columns = new BindingList<Column>();
            _Items = new BindingList<Item>();
            _SelectedIndices = new BindingList<int>();

            Controls.Add(_HeaderPanel = new Panel());
            Controls.Add(_ItemPanel = new SelectionPanel() { Owner = this });
            Controls.Add(_HScroll = new ScrollBar() { Orientation = EOrientation.Horizontal });
            _HScroll.Scroll += HScroll_Scroll;
            Controls.Add(_VScroll = new ScrollBar() { Orientation = EOrientation.Vertical });
            _VScroll.Scroll += VScroll_Scroll;
            _HScroll.CanFocus = _VScroll.CanFocus = false;

            _CanSelectItems = true;
            _Scrollable = true;
            _MultiSelect = true;
            
            // Change handlers are hooked last, after the children and lists they touch exist.
            _Columns.ListChanged += Columns_ListChanged;
            _Items.ListChanged += Items_ListChanged;
            _SelectedIndices.ListChanged += SelectedIndices_ListChanged;
        }

        protected override void SetupStyle()
        {
            base.SetupStyle();
            BorderStyle = EBorderStyle.Line;
            Border = new Padding(1);
            HeaderColor = Color.FromArgb(10, 10, 10);
            SelectionColor = SelectionRectangleColor = Color.CornflowerBlue;
            SelectorColor = Color.White;
            SelectionRectangleOpacity = 0.50f;
            // Header and item heights are written to their fields directly, skipping setters that
            // resize header controls and refresh the scroll bars.
            _HeaderHeight = DEFAULT_HEADER_HEIGHT;
            _ItemHeight = DEFAULT_ITEM_HEIGHT;
        }
        
        /// <summary>
        /// Works only when a selector row exists. Up and Down move it: plain keys select just that
        /// row, Shift extends from the anchor, and Ctrl moves the selector without changing the
        /// selection. Tab adds the selector row, or toggles it with Ctrl.
        /// </summary>
        protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
        {
            base.Graphics_PreviewKeyDown(InArgs);
            if (_SelectorIndex != -1)
            {
                if (InArgs.Key == EInput.KeyUp)
                {
                    OnItemSelect(Math.Max(_SelectorIndex - 1, 0), InArgs.Shift, InArgs.Control, InArgs.Shift);
                }
                else if (InArgs.Key == EInput.KeyDown)
                {
                    OnItemSelect(Math.Min(_SelectorIndex + 1, _Items.Count - 1), InArgs.Shift, InArgs.Control, InArgs.Shift);
                }
                else if (InArgs.Key == EInput.KeyTab)
                {
                    OnItemSelect(_SelectorIndex, false, InArgs.Control, true);
                }
            }
        }
        
        protected override void Graphics_MouseWheel(MouseEventArgs InArgs)
        {
            base.Graphics_MouseWheel(InArgs);
            if (!Form.Focused || !Focused)
            {
                return;
            }
            // The wheel delta is divided by 40 before scaling by the row height. Example: delta
            // 120 with rows of 28 scrolls up 84 pixels; a delta under 40 scrolls nothing.
            Scroll(new Point(_ScrollOffset.X, _ScrollOffset.Y - InArgs.Delta / 40 * ActualItemHeight), true);
        }



        protected override void UpdateContent()
        {
            // The header fills the top strip and the item panel the rest, before items and scroll
            // bars are refreshed.
            _HeaderPanel.Bounds = new Rectangle(Padding.Left, Padding.Top, ContentSize.Width, _HeaderHeight);
            _ItemPanel.Bounds = new Rectangle(Padding.Left, _HeaderPanel.Bottom, ContentSize.Width, ContentSize.Height - _HeaderPanel.Height);
            UpdateItems();
        }

        /// <summary>
        /// Recomputes the content size, shows each bar only when content exceeds the view, and
        /// sizes the visible bars.
        /// </summary>
        protected virtual void UpdateScrollBars()
        {
            int _Width = 0;
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                _Width += _Columns[_Index].Header.Width;
            }

            _ActualContentSize = new Size(_Width, _Items.Count * ActualItemHeight);

            bool _HScroll_WasVisible = _HScroll.Visible;
            bool _VScroll_WasVisible = _VScroll.Visible;
            _HScroll.Visible = Scrollable && _ActualContentSize.Width > ContentSize.Width && ClientSize.Width > 0;
            _VScroll.Visible = Scrollable && _ActualContentSize.Height > _ItemPanel.ContentSize.Height && ClientSize.Height > 0;
            if (!_HScroll.Visible)
            {
                // A hidden bar is reset to zero so it holds no stale range.
                _HScroll.Maximum = _HScroll.Value = 0;
            }
            if (!_VScroll.Visible)
            {
                _VScroll.Maximum = _VScroll.Value = 0;
            }
            
            if (_HScroll.Visible)
            {
                // When both bars show, each is shortened by the other's thickness so they do not
                // overlap in the corner.
                int w = _VScroll.Visible ? ClientRectangle.Width - SCROLLBAR_SIZE : ClientRectangle.Width;
                _HScroll.Size = new Size(w, SCROLLBAR_SIZE);
                _HScroll.Location = new Point(0, ClientRectangle.Height - _HScroll.Height);
                _HScroll.Maximum = _ActualContentSize.Width - 1;
                _HScroll.LargeChange = Math.Max(ContentSize.Width, 0);
            }
            if (_VScroll.Visible)
            {
                int h = _HScroll.Visible ? ClientRectangle.Height - SCROLLBAR_SIZE : ClientRectangle.Height;
                _VScroll.Size = new Size(SCROLLBAR_SIZE, h);
                _VScroll.Location = new Point(ClientRectangle.Width - _VScroll.Width, 0);
                _VScroll.Maximum = _ActualContentSize.Height - 1;
                _VScroll.SmallChange = _ItemHeight;
                _VScroll.LargeChange = Math.Max(_ItemPanel.ContentSize.Height, 0);
            }

            // A visibility change alters the content rectangle (see GetContentRectangle), so
            // layout must be redone.
            if (_HScroll.Visible != _HScroll_WasVisible || _VScroll.Visible != _VScroll_WasVisible)
            {
                PerformLayout();
            }
        }

        /// <summary>
        /// Lays out headers and panels left to right from the item panel's left padding, moving
        /// only columns from InStartColumn onward. Example: widths 100 and 80 with no padding put
        /// the second column at x 100. A start column not in the list moves nothing.
        /// </summary>
        protected virtual void UpdateColumns(Column InStartColumn)
        {
            UpdateScrollBars();
            Scroll(_ScrollOffset, true);

            int _Start = InStartColumn != null ? _Columns.IndexOf(InStartColumn) : 0;
            if (_Start == -1)
            {
                return;
            }

            int _X = _ItemPanel.Padding.Left;
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                Column _Column = _Columns[_Index];
                _X += _Column.Header.Width;
                if (_Index >= _Start)
                {
                    _Column.Header.Location = new Point(_X - _Column.Header.Width, _Column.Header.Top);
                    _Column.Panel.Bounds = new Rectangle(_X - _Column.Header.Width, _Column.Panel.Top, _Column.Header.Width, _Column.Panel.Height);
                }
            }
        }

        /// <summary>
        /// Resizes every column panel, refreshes the scroll bars and re-clamps the scroll offset to
        /// the new content size.
        /// </summary>
        protected virtual void UpdateItems()
        {
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                _Columns[_Index].UpdatePanel();
            }
            UpdateScrollBars();
            Scroll(_ScrollOffset, true);
        }
        


        protected void SetHeaderColor(Color InHeaderColor)
        {
            if (_HeaderColor == InHeaderColor)
            {
                return;
            }
            _HeaderColor = InHeaderColor;
            _HeaderPanel.BackColor = InHeaderColor;
        }

        protected void SetSelectionColor(Color InSelectionColor)
        {
            if (_SelectionColor == InSelectionColor)
            {
                return;
            }
            _SelectionColor = InSelectionColor;
            _SelectionColorVector = _SelectionColor.ToVector4();
        }

        protected void SetSelectorColor(Color InSelectorColor)
        {
            if (_SelectorColor == InSelectorColor)
            {
                return;
            }
            _SelectorColor = InSelectorColor;
            _SelectorColorVector = _SelectorColor.ToVector4();
        }

        protected void SetSelectionRectangleColor(Color InSelectionRectangleColor)
        {
            if (_SelectionRectangleColor == InSelectionRectangleColor)
            {
                return;
            }
            _SelectionRectangleColor = InSelectionRectangleColor;
            _SelectionRectangleColorVector = _SelectionRectangleColor.ToVector4();
        }

        /// <summary>
        /// Resizes every control in the header panel to the new height.
        /// </summary>
        protected void SetHeaderHeight(int InHeaderHeight)
        {
            if (_HeaderHeight == InHeaderHeight)
            {
                return;
            }
            _HeaderHeight = InHeaderHeight;

            for (int _Index = 0; _Index < _HeaderPanel.Controls.Count; _Index++)
            {
                Control _Control = _HeaderPanel.Controls[_Index];
                _Control.Size = new Size(_Control.Width, _HeaderHeight);
            }

            Invalidate();
        }

        protected void SetItemHeight(int InItemHeight)
        {
            if (_ItemHeight == InItemHeight)
            {
                return;
            }
            _ItemHeight = InItemHeight;
            UpdateScrollBars();
        }

        protected void SetItemPadding(int InItemPadding)
        {
            if (_ItemPadding == InItemPadding)
            {
                return;
            }
            _ItemPadding = InItemPadding;
            UpdateScrollBars();
        }

        protected void SetMultiSelect(bool InMultiSelect)
        {
            if (_MultiSelect == InMultiSelect)
            {
                return;
            }
            _MultiSelect = InMultiSelect;
            // Turning multi-select off ends any drag and keeps only the first selected index.
            if (!_MultiSelect)
            {
                _ItemPanel.StopSelecting();
                while (_SelectedIndices.Count > 1)
                {
                    _SelectedIndices.RemoveAt(1);
                }
            }
        }

        protected void SetScrollable(bool InScrollable)
        {
            if (_Scrollable == InScrollable)
            {
                return;
            }
            _Scrollable = InScrollable;
            // Turning scrolling off returns to the origin before the bars are hidden.
            if (!_Scrollable)
            {
                Scroll(Point.Empty, false);
            }
            UpdateScrollBars();
        }

        protected void SetCanSelectItems(bool InCanSelectItems)
        {
            if (_CanSelectItems == InCanSelectItems)
            {
                return;
            }
            _CanSelectItems = InCanSelectItems;
            // Turning selection off ends any drag and clears the selection.
            if (!_CanSelectItems)
            {
                _ItemPanel.StopSelecting();
                _SelectedIndices.Clear();
            }
        }
        


        /// <summary>
        /// Removes the space taken by visible scroll bars from the content area.
        /// </summary>
        protected override Rectangle GetContentRectangle()
        {
            Rectangle _Rect = base.GetContentRectangle();

            int _Width = _Rect.Width;
            int _Height = _Rect.Height;

            if (_VScroll.Visible)
            {
                _Width -= _VScroll.Width;
            }
            if (_HScroll.Visible)
            {
                _Height -= _HScroll.Height;
            }

            return new Rectangle(_Rect.X, _Rect.Y, _Width, _Height);
        }

        /// <summary>
        /// Turns a mouse Y into a row: subtract the content top and header height, add the vertical
        /// scroll, divide by row height. Example: top 50, header 32, mouse 110, scroll 40, rows 28:
        /// (110 - 50 - 32 + 40) / 28 = 2. The result is not checked against the row count.
        /// </summary>
        protected virtual int GetIndexFromPosition(int InPos)
        {
            int _ActualItemHeight = ActualItemHeight;
            InPos = InPos - ClippedContentRectangle.Y - _HeaderHeight;
            if (_ActualItemHeight <= 0)
            {
                return -1;
            }
            return (InPos + _ScrollOffset.Y) / _ActualItemHeight;
        }

        /// <summary>
        /// Clamps the offset to the content size minus the view size. InUpdateValues is false when
        /// a scroll bar started the scroll, so its value is not written back to it.
        /// </summary>
        protected virtual void Scroll(Point InPos, bool InUpdateValues)
        {
            Point _OldPos = _ScrollOffset;

            int _X = MathHelper.Clamp(InPos.X, 0, _ActualContentSize.Width - ContentSize.Width);
            int _Y = MathHelper.Clamp(InPos.Y, 0, _ActualContentSize.Height - _ItemPanel.ContentSize.Height);
            _ScrollOffset = new Point(_X, _Y);
            if (InUpdateValues)
            {
                _HScroll.Value = _ScrollOffset.X;
                _VScroll.Value = _ScrollOffset.Y;
            }
            // With no change in the offset, nothing is moved or redrawn.
            if (_ScrollOffset == _OldPos)
            {
                return;
            }
            Invalidate();

            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                _Columns[_Index].Panel.UpdateScroll(_ScrollOffset.Y);
            }
            // Header and item panels are shifted left by the horizontal offset and widened by the
            // same amount, so their right edge stays at the view's edge.
            _HeaderPanel.Location = new Point(Padding.Left - _ScrollOffset.X, _HeaderPanel.Top);
            _HeaderPanel.Size = new Size(ContentSize.Width + _ScrollOffset.X, _HeaderPanel.Height);
            _ItemPanel.Location = new Point(Padding.Left - _ScrollOffset.X, _ItemPanel.Top);
            _ItemPanel.Size = new Size(ContentSize.Width + _ScrollOffset.X, _ItemPanel.Height);

            UpdateScrollBars();
        }
        


        /// <summary>
        /// Applies one selection step for row InIndex. Shift selects the range from the anchor,
        /// Control with append toggles the row, and Control without append only moves the selector.
        /// A plain call replaces the selection with the row.
        /// </summary>
        protected virtual void OnItemSelect(int InIndex, bool InShift, bool InControl, bool InAppend, bool InSetSelector = true)
        {
            if (!_MultiSelect)
            {
                // Without multi-select every call acts as a plain click.
                InAppend = InControl = InShift = false;
            }

            // The selection is cleared for a plain call, or for Shift without Control, which
            // replaces it with the range.
            if (!InAppend && !InControl && !InShift || InShift && !InControl)
            {
                _SelectedIndices.Clear();
            }
            if (InSetSelector && _SelectorIndex != InIndex)
            {
                _SelectorIndex = InIndex;
                Invalidate();
            }
            
            if (InShift)
            {
                int _Start = Math.Min(InIndex, _SelectionStart);
                int _End = Math.Max(InIndex, _SelectionStart);
                for (int _Index = _Start; _Index <= _End; _Index++)
                {
                    if (!_SelectedIndices.Contains(_Index))
                    {
                        _SelectedIndices.Add(_Index);
                    }
                }
            }
            // The anchor moves on plain or Ctrl-append calls, but not for Shift, so repeated Shift
            // steps extend from the same anchor.
            if (InAppend == InControl)
            {
                _SelectionStart = InIndex;
            }
            // Rows out of range stop here, after the selection was cleared and the selector and
            // anchor were set.
            if (InIndex < 0 || InIndex >= _Items.Count)
            {
                return;
            }

            // During a drag, Tick handles scrolling, so the row is not scrolled into view here.
            if (!_ItemPanel.IsSelecting)
            {
                ScrollToIndex(InIndex);
            }

            if (InShift || (!InAppend && InControl))
            {
                return;
            }

            // Ctrl toggles: an already selected row is removed, any other row is added.
            int _Index2 = _MultiSelect && InControl ? _SelectedIndices.IndexOf(InIndex) : -1;
            if (_Index2 != -1)
            {
                _SelectedIndices.RemoveAt(_Index2);
            }
            else
            {
                _SelectedIndices.Add(InIndex);
            }
            Invalidate();
        }

        /// <summary>
        /// Reads Shift and Ctrl at the time of the click; holding either makes the click append
        /// instead of replace.
        /// </summary>
        protected virtual void OnItemClick()
        {
            if (!CanSelectItems)
            {
                return;
            }
            
            var _Window = Desktop.Graphics.Window;
            bool _Shift = _Window.IsKeyDown(EInput.KeyLShift) || _Window.IsKeyDown(EInput.KeyRShift);
            bool _Control = _Window.IsKeyDown(EInput.KeyLControl) || _Window.IsKeyDown(EInput.KeyRControl);
            int _Index = GetIndexFromPosition(Desktop.CurrentMouseArgs.Y);

            if (_Index != -1)
            {
                OnItemSelect(_Index, _Shift, _Control, _Shift || _Control);
            }
        }
        
        

        protected virtual void OnColumnInsert(int InIndex)
        {
            // A column removed earlier still names this list as owner, so it is detached first.
            if (_Columns[InIndex].Owner == this)
            {
                _Columns[InIndex].Owner = null;
            }
            _Columns[InIndex].Owner = this;
            // Refills every column's cell list from the items, so the new column gets its cells;
            // this also clears the selection.
            OnItemsReset();
            Invalidate();
        }

        /// <summary>
        /// Relies on headers and panels being at the column's index in their panels.
        /// </summary>
        protected virtual void OnColumnRemoved(int InIndex)
        {
            _HeaderPanel.Controls.RemoveAt(InIndex);
            _ItemPanel.Controls.RemoveAt(InIndex);
            Invalidate();
        }

        /// <summary>
        /// Rebuilds both panels from the column list, in column order.
        /// </summary>
        protected virtual void OnColumnsReset()
        {
            _HeaderPanel.Controls.Clear();
            _ItemPanel.Controls.Clear();
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                Column _Column = _Columns[_Index];
                _HeaderPanel.Controls.Add(_Column.Header);
                _ItemPanel.Controls.Add(_Column.Panel);
            }
        }

        /// <summary>
        /// Each sub-item, up to the column count, goes into its column's list at the row index,
        /// clamped to the list's end. The selector and selected indices at or after the row then
        /// shift down by one.
        /// </summary>
        protected virtual void OnItemInsert(int InIndex)
        {
            Item _Item = _Items[InIndex];
            _Item.Owner = this;
            for (int _Index = 0; _Index < _Item.SubItems.Count && _Index < _Columns.Count; _Index++)
            {
                Control _SubItem = _Item.SubItems[_Index];
                _Columns[_Index].Panel.List.Insert(Math.Min(InIndex, _Columns[_Index].Panel.List.Count), _SubItem);
            }

            // Values already at the last index are left alone, which keeps them within range.
            if (_SelectorIndex >= InIndex && _SelectorIndex < _Items.Count - 1)
            {
                _SelectorIndex++;
            }
            for (int _Index = 0; _Index < _SelectedIndices.Count; _Index++)
            {
                if (_SelectedIndices[_Index] >= InIndex && _SelectedIndices[_Index] < _Items.Count - 1)
                {
                    _SelectedIndices[_Index]++;
                }
            }
        }

        /// <summary>
        /// Removes the row's cells where present. A selector on the row is cleared and later ones
        /// shift up; selected indices do the same.
        /// </summary>
        protected virtual void OnItemRemoved(int InIndex)
        {
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                Column _Column = _Columns[_Index];
                if (InIndex >= _Column.Panel.List.Count)
                {
                    continue;
                }
                _Column.Panel.List.RemoveAt(InIndex);
            }

            if (_SelectorIndex == InIndex)
            {
                _SelectorIndex = -1;
            }
            else if (_SelectorIndex > InIndex)
            {
                _SelectorIndex--;
            }

            for (int _Index = 0; _Index < _SelectedIndices.Count; _Index++)
            {
                int _Item = _SelectedIndices[_Index];
                if (_Item == InIndex)
                {
                    // Stepping the index back keeps the entry that slides into this slot from
                    // being skipped.
                    _SelectedIndices.RemoveAt(_Index--);
                    continue;
                }
                if (_Item > InIndex)
                {
                    _SelectedIndices[_Index]--;
                }
            }
        }

        /// <summary>
        /// Clears the selection and rebuilds every column list from the items in order. The
        /// selector is restored afterwards, because each insert could shift it.
        /// </summary>
        protected virtual void OnItemsReset()
        {
            _SelectedIndices.Clear();
            
            for (int _Index = 0; _Index < _Columns.Count; _Index++)
            {
                _Columns[_Index].Panel.List.Clear();
            }
            int _Selector = _SelectorIndex;
            for (int _Index = 0; _Index < _Items.Count; _Index++)
            {
                OnItemInsert(_Index);
            }
            _SelectorIndex = _Selector;
        }

        /// <summary>
        /// Selection changes only need a repaint.
        /// </summary>
        protected virtual void OnIndexInsert(int InIndex)
        {
            Invalidate();
        }

        protected virtual void OnIndexRemoved(int InIndex)
        {
            Invalidate();
        }

        protected virtual void OnIndicesReset()
        {
            Invalidate();
        }
        
        

        protected virtual void Columns_ListChanged(object InSender, ListChangedEventArgs InArgs)
        {
            if (InArgs.ListChangedType == ListChangedType.ItemAdded)
            {
                OnColumnInsert(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemDeleted)
            {
                OnColumnRemoved(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemChanged || InArgs.ListChangedType == ListChangedType.ItemMoved)
            {
                OnColumnRemoved(InArgs.NewIndex);
                OnColumnInsert(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.Reset)
            {
                OnColumnsReset();
            }
            // Every column change ends with a full layout of all columns.
            UpdateColumns(null);
        }

        protected virtual void Items_ListChanged(object InSender, ListChangedEventArgs InArgs)
        {
            if (InArgs.ListChangedType == ListChangedType.ItemAdded)
            {
                OnItemInsert(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemDeleted)
            {
                OnItemRemoved(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemChanged || InArgs.ListChangedType == ListChangedType.ItemMoved)
            {
                OnItemRemoved(InArgs.NewIndex);
                OnItemInsert(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.Reset)
            {
                OnItemsReset();
            }
            // Every item change ends with refreshed panels, scroll bars and scroll offset.
            UpdateItems();
        }

        protected virtual void SelectedIndices_ListChanged(object InSender, ListChangedEventArgs InArgs)
        {
            if (InArgs.ListChangedType == ListChangedType.ItemAdded)
            {
                OnIndexInsert(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemDeleted)
            {
                OnIndexRemoved(InArgs.NewIndex);
            }
            else if (InArgs.ListChangedType == ListChangedType.Reset)
            {
                OnIndicesReset();
            }
            else if (InArgs.ListChangedType == ListChangedType.ItemChanged || InArgs.ListChangedType == ListChangedType.ItemMoved)
            {
                OnIndexRemoved(InArgs.ListChangedType == ListChangedType.ItemChanged ? InArgs.OldIndex : InArgs.NewIndex);
                OnIndexInsert(InArgs.NewIndex);
            }
            // Raised after each change, whatever its kind.
            OnSelectedIndexChanged();
        }



        protected virtual void HScroll_Scroll(object InSender, ScrollEventArgs InArgs)
        {
            // Passes false so the bar's own value is not set again from inside its Scroll event.
            Scroll(new Point(InArgs.NewValue, _ScrollOffset.Y), false);
        }

        protected virtual void VScroll_Scroll(object InSender, ScrollEventArgs InArgs)
        {
            Scroll(new Point(_ScrollOffset.X, InArgs.NewValue), false);
        }



        protected virtual void OnSelectedIndexChanged()
        {
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
