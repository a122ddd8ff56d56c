/*
 * Provides the base element of a tree of controls drawn with a sprite renderer. Each control has
 * local bounds, a border, padding, child controls, and mouse, keyboard, drag and resize behaviour.
 * Layout runs top-down: PerformLayout recomputes a control's offset, rectangles and screen-space
 * vectors and then repeats for its children, so each child builds its offset from its parent's.
 * Input arrives through the internal forwarders. UpdateHover lets the first control under the
 * pointer claim it, testing children topmost-first, and mouse down and up drive the State
 * property, whose setter raises the hover, press, click, drag and resize callbacks. Painting walks
 * the tree in Validate, and each control is scissored to its clipped screen rectangles.
 */
using dalbeVia.Core;
using dalbeVia.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Numerics;

namespace dalbeVia.Forms
{
    /// <summary>
    /// Every control owns a ControlCollection of children and is placed and hit-tested relative to
    /// its parent's client area. Subclasses change behaviour by overriding the protected virtual
    /// hooks, which other types reach through the internal forwarders.
    /// </summary>
    public class Control : CoreDisposable
    {
        #region Constants
        /// <summary>
        /// Bit masks tested against the integer value of an EContentAlignment in GetTextFormatFlags
        /// and AlignContent. The center mask is tested before the right mask, and the middle mask
        /// before the bottom mask, so a value that matches none of them falls back to left and top.
        /// </summary>
        public const int         ALIGN_LEFT_MASK    = 273;
        public const int         ALIGN_CENTER_MASK  = 546;
        public const int         ALIGN_RIGHT_MASK   = 1092;
        public const int         ALIGN_TOP_MASK     = 7;
        public const int         ALIGN_MIDDLE_MASK  = 112;
        public const int         ALIGN_BOTTOM_MASK  = 1792;
        protected const string   LESS_THAN_ZERO     = "The value specified for the property is less than 0.";
        protected const string   LESS_THAN_MIN      = "The value specified is less than the value of the Minimum property.";
        protected const string   GREATER_THAN_MAX   = "The value specified is greater than the value of the Maximum property.";
        /// <summary>
        /// Both-sides anchor sets. UpdateAnchors and UpdateDock compare the masked value with the
        /// whole set to tell stretching apart from one-sided or free anchoring.
        /// </summary>
        private const EAnchorStyles ANCHOR_LEFT_RIGHT =  EAnchorStyles.Left | EAnchorStyles.Right;
        private const EAnchorStyles ANCHOR_TOP_BOTTOM = EAnchorStyles.Top  | EAnchorStyles.Bottom;

        /// <summary>
        /// Smallest span, in pixels, that GetKeepInBoundsDelta keeps inside the limit on each axis.
        /// A control smaller than this must stay fully inside on that axis.
        /// </summary>
        public const byte MIN_VISIBLE_WIDTH     = 12;
        /// <summary>
        /// Width of each edge band used by GetResizeState. SetupStyle applies it to all four sides
        /// through ResizeArea.
        /// </summary>
        private const byte DEFAULT_RESIZE_WIDTH = 8;
        /// <summary>
        /// Cursor for each resize state, indexed by the integer value of EResizeState. For a null
        /// entry, or an index past the end, the ResizeState setter falls back to the control's
        /// CursorType.
        /// </summary>
        private static readonly ReadOnlyCollection<CursorType> ResizeCursors = new List<CursorType>()
        {
            null,
            Cursor.Instance.SizeWE,   Cursor.Instance.SizeWE,            null,
            Cursor.Instance.SizeNS,   Cursor.Instance.SizeNWSE, Cursor.Instance.SizeNESW, null,
            Cursor.Instance.SizeNS,   Cursor.Instance.SizeNESW, Cursor.Instance.SizeNWSE
        }.AsReadOnly();
        #endregion
        #region Protected Members
        /// <summary>
        /// Colour vectors passed to the sprite renderer. RenderClient draws with RenderColorVector,
        /// which is reset to the back colour whenever BackColor changes. BorderColorVector switches
        /// between the active and inactive colour when focus changes.
        /// </summary>
        protected Vector4         RenderColorVector;
        protected Vector4         BorderColorVector;
        protected Vector4         BackColorVector;
        protected Vector4         ForeColorVector;
        /// <summary>
        /// Screen-space geometry rebuilt by UpdateVectors. Each location is OffsetVector plus the
        /// matching local rectangle's location, and drawing and GetKeepInBoundsDelta use these
        /// values rather than _Bounds.
        /// </summary>
        protected Vector2         LocationVector;
        protected Vector2         SizeVector;
        protected Vector2         ClientLocationVector;
        protected Vector2         ClientSizeVector;
        protected Vector2         ContentLocationVector;
        protected Vector2         ContentSizeVector;
        /// <summary>
        /// Screen-space origin of this control's local coordinates. UpdateOffset sets it to the
        /// parent's OffsetVector plus the location of the parent's client rectangle.
        /// </summary>
        protected Vector2         OffsetVector;
        /// <summary>
        /// Four border strips, recomputed by UpdateVectors only when a border style is set.
        /// RenderBorder reads them only in that case.
        /// </summary>
        protected Vector2         BorderLeftLocationVector;
        protected Vector2         BorderRightLocationVector;
        protected Vector2         BorderTopLocationVector;
        protected Vector2         BorderBottomLocationVector;
        protected Vector2         BorderTopSizeVector;
        protected Vector2         BorderBottomSizeVector;
        protected Vector2         BorderLeftSizeVector;
        protected Vector2         BorderRightSizeVector;
        /// <summary>
        /// Mouse buttons that move the control into Press on mouse down and out of Press, Resize or
        /// Drag on mouse up. Other buttons still raise MouseDown and MouseUp.
        /// </summary>
        protected EInput          _ClickButtons;
        protected EBorderStyle    _BorderStyle;
        /// <summary>
        /// Textures and source rectangles for the fill, the border and the hit mask. UpdateDesktop
        /// points all three at the desktop texture. A mask with stored pixels makes CheckMouseHover
        /// ignore pixels with zero alpha.
        /// </summary>
        protected Texture2D       _BackTex;
        protected Texture2D       _BorderTex;
        protected Texture2D       _MaskTex;
        protected Padding         _Border;
        /// <summary>
        /// _DragLocation adds up mouse deltas during a drag, so the control follows the pointer
        /// from where the drag began. _ResizeSize does the same for size and keeps the unclamped
        /// target, so after the pointer passes a size limit and comes back, the size lines up with
        /// the pointer again.
        /// </summary>
        protected Point           _DragLocation;
        protected Size            _ResizeSize;
        protected bool            _HoverChangeCursor;
        protected bool            _AllowDoubleClick;
        protected bool            _Visible;
        protected bool            _TabStop;
        protected bool            _CanFocus;
        /// <summary>
        /// True from drag start until the first mouse move. If the button is released while it is
        /// still true, the State setter treats the release as a click and OnDragEnd skips
        /// KeepInBounds.
        /// </summary>
        protected bool            _IsDragClick;

        private EControlState     _State;
        /// <summary>
        /// Anchors applied when the parent's content size changes. They equal Anchor while the
        /// control is undocked and are replaced by the dock's implied anchors in UpdateDock.
        /// </summary>
        private EAnchorStyles     _SavedAnchor;
        private EResizeState      _ResizeState;
        private EContentAlignment _TextAlign;
        private EAnchorStyles     _Anchor;
        private EDockStyle        _Dock;
        private ControlCollection _Controls;
        private dalbeVia.Forms.Control            _Parent;
        private CursorType        _CursorType;
        private SpriteFont        _Font;
        /// <summary>
        /// Float copy of the last requested bounds, written on every SetBounds call. UpdateAnchors
        /// adds parent-size deltas to it and restores it after clamping, so a size limit does not
        /// lose the anchored target.
        /// </summary>
        private Vector4           _AnchorInfo;
        private Rectangle         _Bounds;
        /// <summary>
        /// Holds the undocked bounds while the control is docked. The Bounds, Location and Size
        /// setters write here instead of moving the control, and setting Dock back to None applies
        /// it.
        /// </summary>
        private Rectangle         _RestoreBounds;
        private Rectangle         _ClientRectangle;
        private Rectangle         _ContentRectangle;
        /// <summary>
        /// Optional area in local coordinates that SetBounds confines the position to. A zero width
        /// together with a zero height means no confinement.
        /// </summary>
        private Rectangle         _Boundary;
        private Rectangle         _BackTexSource;
        private Rectangle         _BorderTexSource;
        private Rectangle         _MaskTexSource;
        private Padding           _ResizeArea;
        private Padding           _Padding;
        private Size              _MinimumSize;
        private Size              _MaximumSize;
        /// <summary>
        /// Parent content size when anchors were last applied. UpdateAnchors works from the
        /// difference between it and the parent's current content size.
        /// </summary>
        private Size              _LastParentSize;
        private Color             _InactiveBorderColor;
        private Color             _ActiveBorderColor;
        private Color             _BackColor;
        private Color             _ForeColor;
        private string            _Text;
        private int               _TabIndex;
        private bool              _Enabled;
        private bool              _Sizeable;
        private bool              _Draggable;
        #endregion
        #region Properties
        #region Virtuals
        /// <summary>
        /// Setting a new state stores it, raises StateChanged, runs the callback for the state
        /// entered, and then the end callback for a Resize or Drag state that was left. Entering
        /// Normal always takes the un-hover path. Entering Hover raises OnHover only when coming
        /// from Normal, and raises a click when coming from Press or from a Drag that never moved.
        /// Callbacks may set State again. Such a nested change completes before this setter runs
        /// its end callback for its own OldState.
        /// </summary>
        public virtual EControlState State
        {
            get => _State;
            set
            {
                if (_State == value) return;
                // The mouse arguments are read once, before any callback, so every callback of one
                // change gets the same event.
                var Args = Desktop.CurrentMouseArgs;
                var OldState = _State;
                _State = value;
                OnStateChanged(EventArgs.Empty);

                if (_State == EControlState.Normal) OnUnHover(Args);
                else if (_State == EControlState.Hover)
                {
                    if (OldState == EControlState.Normal) OnHover(Args);
                    else if (OldState == EControlState.Press || (OldState == EControlState.Drag && _IsDragClick)) OnClick(Args);
                }
                else if (_State == EControlState.Press) OnPress(Args);
                else if (_State == EControlState.Resize) OnResizeStart(Args);
                else if (_State == EControlState.Drag) OnDragStart(Args);

                switch (OldState)
                {
                    case EControlState.Resize: OnResizeEnd(Args); break;
                    case EControlState.Drag:   OnDragEnd(Args); break;
                }
            }
        }
        /// <summary>
        /// Non-None values are ignored while the control is not Sizable. Clearing to None changes
        /// the cursor only while the control is in Hover, for example when the pointer moves off a
        /// resize band into the body. Otherwise the cursor comes from ResizeCursors; a state whose
        /// entry is null, or lies past the end of the table, gets CursorType instead.
        /// </summary>
        public virtual EResizeState ResizeState
        {
            get => _ResizeState;
            set
            {
                if (_ResizeState == value || (!Sizable && value != EResizeState.None)) return;
                _ResizeState = value;
                if (_ResizeState == EResizeState.None && State != EControlState.Hover) return;

                CursorType Cursor = null;

                var ResizeIndex = (int)_ResizeState;
                if (ResizeIndex < ResizeCursors.Count) Cursor = ResizeCursors[ResizeIndex];
                Cursor = Cursor ?? CursorType;
                Desktop.Graphics.Window.CursorType = Cursor;
            }
        }
        /// <summary>
        /// The style decides whether ActualBorder is empty, which moves the client and content
        /// rectangles, so a full layout pass follows.
        /// </summary>
        public virtual EBorderStyle BorderStyle
        {
            get => _BorderStyle;
            set
            {
                if (_BorderStyle == value) return;
                _BorderStyle = value;
                PerformLayout();
            }
        }
        public virtual EContentAlignment TextAlign
        {
            get => _TextAlign;
            set
            {
                if (_TextAlign == value) return;
                _TextAlign = value;
                Invalidate();
                OnTextAlignChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Setting an anchor undocks the control. If it was docked, the saved undocked bounds are
        /// applied first, then both Anchor and _SavedAnchor take the new value. DockChanged is not
        /// raised on this path.
        /// </summary>
        public virtual EAnchorStyles Anchor
        {
            get => _Anchor;
            set
            {
                if (_Anchor == value) return;
                if (_Dock != EDockStyle.None) SetBounds(_RestoreBounds);
                _Dock = EDockStyle.None;
                _SavedAnchor = _Anchor = value;
            }
        }
        /// <summary>
        /// Leaving None saves the current bounds. Returning to None restores those bounds and the
        /// user's anchors, and any other value has UpdateDock fit the control to the parent's
        /// content area. Bounds is assigned after _Dock is already None, so the assignment goes
        /// through SetBounds instead of being stored.
        /// </summary>
        public virtual EDockStyle Dock
        {
            get => _Dock;
            set
            {
                if (_Dock == value) return;
                if (_Dock == EDockStyle.None) _RestoreBounds = Bounds;
                _Dock = value;
                if (_Dock == EDockStyle.None)
                {
                    _SavedAnchor = _Anchor;
                    Bounds = _RestoreBounds;
                }
                UpdateDock();
                OnDockChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Detaches the control from the old parent's collection and raises that parent's
        /// ControlRemoved. It then joins the new parent's collection and records the parent's
        /// content size as the baseline for anchoring. UpdateForm inherits or clears Desktop and
        /// Form before UpdateDock sizes the control against the new parent. Because the setter
        /// returns early when nothing changes, OldParent is non-null whenever the new parent is
        /// null, and the repaint step relies on that.
        /// </summary>
        public virtual dalbeVia.Forms.Control Parent
        {
            get => _Parent;
            set
            {
                if (_Parent == value) return;
                var OldParent = _Parent;
                _Parent = value;
                if (OldParent != null)
                {
                    OldParent.TryRemoveControl_Internal(this);
                    OldParent.OnControlRemoved(new ControlEventArgs(this));
                    _Parent = value;
                }
                if (_Parent != null) { _Parent.TryAddControl_Internal(this); _LastParentSize = _Parent._ContentRectangle.Size; }
                UpdateForm();
                UpdateDock();
                UpdateContent();

                if (_Parent != null) Invalidate();
                else OldParent.Invalidate();
                if (_Parent != null) _Parent.OnControlAdded(new ControlEventArgs(this));
                OnParentChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// The effective cursor is the control's own, else the nearest ancestor's, else the desktop
        /// default. The setter applies it to the window at once unless the control is in Normal
        /// state.
        /// </summary>
        public virtual CursorType CursorType
        {
            get => _CursorType ?? _Parent?.CursorType ?? this.Desktop?.DefaultCursor;
            set
            {
                if (_CursorType == value) return;
                _CursorType = value;
                if (State != EControlState.Normal) Desktop.Graphics.Window.CursorType = CursorType;
                OnCursorChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Resolved like CursorType: the control's own font, else the parent's, else the desktop
        /// default. A change repaints, rebuilds the vectors and lets subclasses re-measure in
        /// UpdateContent.
        /// </summary>
        public virtual SpriteFont Font
        {
            get => _Font ?? _Parent?.Font ?? this.Desktop?.DefaultFont;
            set
            {
                if (_Font == value) return;
                _Font = value;
                Invalidate();
                UpdateVectors();
                UpdateContent();
                OnFontChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Local rectangle relative to the parent's client origin. While docked, an assignment is
        /// stored as restore bounds and applied only when Dock returns to None; otherwise SetBounds
        /// clamps and applies it.
        /// </summary>
        public virtual Rectangle Bounds
        {
            get => _Bounds;
            set { if (_Dock != EDockStyle.None) _RestoreBounds = value; else SetBounds(value); }
        }
        /// <summary>
        /// Reassigning Location sends the current position back through SetBounds, which clamps it
        /// into the new area; this happens only while the control is undocked.
        /// </summary>
        public virtual Rectangle Boundary
        {
            get => _Boundary;
            set
            {
                if (_Boundary == value) return;
                _Boundary = value;
                Location = Bounds.Location;
            }
        }
        /// <summary>
        /// While the control is hovered or being resized, the resize state is recomputed from the
        /// current mouse position, so the cursor and the edges OnResize moves follow the new band
        /// widths at once.
        /// </summary>
        public virtual Padding ResizeArea
        {
            get => _ResizeArea;
            set
            {
                if (_ResizeArea == value) return;
                _ResizeArea = value;
                if (State == EControlState.Hover || State == EControlState.Resize) ResizeState = GetResizeState(this.Desktop.CurrentMouseArgs);
            }
        }
        /// <summary>
        /// Layout changes only when a border is drawn, because ActualBorder is empty while
        /// BorderStyle is None.
        /// </summary>
        public virtual Padding Border
        {
            get => _Border;
            set
            {
                if (_Border == value) return;
                _Border = value;
                if (BorderStyle != EBorderStyle.None) PerformLayout();
                OnBorderChanged(EventArgs.Empty);
            }
        }
        public virtual Padding Padding
        {
            get => _Padding;
            set
            {
                if (_Padding == value) return;
                _Padding = value;
                PerformLayout();
                OnPaddingChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Same docking rule as Bounds: while docked, only the restore rectangle moves.
        /// </summary>
        public virtual Point Location
        {
            get => Bounds.Location;
            set
            {
                if (_Dock == EDockStyle.None) Bounds = new Rectangle(value, Bounds.Size);
                else _RestoreBounds = new Rectangle(value, _RestoreBounds.Size);
            }
        }
        public virtual Size Size
        {
            get => Bounds.Size;
            set
            {
                if (_Dock == EDockStyle.None) Bounds = new Rectangle(Bounds.Location, value);
                else _RestoreBounds = new Rectangle(_RestoreBounds.Location, value);
            }
        }
        /// <summary>
        /// Converts to an outer size by adding the active border thickness. For example, with a
        /// 2-pixel border on every side, a client size of 100x50 sets Size to 104x54, which
        /// SetBounds may still clamp.
        /// </summary>
        public virtual Size ClientSize
        {
            get => _ClientRectangle.Size;
            set
            {
                if (_ClientRectangle.Size == value) return;
                Size = new Size(value.Width + ActualBorder.Horizontal, value.Height + ActualBorder.Vertical);
            }
        }
        /// <summary>
        /// Adds padding and passes the result to ClientSize, which adds the border. With padding 5
        /// and a 2-pixel border on every side, content 100x50 becomes client 110x60 and size
        /// 114x64.
        /// </summary>
        public virtual Size ContentSize
        {
            get => _ContentRectangle.Size;
            set
            {
                if (_ContentRectangle.Size == value) return;
                ClientSize = new Size(value.Width + _Padding.Horizontal, value.Height + _Padding.Vertical);
            }
        }
        /// <summary>
        /// If the current bounds break the new limit they are reapplied, so GetClippedSize enlarges
        /// the control immediately. A limit the control already meets takes effect on the next
        /// SetBounds.
        /// </summary>
        public virtual Size MinimumSize
        {
            get => _MinimumSize;
            set
            {
                if (_MinimumSize == value) return;
                _MinimumSize = value;
                if (_MinimumSize.Width > Bounds.Width || _MinimumSize.Height > Bounds.Height) SetBounds(Bounds);
            }
        }
        /// <summary>
        /// Mirror of MinimumSize: bounds larger than the new limit are shrunk at once.
        /// </summary>
        public virtual Size MaximumSize
        {
            get => _MaximumSize;
            set
            {
                if (_MaximumSize == value) return;
                _MaximumSize = value;
                if (_MaximumSize.Width < Bounds.Width || _MaximumSize.Height < Bounds.Height) SetBounds(Bounds);
            }
        }
        /// <summary>
        /// The border colour vector is refreshed only while focused, because Activate and
        /// Deactivate load the matching colour on each focus change.
        /// </summary>
        public virtual Color ActiveBorderColor
        {
            get => _ActiveBorderColor;
            set
            {
                if (_ActiveBorderColor == value) return;
                _ActiveBorderColor = value;
                if (Focused)
                {
                    BorderColorVector = _ActiveBorderColor.ToVector4();
                    Invalidate();
                }
                OnActiveBorderColorChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Counterpart of ActiveBorderColor, applied only while the control is not focused.
        /// </summary>
        public virtual Color InactiveBorderColor
        {
            get => _InactiveBorderColor;
            set
            {
                if (_InactiveBorderColor == value) return;
                _InactiveBorderColor = value;
                if (!Focused)
                {
                    BorderColorVector = _InactiveBorderColor.ToVector4();
                    Invalidate();
                }
                OnInactiveBorderColorChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// RenderColorVector is reset as well, so any tint a subclass stored there is replaced by
        /// the new back colour.
        /// </summary>
        public virtual Color BackColor
        {
            get => _BackColor;
            set
            {
                if (_BackColor == value) return;
                _BackColor = value;
                RenderColorVector = BackColorVector = _BackColor.ToVector4();
                Invalidate();
                OnBackColorChanged(EventArgs.Empty);
            }
        }
        public virtual Color ForeColor
        {
            get => _ForeColor;
            set
            {
                if (_ForeColor == value) return;
                _ForeColor = value;
                ForeColorVector = _ForeColor.ToVector4();
                Invalidate();
                OnForeColorChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// A null value is accepted; ShouldRenderText then skips drawing.
        /// </summary>
        public virtual string Text
        {
            get => _Text;
            set
            {
                if (_Text == value) return;
                _Text = value;
                Invalidate();
                UpdateVectors();
                OnTextChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Each edge property builds a new rectangle and assigns it through Bounds, so the docking
        /// and clamping rules apply. Right and Bottom are read-only.
        /// </summary>
        public virtual int Left
        {
            get => Bounds.X;
            set => Bounds = new Rectangle(value, Bounds.Y, Bounds.Width, Bounds.Height);
        }
        public virtual int Top
        {
            get => Bounds.Y;
            set => Bounds = new Rectangle(Bounds.X, value, Bounds.Width, Bounds.Height);
        }
        public virtual int Width
        {
            get => Bounds.Width;
            set => Bounds = new Rectangle(Bounds.X, Bounds.Y, value, Bounds.Height);
        }
        public virtual int Height
        {
            get => Bounds.Height;
            set => Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, value);
        }
        public virtual int TabIndex
        {
            get => _TabIndex;
            set
            {
                if (_TabIndex == value) return;
                _TabIndex = value;
                OnTabIndexChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// The effective value is false if this control or any ancestor is disabled, while the
        /// setter changes only this control's own flag. The desktop re-runs hover detection because
        /// disabled controls get no mouse input from their parent and are kept in Normal state.
        /// </summary>
        public virtual bool Enabled
        {
            get => _Enabled && (_Parent == null || _Parent.Enabled);
            set
            {
                if (_Enabled == value) return;
                _Enabled = value;
                this.Desktop?.UpdateHover(true);
                Invalidate();
                OnEnabledChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// The effective value also requires every ancestor to be visible. The setter asks the
        /// desktop to repaint directly rather than calling Invalidate, which returns early once the
        /// control is hidden.
        /// </summary>
        public virtual bool Visible
        {
            get => _Visible && (_Parent == null || _Parent.Visible);
            set
            {
                if (_Visible == value) return;
                _Visible = value;
                this.Desktop?.InvalidateControl(this);
                OnVisibleChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Plain flag read by the ResizeState setter and GetResizeState. Clearing it stops new
        /// resize states but does not end a resize already in progress.
        /// </summary>
        public virtual bool Sizable
        {
            get => _Sizeable;
            set => _Sizeable = value;
        }
        /// <summary>
        /// Turning dragging off during a drag sets State to Hover, which runs the drag-end path of
        /// the State setter.
        /// </summary>
        public virtual bool Draggable
        {
            get => _Draggable;
            set
            {
                if (_Draggable == value) return;
                _Draggable = value;
                if (!_Draggable && State == EControlState.Drag) State = EControlState.Hover;
            }
        }
        public virtual bool TabStop
        {
            get => _TabStop;
            set
            {
                if (_TabStop == value) return;
                _TabStop = value;
                OnTabStopChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Clearing the flag on the focused control first clears the form's active control.
        /// </summary>
        public virtual bool CanFocus
        {
            get => _CanFocus;
            set
            {
                if (_CanFocus == value) return;
                if (Focused && !value) this.Form?.SetActiveControl(null);
                _CanFocus = value;
            }
        }
        /// <summary>
        /// UpdateForm inherits Desktop and Form from the parent and clears them when the control
        /// has no parent. Only Activate and Deactivate set Focused. The clipped rectangles are
        /// screen-space results of GetClippedRectangle, refreshed by UpdateRectangles.
        /// </summary>
        public virtual Desktop   Desktop     { get; private set; }
        public virtual Form      Form        { get; protected set; }
        public virtual Rectangle ClippedBounds        { get; private set; }
        public virtual Rectangle ClippedClientRectangle { get; private set; }
        public virtual Rectangle ClippedContentRectangle { get; private set; }
        public virtual string    Name                { get; set; }
        public virtual bool      TextWordBreak       { get; set; }
        public virtual bool      TextVisible         { get; set; }
        public virtual bool      NoDisabledTransparency { get; set; }
        public virtual bool      NoFocusReorder      { get; set; }
        public virtual bool      Focused             { get; private set; }
        public virtual bool      FireParentClick     { get; set; }
        public virtual bool      LockFocus           { get; set; }
        public virtual bool      ClippingDisabled    { get; set; }

        #endregion

        #region Read Only
        public virtual ControlCollection Controls        => _Controls;
        public virtual Rectangle ClientRectangle => _ClientRectangle;
        public virtual Rectangle ContentRectangle => _ContentRectangle;
        /// <summary>
        /// Border thickness that takes up space: Border when a style is set, otherwise none.
        /// </summary>
        public virtual Padding   ActualBorder    => BorderStyle != EBorderStyle.None ? Border : Padding.Empty;
        public virtual Color     BorderColor     => Focused ? ActiveBorderColor : InactiveBorderColor;
        public virtual int       Right           => Bounds.Right;
        public virtual int       Bottom          => Bounds.Bottom;
        public virtual bool      IsTopLevel      => false;
        public virtual bool      HasChildren     => _Controls.Count > 0;
        /// <summary>
        /// Uses the effective Enabled and Visible values, so a control under a disabled or hidden
        /// ancestor cannot be selected.
        /// </summary>
        public virtual bool      CanSelect       => _CanFocus && Enabled && Visible;
        #endregion
        #endregion

        #region Events
        public event EventHandler<ControlEventArgs > ControlAdded;
        public event EventHandler<ControlEventArgs > ControlRemoved;
        public event EventHandler<LayoutEventArgs  > Layout;
        public event EventHandler<PreviewKeyDownEventArgs> PreviewKeyDown;
        public event EventHandler<KeyPressEventArgs> KeyPress;
        public event EventHandler<KeyEventArgs     > KeyDown;
        public event EventHandler<KeyEventArgs     > KeyUp;
        public event EventHandler<MouseEventArgs   > MouseClick;
        public event EventHandler<MouseEventArgs   > MouseDoubleClick;
        public event EventHandler<MouseEventArgs   > MouseMove;
        public event EventHandler<MouseEventArgs   > MouseDown;
        public event EventHandler<MouseEventArgs   > MouseUp;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event EventHandler Resize;
        public event EventHandler ResizeStart;
        public event EventHandler ResizeEnd;
        public event EventHandler Drag;
        public event EventHandler DragStart;
        public event EventHandler DragEnd;
        public event EventHandler StateChanged;
        public event EventHandler TextAlignChanged;
        public event EventHandler DockChanged;
        public event EventHandler ParentChanged;
        public event EventHandler CursorChanged;
        public event EventHandler FontChanged;
        public event EventHandler InactiveBorderColorChanged;
        public event EventHandler ActiveBorderColorChanged;
        public event EventHandler BackColorChanged;
        public event EventHandler ForeColorChanged;
        public event EventHandler BorderChanged;
        public event EventHandler PaddingChanged;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;
        public event EventHandler TextChanged;
        public event EventHandler TabIndexChanged;
        public event EventHandler TabStopChanged;
        public event EventHandler EnabledChanged;
        public event EventHandler VisibleChanged;
        #endregion
        #region Public Methods
        /// <summary>
        /// Setup runs the virtual SetupControl and SetupStyle from the base constructor, before any
        /// derived constructor body has run.
        /// </summary>
        public Control() { Setup(); }
        public Control(string InText) : this() { _Text = InText; }
        public Control(dalbeVia.Forms.Control InParent, string InText) : this(InText) { Parent = InParent; }
        /// <summary>
        /// These bounds are stored directly, skipping SetBounds, so no clamping, layout or change
        /// events happen here.
        /// </summary>
        public Control(string InText, int InLeft, int InTop, int InWidth, int InHeight) : this(InText) { _Bounds = new Rectangle(InLeft, InTop, InWidth, InHeight); }
        /// <summary>
        /// Bounds are stored before Parent is set, so attaching the control lays it out with these
        /// bounds.
        /// </summary>
        public Control(dalbeVia.Forms.Control InParent, string InText, int InLeft, int InTop, int InWidth, int InHeight) : this(InText) { _Bounds = new Rectangle(InLeft, InTop, InWidth, InHeight); Parent = InParent; }

        /// <summary>
        /// Moves the control to the end of its parent's collection. Validate paints children in
        /// order, so the last one is drawn on top, and UpdateHover tests children from the end, so
        /// it also wins hover. Controls that cannot focus, or that set NoFocusReorder, keep their
        /// place.
        /// </summary>
        public virtual void BringToFront()
        {
            if (_Parent == null || !CanFocus || NoFocusReorder) return;
            _Parent.Controls.Move(this, _Parent.Controls.Count - 1);
        }
        /// <summary>
        /// Runs the click path with no mouse arguments. Click and, when double-clicks are allowed,
        /// the double-click timer still run, but MouseClick is not raised.
        /// </summary>
        public virtual void PerformClick() => OnClick((MouseEventArgs)null);
        public virtual void PerformLayout() => PerformLayout(null, null);
        /// <summary>
        /// Steps run in dependency order: offset from the parent, then local and clipped
        /// rectangles, then screen-space vectors built from both, then the Layout event. Children
        /// are laid out after this control because their offset and clipping read its OffsetVector
        /// and ClippedClientRectangle.
        /// </summary>
        public virtual void PerformLayout(dalbeVia.Forms.Control InAffectedControl, string InAffectedProperty)
        {
            Invalidate();
            UpdateOffset();
            UpdateRectangles();
            UpdateVectors();
            OnLayout(new LayoutEventArgs(InAffectedControl, InAffectedProperty));
            for (var I = 0; I < _Controls.Count; I++)
                _Controls[I].PerformLayout(InAffectedControl, InAffectedProperty);
        }
        /// <summary>
        /// Does nothing while the control is effectively hidden or has no desktop.
        /// </summary>
        public virtual void Invalidate() { if (!Visible) return; this.Desktop?.InvalidateControl(this); }
        /// <summary>
        /// Focus goes through the owning form, so a control not yet under a Form cannot be
        /// selected.
        /// </summary>
        public virtual void Select()
        {
            if (!Visible || !Enabled || this.Form == null) return;
            this.Form.SetActiveControl(this);
        }
        public virtual void Show() => Visible = true;
        public virtual void Hide() => Visible = false;
        #endregion
        #region Internal Methods
        /// <summary>
        /// Internal entry points that let other types in the assembly reach the protected virtual
        /// handlers. Overriding the protected method is enough to change the behaviour.
        /// </summary>
        internal virtual void Activate_Internal() => Activate();
        internal virtual void Deactivate_Internal() => Deactivate();
        internal virtual void KeepInBounds_Internal() => KeepInBounds();
        internal virtual void Graphics_Resize_Internal() => Graphics_Resize();
        internal virtual void Graphics_PreviewKeyDown_Internal(PreviewKeyDownEventArgs InArgs) => Graphics_PreviewKeyDown(InArgs);
        internal virtual void Graphics_KeyPress_Internal(KeyPressEventArgs InArgs) => Graphics_KeyPress(InArgs);
        internal virtual void Graphics_KeyDown_Internal(KeyEventArgs InArgs) => Graphics_KeyDown(InArgs);
        internal virtual void Graphics_KeyUp_Internal(KeyEventArgs InArgs) => Graphics_KeyUp(InArgs);
        internal virtual void Graphics_MouseMove_Internal(MouseEventArgs InArgs) => Graphics_MouseMove(InArgs);
        internal virtual void Graphics_MouseDown_Internal(MouseEventArgs InArgs) => Graphics_MouseDown(InArgs);
        internal virtual void Graphics_MouseUp_Internal(MouseEventArgs InArgs) => Graphics_MouseUp(InArgs);
        internal virtual void Graphics_MouseWheel_Internal(MouseEventArgs InArgs) => Graphics_MouseWheel(InArgs);
        internal virtual void UpdateHover_Internal(MouseEventArgs InArgs, ref bool InOutCheckHover) => UpdateHover(InArgs, ref InOutCheckHover);

        internal virtual void Validate_Internal(Rectangle InArea) => Validate(InArea);
        internal virtual void Tick_Internal(float InDeltaTime) => Tick(InDeltaTime);
        internal virtual void RenderOverlay_Internal(float InDeltaTime) => RenderOverlay(InDeltaTime);

        /// <summary>
        /// Collection helpers used by the Parent setter. Adding ignores a control already present
        /// and removing ignores one that is absent, so the setter calls them unconditionally.
        /// </summary>
        internal void TryAddControl_Internal(dalbeVia.Forms.Control InControl) { if (_Controls.Contains(InControl)) return; _Controls.Add(InControl); }
        internal void TryRemoveControl_Internal(dalbeVia.Forms.Control InControl) { var Index = _Controls.IndexOf(InControl); if (Index != -1) _Controls.RemoveAt(Index); }
        internal void SetBounds_Internal(Rectangle InBounds) => SetBounds(InBounds);
        #endregion
        #region Protected Methods

        #region Virtuals
        /// <summary>
        /// Disposes each child when called with true. The children stay in the collection.
        /// </summary>
        protected override void Dispose(bool InDisposing) { if(InDisposing) for(var I = 0; I < _Controls.Count; I++) _Controls[I].Dispose(); }
        /// <summary>
        /// Anchor is set through its setter so _SavedAnchor matches it. The other fields are
        /// written directly, so no change events fire during construction. A maximum of
        /// int.MaxValue on both axes leaves size unbounded above.
        /// </summary>
        protected virtual void SetupControl()
        {
            Anchor = EAnchorStyles.Top | EAnchorStyles.Left;
            CursorType = Cursor.Instance.Arrow;
            TextWordBreak = true;
            TextVisible = true;
            _State = EControlState.Normal;
            _ClickButtons = EInput.AnyClick;
            _Controls = new ControlCollection(this);
            _MinimumSize = Size.Empty;
            _MaximumSize = new Size(int.MaxValue, int.MaxValue);
            _Text = string.Empty;
            _CanFocus = true;
            _Enabled = true;
            _Visible = true;
            _HoverChangeCursor = true;
            _AllowDoubleClick = true;
        }
        /// <summary>
        /// Colours go through their setters so the render vectors are filled. With no desktop
        /// attached, the Invalidate calls those setters make do nothing.
        /// </summary>
        protected virtual void SetupStyle()
        {
            BackColor = Color.FromArgb(30, 30, 30);
            ForeColor = Color.White;
            InactiveBorderColor = Color.Black;
            ActiveBorderColor = Color.CornflowerBlue;
            ResizeArea = new Padding(DEFAULT_RESIZE_WIDTH);
            TextAlign = EContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Paints this control and then each child in collection order, but only when the dirty
        /// area touches the clipped bounds; otherwise the whole subtree is skipped.
        /// </summary>
        protected virtual void       Validate(Rectangle InArea)       { if (!ClippedBounds.Overlaps(InArea)) return;  Render(InArea);  foreach (Control Control in _Controls) Control.Validate(InArea); }
        /// <summary>
        /// A disabled or hidden control stops the tick for its whole subtree. An override that
        /// skips the base call stops its children's ticks.
        /// </summary>
        protected virtual void       Tick(float InDeltaTime)          { if (!Enabled || !Visible) return;  foreach (Control Control in _Controls) Control.Tick(InDeltaTime); }
        protected virtual void       RenderOverlay(float InDeltaTime) { }
        /// <summary>
        /// Draws in two clipping passes. Fill and border are scissored to the part of the clipped
        /// bounds inside the dirty area, then content is scissored to the clipped content
        /// rectangle. An empty overlap ends drawing early. ClippingDisabled removes both scissor
        /// calls but keeps the early exits.
        /// </summary>
        protected virtual void       Render(Rectangle InArea)
        {
            if (!Visible) return;
            var Overlap = ClippedBounds.GetOverlap(InArea);
            if (Overlap.Width <= 0 || Overlap.Height <= 0 || this.Desktop == null) return;

            if(!ClippingDisabled) this.Desktop.SpriteRenderer.SetScissorRectangle(Overlap);
            RenderClient(this.Desktop.SpriteRenderer);
            RenderBorder(this.Desktop.SpriteRenderer);

            var UsableRectangle = ClippedContentRectangle.GetOverlap(InArea);
            if(UsableRectangle.Width <= 0 || UsableRectangle.Height <= 0) return;
            if(!ClippingDisabled) this.Desktop.SpriteRenderer.SetScissorRectangle(UsableRectangle);
            RenderContent(this.Desktop.SpriteRenderer);
        }
        /// <summary>
        /// Fills the client area with the back texture, faded by GetFinalColor when the control or
        /// an ancestor is disabled.
        /// </summary>
        protected virtual void       RenderClient(SpriteRenderer InRenderer) { if (_BackTex != null) InRenderer.Draw(_BackTex, ClientLocationVector, ClientSizeVector, _BackTexSource, GetFinalColor(RenderColorVector)); }
        protected virtual void       RenderContent(SpriteRenderer InRenderer) => RenderText(this.Desktop.SpriteRenderer, GetTextFormatFlags());
        /// <summary>
        /// Draws each side wider than zero as its own strip, using the rectangles from
        /// UpdateVectors. Left and right span the full height and top and bottom fit between them,
        /// so each corner is drawn once.
        /// </summary>
        protected virtual void       RenderBorder(SpriteRenderer InRenderer)
        {
            if (_BorderTex == null || _BorderStyle == EBorderStyle.None) return;
            var Color = GetFinalColor(BorderColorVector);
            if (Border.Left   > 0) InRenderer.Draw(_BorderTex, BorderLeftLocationVector,   BorderLeftSizeVector,   _BorderTexSource, Color);
            if (Border.Right  > 0) InRenderer.Draw(_BorderTex, BorderRightLocationVector,  BorderRightSizeVector,  _BorderTexSource, Color);
            if (Border.Top    > 0) InRenderer.Draw(_BorderTex, BorderTopLocationVector,    BorderTopSizeVector,    _BorderTexSource, Color);
            if (Border.Bottom > 0) InRenderer.Draw(_BorderTex, BorderBottomLocationVector, BorderBottomSizeVector, _BorderTexSource, Color);
        }
        /// <summary>
        /// Text is placed in screen space at ContentLocationVector with the content size. An empty
        /// content area, or nothing to show, skips drawing.
        /// </summary>
        protected virtual void       RenderText(SpriteRenderer InRenderer, ETextFormatFlags InFlags)
        {
            if (InRenderer == null || !ShouldRenderText()) return;
            if (_ContentRectangle.Width <= 0 || _ContentRectangle.Height <= 0) return;
            var TextBounds = new Rectangle(new Point((int)ContentLocationVector.X, (int)ContentLocationVector.Y), _ContentRectangle.Size);
            RenderText(InRenderer, InFlags, ref TextBounds);
        }
        protected virtual void       RenderText(SpriteRenderer InRenderer, ETextFormatFlags InFlags, ref Rectangle InTextBounds) => dalbeVia.Graphics.TextRenderer.DrawText(InRenderer, Text, Font, InTextBounds, GetFinalColor(ForeColorVector), InFlags);

        /// <summary>
        /// Reached through Activate_Internal and Deactivate_Internal; each focus change swaps the
        /// border colour vector and repaints.
        /// </summary>
        protected virtual void       Activate()
        {
            BorderColorVector = _ActiveBorderColor.ToVector4();
            Focused = true;
            Invalidate();
        }
        protected virtual void       Deactivate()
        {
            BorderColorVector = _InactiveBorderColor.ToVector4();
            Focused = false;
            Invalidate();
        }
        /// <summary>
        /// Pulls the control back so part of it stays visible inside the parent's clipped content
        /// area. The delta is measured in screen space and added to local bounds, which works
        /// because a shift is the same in both spaces.
        /// </summary>
        protected virtual void       KeepInBounds()
        {
            if (this.Desktop == null || Parent == null) return;
            var PointAdjust = GetKeepInBoundsDelta(Parent.ClippedContentRectangle);
            SetBounds(new Rectangle(_Bounds.X + PointAdjust.X, _Bounds.Y + PointAdjust.Y, _Bounds.Width, _Bounds.Height));
        }

        /// <summary>
        /// Children react first. Only a top-level control re-runs layout, and that pass cascades to
        /// every child.
        /// </summary>
        protected virtual void       Graphics_Resize()
        {
            for (var I = 0; I < _Controls.Count; I++)
                _Controls[I].Graphics_Resize();
            if (IsTopLevel) PerformLayout();
        }
        /// <summary>
        /// Keyboard events are passed down but raised only on the focused control.
        /// </summary>
        protected virtual void       Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs) { if (Focused) OnPreviewKeyDown(InArgs); }
        protected virtual void       Graphics_KeyPress(KeyPressEventArgs InArgs) { if (Focused) OnKeyPress(InArgs); }
        protected virtual void       Graphics_KeyDown(KeyEventArgs InArgs) { if (Focused) OnKeyDown(InArgs); }
        protected virtual void       Graphics_KeyUp(KeyEventArgs InArgs) { if (Focused) OnKeyUp(InArgs); }
        /// <summary>
        /// Movement deltas come from the desktop's previous mouse position. Every enabled, visible
        /// child gets the move whether or not it is hovered, so a child that is dragging or
        /// resizing keeps following the pointer outside its bounds.
        /// </summary>
        protected virtual void       Graphics_MouseMove(MouseEventArgs InArgs)
        {
            if (State == EControlState.Resize) OnResize(InArgs, InArgs.X - this.Desktop.LastMouseArgs.X, InArgs.Y - this.Desktop.LastMouseArgs.Y);
            else if (State == EControlState.Drag) OnDrag(InArgs, InArgs.X - this.Desktop.LastMouseArgs.X, InArgs.Y - this.Desktop.LastMouseArgs.Y);
            for (var I = 0; I < _Controls.Count; I++)
                if (_Controls[I].Enabled && _Controls[I].Visible) _Controls[I].Graphics_MouseMove(InArgs);
        }
        /// <summary>
        /// Children get the press first. Only a hovered control reacts: a matching button moves it
        /// to Press, which through the State setter focuses it and may start a resize or drag.
        /// MouseDown is raised for any button.
        /// </summary>
        protected virtual void       Graphics_MouseDown(MouseEventArgs InArgs)
        {
            for (var I = 0; I < _Controls.Count; I++)
                if (_Controls[I].Enabled && _Controls[I].Visible) _Controls[I].Graphics_MouseDown(InArgs);
            if (State != EControlState.Hover) return;
            if ((_ClickButtons & InArgs.Button) != 0) State = EControlState.Press;
            OnMouseDown(InArgs);
        }
        /// <summary>
        /// Ends a press, resize or drag. With a matching button the control returns to Hover if the
        /// pointer is still over it, which raises the click after a press, or to Normal otherwise.
        /// MouseUp is raised for any button while the control is in one of those states.
        /// </summary>
        protected virtual void       Graphics_MouseUp(MouseEventArgs InArgs)
        {
            for (var I = 0; I < _Controls.Count; I++)
                if (_Controls[I].Enabled && _Controls[I].Visible) _Controls[I].Graphics_MouseUp(InArgs);
            if (State != EControlState.Press && State != EControlState.Resize && State != EControlState.Drag) return;
            if ((_ClickButtons & InArgs.Button) != 0) State = CheckMouseHover(InArgs.X - ClippedBounds.X, InArgs.Y - ClippedBounds.Y) ? EControlState.Hover : EControlState.Normal;
            OnMouseUp(InArgs);
        }
        protected virtual void       Graphics_MouseWheel(MouseEventArgs InArgs)
        {
            for (var I = 0; I < _Controls.Count; I++)
                if (_Controls[I].Enabled && _Controls[I].Visible) _Controls[I].Graphics_MouseWheel(InArgs);
        }
        /// <summary>
        /// InOutCheckHover is shared across the whole pass and is cleared by the first control that
        /// claims the pointer. Controls tested after that drop from Hover back to Normal. Children
        /// are tested from last to first, matching paint order, and before this control, so the
        /// topmost child wins over its siblings and its parent. A control being resized or dragged
        /// claims the pointer without a hit test. The result says whether this control claimed
        /// hover.
        /// </summary>
        protected virtual bool       UpdateHover(MouseEventArgs InArgs, ref bool InOutCheckHover)
        {
            if (InArgs == null) return false;
            if (State == EControlState.Resize || State == EControlState.Drag)
            {
                InOutCheckHover = false;
                return true;
            }
            // A fully clipped control and its children are skipped and keep their current state.
            if (ClippedBounds.Width <= 0 || ClippedBounds.Height <= 0) return false;

            for (var I = _Controls.Count - 1; I >= 0; I--)
                _Controls[I].UpdateHover(InArgs, ref InOutCheckHover);
            
            var Hovering = InOutCheckHover && Visible && CheckMouseHover(InArgs.X - ClippedBounds.X, InArgs.Y - ClippedBounds.Y);
            if (Hovering)
            {
                InOutCheckHover = false;
                // A disabled control still claims the pointer, so nothing beneath it hovers, but
                // it stays Normal and shows the default cursor.
                if (!Enabled)
                {
                    State = EControlState.Normal;
                    Desktop.Graphics.Window.CursorType = Cursor.Instance.Default;
                    return true;
                }
                // The resize state is set before the Hover transition so that OnHover can tell
                // whether the pointer entered on a resize band.
                ResizeState = GetResizeState(InArgs);
                OnMouseMove(InArgs);
                if (State == EControlState.Normal) State = EControlState.Hover;
            }
            else if (State == EControlState.Hover) State = EControlState.Normal;
            return Hovering;
        }

        /// <summary>
        /// Points the back, border and mask textures at the desktop's shared texture and its
        /// WhiteSource region, so fill and border come from that one region, tinted by the colour
        /// vectors. A null desktop leaves the previous textures in place.
        /// </summary>
        protected virtual void       UpdateDesktop(Desktop InDesktop)
        {
            this.Desktop = InDesktop;
            if (this.Desktop == null) return;
            _MaskTex = _BorderTex = _BackTex = InDesktop.DesktopTex;
            _MaskTexSource = _BorderTexSource = _BackTexSource = Desktop.WhiteSource;
        }
        /// <summary>
        /// Passes Form and Desktop down from the parent through the subtree, then lays the control
        /// out once it belongs to a form. A control without a parent loses both and returns before
        /// its children are visited.
        /// </summary>
        protected virtual void       UpdateForm()
        {
            if (_Parent == null) { this.Desktop = null; this.Form = null; return; }
            this.Form = _Parent.Form;
            UpdateDesktop(_Parent.Desktop);
            UpdateChildren();
            if (this.Form != null) PerformLayout();
        }
        protected virtual void       UpdateChildren()
        {
            for (int I = 0; I < _Controls.Count; I++)
                _Controls[I].UpdateForm();
        }
        /// <summary>
        /// Client is bounds minus the active border, and content is client minus padding; each also
        /// gets a screen-space clipped copy. Children re-anchor only when the content rectangle
        /// actually changed, after which UpdateContent lets subclasses rearrange.
        /// </summary>
        protected virtual void       UpdateRectangles()
        {
            var OldContentRectangle = _ContentRectangle;
            _ClientRectangle  = GetClientRectangle();
            _ContentRectangle = GetContentRectangle();

            ClippedBounds   = GetClippedRectangle(_Bounds);
            ClippedClientRectangle   = GetClippedRectangle(_ClientRectangle);
            ClippedContentRectangle = GetClippedRectangle(_ContentRectangle);

            if (_ContentRectangle == OldContentRectangle) return;
            foreach (Control Control in _Controls)
                Control.UpdateAnchors();
            UpdateContent();
        }
        protected virtual void       UpdateContent() { }
        /// <summary>
        /// Example with a 2-pixel border on every side and a 100x40 control: the left strip sits at
        /// LocationVector sized 2x40, the right strip 98 pixels right sized 2x40, the top strip 2
        /// pixels right sized 96x2, and the bottom strip 38 pixels down sized 96x2.
        /// </summary>
        protected virtual void       UpdateVectors()
        {
            LocationVector = OffsetVector + _Bounds.Location.ToVector2();
            ClientLocationVector = OffsetVector + _ClientRectangle.Location.ToVector2();
            ContentLocationVector = OffsetVector + _ContentRectangle.Location.ToVector2();
            SizeVector = _Bounds.Size.ToVector2();
            ClientSizeVector = _ClientRectangle.Size.ToVector2();
            ContentSizeVector = _ContentRectangle.Size.ToVector2();

            if (_BorderStyle == EBorderStyle.None) return;
            BorderLeftLocationVector     = LocationVector;
            BorderRightLocationVector    = new Vector2(LocationVector.X + Width - Border.Right, LocationVector.Y);
            BorderTopLocationVector      = new Vector2(LocationVector.X + Border.Left,          LocationVector.Y);
            BorderBottomLocationVector   = new Vector2(LocationVector.X + Border.Left,          LocationVector.Y + Height - Border.Bottom);
            BorderLeftSizeVector         =  new Vector2(Border.Left,  Height);
            BorderRightSizeVector        =  new Vector2(Border.Right, Height);
            BorderTopSizeVector          =  new Vector2(Width - Border.Horizontal, Border.Top);
            BorderBottomSizeVector       =  new Vector2(Width - Border.Horizontal, Border.Bottom);
        }
        /// <summary>
        /// Example: a parent with OffsetVector (0,0), bounds at (10,10) and a 1-pixel border has
        /// its client at (11,11). A child's OffsetVector is then (11,11), and a child at local
        /// (5,5) draws at (16,16). A control without a parent keeps the offset it already has.
        /// </summary>
        protected virtual void       UpdateOffset()
        {
            if (_Parent == null) return;
            OffsetVector = GetParentOffset();
            OffsetVector.X += _Parent._ClientRectangle.X;
            OffsetVector.Y += _Parent._ClientRectangle.Y;
        }
        
        /// <summary>
        /// Called from the parent's UpdateRectangles, so _Parent is set. Example: the parent's
        /// content grows from 200 to 241 wide, a delta of 41. Anchored left and right, the width
        /// grows by 41. Anchored right only, X moves by 41. Anchored on neither side, X moves by 20
        /// because the halving is integer division. Anchored left only, nothing changes. Heights
        /// follow the same rules.
        /// </summary>
        protected virtual void       UpdateAnchors()
        {
            var SizeDelta = _Parent._ContentRectangle.Size - _LastParentSize;
            if (SizeDelta == Size.Empty) return;
            if ((_SavedAnchor & ANCHOR_LEFT_RIGHT) == ANCHOR_LEFT_RIGHT) _AnchorInfo.Z += SizeDelta.Width;
            else if ((_SavedAnchor & ANCHOR_LEFT_RIGHT) == 0) _AnchorInfo.X += SizeDelta.Width / 2;
            else if ((_SavedAnchor & EAnchorStyles.Right) != 0) _AnchorInfo.X += SizeDelta.Width;

            if ((_SavedAnchor & ANCHOR_TOP_BOTTOM) == ANCHOR_TOP_BOTTOM) _AnchorInfo.W += SizeDelta.Height;
            else if ((_SavedAnchor & ANCHOR_TOP_BOTTOM) == 0) _AnchorInfo.Y += SizeDelta.Height / 2;
            else if ((_SavedAnchor & EAnchorStyles.Bottom) != 0) _AnchorInfo.Y += SizeDelta.Height;
            
            var OldInfo = _AnchorInfo;
            // SetBounds overwrites _AnchorInfo with the clamped result, so OldInfo restores the
            // accumulated target for the next delta.
            SetBounds(new Rectangle((int)_AnchorInfo.X, (int)_AnchorInfo.Y, (int)_AnchorInfo.Z, (int)_AnchorInfo.W));
            _LastParentSize = _Parent._ContentRectangle.Size;
            _AnchorInfo = OldInfo;
        }
        /// <summary>
        /// Turns the dock into the anchor set it implies, with any other value anchoring all four
        /// sides. It then sizes and places the control against the parent's content area, in the
        /// parent's client coordinates, so the parent's padding is added. Example: Dock Right,
        /// parent content 200x100, left padding 5, top padding 3, control width 30. The width stays
        /// 30, the height becomes 100, Left is 5 + 200 - 30 = 175 and Top is 3.
        /// </summary>
        protected virtual void       UpdateDock()
        {
            if (_Parent == null || _Dock == EDockStyle.None) return;

            if (_Dock == EDockStyle.Left) _SavedAnchor = EAnchorStyles.Top | EAnchorStyles.Bottom                                  | EAnchorStyles.Left;
            else if (_Dock == EDockStyle.Right) _SavedAnchor = EAnchorStyles.Top | EAnchorStyles.Bottom                           | EAnchorStyles.Right;
            else if (_Dock == EDockStyle.Top) _SavedAnchor = EAnchorStyles.Top                            | EAnchorStyles.Left | EAnchorStyles.Right;
            else if (_Dock == EDockStyle.Bottom) _SavedAnchor = EAnchorStyles.Bottom                         | EAnchorStyles.Left | EAnchorStyles.Right;
            else _SavedAnchor = EAnchorStyles.Top | EAnchorStyles.Bottom | EAnchorStyles.Left | EAnchorStyles.Right;

            int Width = (_SavedAnchor & ANCHOR_LEFT_RIGHT) == ANCHOR_LEFT_RIGHT ? Parent._ContentRectangle.Width : Bounds.Width;
            int Height = (_SavedAnchor & ANCHOR_TOP_BOTTOM) == ANCHOR_TOP_BOTTOM ? Parent._ContentRectangle.Height : Bounds.Height;
            int Left = (_SavedAnchor & EAnchorStyles.Left) != 0 ? Parent.Padding.Left : Parent.Padding.Left + Parent._ContentRectangle.Width - Width;
            int Top = (_SavedAnchor & EAnchorStyles.Top) != 0 ? Parent.Padding.Top : Parent.Padding.Top + Parent._ContentRectangle.Height - Height;
            
            SetBounds(new Rectangle(Left, Top, Width, Height));
        }
        
        /// <summary>
        /// DeltaX and DeltaY are the pointer's position inside the control, taken in screen space.
        /// Example with width 100 and 8-pixel bands: DeltaX 3 gives Left, 95 gives Right and 50
        /// gives neither. The vertical test is separate, so a corner yields a combination such as
        /// Left with Top. Where the bands overlap on a small control, Left and Top win.
        /// </summary>
        protected virtual EResizeState  GetResizeState(MouseEventArgs InArgs)
        {
            var State = EResizeState.None;

            if (InArgs == null || !Sizable) return State;
            var DeltaX = InArgs.X - (int)OffsetVector.X - Bounds.X;
            var DeltaY = InArgs.Y - (int)OffsetVector.Y - Bounds.Y;

            if (DeltaX >= 0 && DeltaX < ResizeArea.Left)  State |= EResizeState.Left;
            else if (DeltaX < Bounds.Width && DeltaX >= Bounds.Width - ResizeArea.Right)  State |= EResizeState.Right;
            if (DeltaY >= 0 && DeltaY < ResizeArea.Top)   State |= EResizeState.Top;
            else if (DeltaY < Bounds.Height && DeltaY >= Bounds.Height - ResizeArea.Bottom) State |= EResizeState.Bottom;

            return State;
        }
        /// <summary>
        /// Word breaking follows TextWordBreak. Horizontal and vertical alignment are each chosen
        /// from the masks in priority order, so exactly one flag per axis is added.
        /// </summary>
        protected virtual ETextFormatFlags GetTextFormatFlags()
        {
            var Flags = TextWordBreak ? ETextFormatFlags.WordBreak : ETextFormatFlags.Default;
            var Align = (int)TextAlign;
            if ((Align & ALIGN_CENTER_MASK) != 0) Flags |= ETextFormatFlags.HorizontalCenter;
            else if ((Align & ALIGN_RIGHT_MASK) != 0) Flags |= ETextFormatFlags.Right;
            else Flags |= ETextFormatFlags.Left;

            if ((Align & ALIGN_MIDDLE_MASK) != 0) Flags |= ETextFormatFlags.VerticalCenter;
            else if ((Align & ALIGN_BOTTOM_MASK) != 0) Flags |= ETextFormatFlags.Bottom;
            else Flags |= ETextFormatFlags.Top;
            return Flags;
        }

        /// <summary>
        /// Works in screen space from the cached vectors and returns how far to move so that at
        /// least min(12, size) pixels stay inside the limit on each axis. Example: a horizontal
        /// limit of 0 to 500 and a control 100 wide at X -95. Right is 5, which is below 0 + 12, so
        /// DeltaX is 7. An axis whose limit is not larger than the required span is left alone.
        /// </summary>
        protected virtual Point     GetKeepInBoundsDelta(Rectangle InLimit)
        {
            var Bounds = new Rectangle((int)LocationVector.X, (int)LocationVector.Y, (int)SizeVector.X, (int)SizeVector.Y);
            int MinVisibleHorizontal = Math.Min(MIN_VISIBLE_WIDTH, Bounds.Width);
            int MinVisibleVertical   = Math.Min(MIN_VISIBLE_WIDTH, Bounds.Height);
            int DeltaX = 0, DeltaY = 0;

            if (InLimit.Width > MinVisibleHorizontal)
            {
                if (Bounds.Right < InLimit.Left + MinVisibleHorizontal) DeltaX += (InLimit.Left + MinVisibleHorizontal) - Bounds.Right;
                else if (Bounds.Left > InLimit.Right - MinVisibleHorizontal) DeltaX += (InLimit.Right - MinVisibleHorizontal) - Bounds.Left;
            }

            if (InLimit.Height > MinVisibleVertical)
            {
                if (Bounds.Bottom < InLimit.Top + MinVisibleVertical) DeltaY += (InLimit.Top + MinVisibleVertical) - Bounds.Bottom;
                else if (Bounds.Top > InLimit.Bottom - MinVisibleVertical) DeltaY += (InLimit.Bottom - MinVisibleVertical) - Bounds.Top;
            }
            
            return new Point(DeltaX, DeltaY);
        }
        /// <summary>
        /// Returns a top-left position for an item of the given size inside the content rectangle,
        /// in local coordinates without the offset. Example: content (10,10,100,50) and an item
        /// 20x10 centred both ways gives (50,30). When centred or right-aligned, an item larger
        /// than the content starts before the content's left edge.
        /// </summary>
        protected virtual Point     AlignContent(EContentAlignment InAlignment, Size InInputSize)
        {
            int X = 0, Y = 0;
            var Align = (int)InAlignment;
            if ((Align & ALIGN_CENTER_MASK) != 0) X = _ContentRectangle.Left + (_ContentRectangle.Width - InInputSize.Width) / 2;
            else if ((Align & ALIGN_RIGHT_MASK) != 0) X = _ContentRectangle.Right - InInputSize.Width;
            else X = _ContentRectangle.Left;
            if ((Align & ALIGN_MIDDLE_MASK) != 0) Y = _ContentRectangle.Top + (_ContentRectangle.Height - InInputSize.Height) / 2;
            else if ((Align & ALIGN_BOTTOM_MASK) != 0) Y = _ContentRectangle.Bottom - InInputSize.Height;
            else Y = _ContentRectangle.Top;
            return new Point(X, Y);
        }
        /// <summary>
        /// Moves the rectangle into screen space and clamps it into the parent's clipped client
        /// area, or into the viewport for a control that has only a desktop. Each result therefore
        /// lies inside every ancestor's client clip. A rectangle fully outside ends up with zero
        /// width or height. Example: view (0,0,100,100) and input at (90,-10) sized 30x30 becomes
        /// (90,0,10,20).
        /// </summary>
        protected virtual Rectangle GetClippedRectangle(Rectangle InInputRectangle)
        {
            if (Parent == null && this.Desktop == null) return InInputRectangle;
            InInputRectangle = InInputRectangle.Offset((int)OffsetVector.X, (int)OffsetVector.Y);

            var ViewRectangle = Parent != null ? Parent.ClippedClientRectangle : this.Desktop.Graphics.State.ViewportRectangle;

            var X = MathHelper.Clamp(InInputRectangle.Left, ViewRectangle.Left, ViewRectangle.Right);
            var Y = MathHelper.Clamp(InInputRectangle.Top, ViewRectangle.Top, ViewRectangle.Bottom);
            var Width = MathHelper.Clamp(InInputRectangle.Right, ViewRectangle.Left, ViewRectangle.Right) - X;
            var Height = MathHelper.Clamp(InInputRectangle.Bottom, ViewRectangle.Top, ViewRectangle.Bottom) - Y; 
            return new Rectangle(X, Y, Width, Height);
        }
        /// <summary>
        /// Example: bounds (10,10,100,40) with a 2-pixel border give client (12,12,96,36); padding
        /// 4 then gives content (16,16,88,28).
        /// </summary>
        protected virtual Rectangle GetClientRectangle() => new Rectangle(_Bounds.X + ActualBorder.Left, _Bounds.Y + ActualBorder.Top, _Bounds.Width - ActualBorder.Horizontal, _Bounds.Height - ActualBorder.Vertical);
        protected virtual Rectangle GetContentRectangle() => new Rectangle(_ClientRectangle.X + Padding.Left, _ClientRectangle.Y + Padding.Top, _ClientRectangle.Width - Padding.Horizontal, _ClientRectangle.Height - Padding.Vertical);

        /// <summary>
        /// Halves alpha once for each control in the chain, this one included, whose own flag is
        /// disabled and that has not set NoDisabledTransparency. A disabled parent and grandparent
        /// turn alpha 1.0 into 0.25.
        /// </summary>
        protected virtual Vector4   GetFinalColor(Vector4 InColorVector)
        {
            for (var Current = this; Current != null; Current = Current.Parent)
                if (!Current._Enabled && !Current.NoDisabledTransparency) InColorVector.W *= 0.5f;
            return InColorVector;
        }
        protected virtual Vector2   GetParentOffset() => _Parent == null ? Vector2.Zero : _Parent.OffsetVector;
        /// <summary>
        /// The lower limit is the larger of MinimumSize and the current border thickness (bounds
        /// minus client), so a 2-pixel border on every side keeps the width at 4 or more even with
        /// an empty MinimumSize. The upper limit is MaximumSize. The thickness is read from the
        /// current rectangles, not from the new size.
        /// </summary>
        protected virtual Size      GetClippedSize(Size InInputSize)
        {
            var Height = MathHelper.Clamp(InInputSize.Height, Math.Max(_MinimumSize.Height, _Bounds.Height - _ClientRectangle.Height), _MaximumSize.Height);
            var Width = MathHelper.Clamp(InInputSize.Width, Math.Max(_MinimumSize.Width, _Bounds.Width - _ClientRectangle.Width), _MaximumSize.Width);
            return new Size(Width, Height);
        }
        /// <summary>
        /// Maps a point relative to the control onto the mask source rectangle by scaling, then
        /// returns a row-major index clamped into the pixel array. Example: source at (0,0) sized
        /// 64x64, control 128x128, texture 256 wide, point (10,20) gives row 10, column 5, index
        /// 2565. Returns -1 when there are no stored pixels.
        /// </summary>
        protected virtual int       GetPixelIndex(int InDeltaX, int InDeltaY)
        {
            if (_MaskTex == null || _MaskTex.StoredPixels == null) return -1;
            var WidthScale  = (float)_MaskTexSource.Width  / Size.Width;
            var HeightScale = (float)_MaskTexSource.Height / Size.Height;
            return MathHelper.Clamp((int)(_MaskTexSource.Y + InDeltaY * HeightScale) * _MaskTex.Width + (int)(_MaskTexSource.X + InDeltaX * WidthScale), 0,_MaskTex.StoredPixels.Length-1);
        }
        /// <summary>
        /// Hit test relative to the clipped bounds. The control must belong to a form and the point
        /// must fall inside the visible part. With a stored mask, the mapped pixel must also have
        /// non-zero alpha, which gives shaped hit areas.
        /// </summary>
        protected virtual bool      CheckMouseHover(int InDeltaX, int InDeltaY) => this.Form != null && InDeltaX >= 0 && InDeltaY >= 0 && InDeltaX < ClippedBounds.Width && InDeltaY < ClippedBounds.Height && (_MaskTex == null || _MaskTex.StoredPixels == null || _MaskTex.StoredPixels[GetPixelIndex(InDeltaX, InDeltaY)].A > 0);
        protected virtual bool      ShouldRenderText() => Font != null && TextVisible && !string.IsNullOrEmpty(Text);
        /// <summary>
        /// Size is clamped first through GetClippedSize. When a Boundary is set, the position is
        /// clamped into it using the requested width and height. _AnchorInfo records the result
        /// even when nothing changes. Only a real change runs layout, refreshes hover and raises
        /// LocationChanged or SizeChanged for the parts that differ. Example: Boundary
        /// (0,0,300,200) and a request at (280,10) sized 50x20 moves X to 250.
        /// </summary>
        protected virtual void      SetBounds(Rectangle InBounds)
        {
            var ClippedSize = GetClippedSize(InBounds.Size);

            var X = InBounds.X;
            var Y = InBounds.Y;
            if (_Boundary.Width != 0 || _Boundary.Height != 0)
            {
                X = MathHelper.Clamp(InBounds.X, _Boundary.X, _Boundary.Right - InBounds.Width);
                Y = MathHelper.Clamp(InBounds.Y, _Boundary.Y, _Boundary.Bottom - InBounds.Height);
            }

            InBounds = new Rectangle(X, Y, ClippedSize.Width, ClippedSize.Height);
            _AnchorInfo = new Vector4(InBounds.X, InBounds.Y, InBounds.Width, InBounds.Height);
            if (_Bounds == InBounds) return;

            var OldBounds = _Bounds;
            _Bounds = InBounds;
            PerformLayout();
            this.Desktop?.UpdateHover(true);
            if(OldBounds.Location != _Bounds.Location) OnLocationChanged(EventArgs.Empty);
            if(OldBounds.Size != _Bounds.Size) OnSizeChanged(EventArgs.Empty);
        }
        #endregion

        #region Events
        /// <summary>
        /// When the pointer enters on a resize band, the ResizeState setter has already chosen the
        /// cursor, so the body cursor is not applied and MouseEnter is not raised.
        /// _HoverChangeCursor lets subclasses keep the current cursor.
        /// </summary>
        protected virtual void OnHover(MouseEventArgs InArgs) { if (_ResizeState != EResizeState.None) return; if (_HoverChangeCursor) Desktop.Graphics.Window.CursorType = CursorType; OnMouseEnter(EventArgs.Empty); }
        /// <summary>
        /// Clearing the resize state here leaves the cursor alone, because State is already Normal
        /// when this runs.
        /// </summary>
        protected virtual void OnUnHover(MouseEventArgs InArgs) { ResizeState = EResizeState.None; OnMouseLeave(EventArgs.Empty); }
        /// <summary>
        /// Makes the form active unless the form sets NoFocusReorder, then focuses the nearest
        /// focusable control walking up from this one, so pressing a child that cannot focus
        /// focuses its container. A press on a resize band then starts a resize, or else a
        /// draggable control starts a drag; both are nested State changes inside the outer State
        /// setter.
        /// </summary>
        protected virtual void OnPress(MouseEventArgs InArgs)
        {
            if (this.Form != null)
            {
                if (!this.Form.NoFocusReorder) this.Desktop.SetActiveForm_Internal(this.Form);
                var Current = this;
                while (!Current.CanFocus)
                    if ((Current = Current.Parent) == null) break;
                if(Current != null) this.Form.SetActiveControl(Current);
            }
            BringToFront();

            if (_ResizeState != EResizeState.None) State = EControlState.Resize;
            else if (Draggable) State = EControlState.Drag;
        }
        /// <summary>
        /// With FireParentClick set, the parent handles the whole click, double-click detection
        /// included. Otherwise Click is raised, and MouseClick too when there are mouse arguments.
        /// The desktop's timer decides whether this click completes a double click; a completed
        /// pair raises both double-click events and resets the timer.
        /// </summary>
        protected virtual void OnClick(MouseEventArgs InArgs)
        {
            if (FireParentClick) { _Parent?.OnClick(InArgs); return; }
            OnClick(EventArgs.Empty);
            if (InArgs != null) OnMouseClick(InArgs);
            if (_AllowDoubleClick)
            {
                if (!this.Desktop.IsDoubleClick(this)) this.Desktop.StartDoubleClickTimer(this, InArgs);
                else
                {
                    OnDoubleClick(EventArgs.Empty);
                    if (InArgs != null) OnMouseDoubleClick(InArgs);
                    this.Desktop.ResetDoubleClickTimer();
                }
            }
        }
        /// <summary>
        /// _ResizeSize adds up the raw pointer movement, and the clamped Size is then applied. For
        /// a left or top edge, the position moves by however much the size actually changed, so the
        /// opposite edge stays put. Example: width 200 and the left edge dragged 10 pixels left
        /// gives a target width of 210, and X then drops by 10. If MaximumSize held the width at
        /// 200, X would not move.
        /// </summary>
        protected virtual void OnResize(MouseEventArgs InArgs, int InDeltaX, int InDeltaY)
        {
            int AdjustWidth = _ResizeSize.Width;
            int AdjustHeight = _ResizeSize.Height;
            if ((_ResizeState & EResizeState.Right) != 0) AdjustWidth += InDeltaX;
            else if ((_ResizeState & EResizeState.Left) != 0) AdjustWidth -= InDeltaX;
            if ((_ResizeState & EResizeState.Bottom) != 0) AdjustHeight += InDeltaY;
            else if ((_ResizeState & EResizeState.Top) != 0) AdjustHeight -= InDeltaY;
            _ResizeSize = new Size(AdjustWidth, AdjustHeight);

            var OldSize = Size;
            Size = _ResizeSize;
            int AdjustX = Location.X;
            int AdjustY = Location.Y;
            if ((_ResizeState & EResizeState.Left) != 0) AdjustX += OldSize.Width - Width;
            if ((_ResizeState & EResizeState.Top) != 0) AdjustY += OldSize.Height - Height;
            Location = new Point(AdjustX, AdjustY);
            OnResize(EventArgs.Empty);
        }
        /// <summary>
        /// Seeds the accumulated size from the current size. When a resize ends, the control is
        /// pulled back into view.
        /// </summary>
        protected virtual void OnResizeStart(MouseEventArgs InArgs) { _ResizeSize = Size; OnResizeStart(EventArgs.Empty); }
        protected virtual void OnResizeEnd(MouseEventArgs InArgs) { KeepInBounds(); OnResizeEnd(EventArgs.Empty); }
        /// <summary>
        /// The first movement clears _IsDragClick, so the release no longer counts as a click.
        /// _DragLocation adds up the deltas and becomes the new Location, which SetBounds may clamp
        /// into Boundary.
        /// </summary>
        protected virtual void OnDrag(MouseEventArgs InArgs, int InDeltaX, int InDeltaY) { _IsDragClick = false; _DragLocation = _DragLocation.Offset(InDeltaX, InDeltaY); Location = _DragLocation; OnDrag(EventArgs.Empty); }
        protected virtual void OnDragStart(MouseEventArgs InArgs) { _IsDragClick = true; _DragLocation = Location; OnDragStart(EventArgs.Empty); }
        /// <summary>
        /// A drag that never moved skips KeepInBounds, since the control is still where it started.
        /// </summary>
        protected virtual void OnDragEnd(MouseEventArgs InArgs) { if (!_IsDragClick) KeepInBounds(); OnDragEnd(EventArgs.Empty); }

        /// <summary>
        /// Each raiser below only invokes its event, so an override that skips the base call
        /// suppresses that event.
        /// </summary>
        protected virtual void OnControlAdded(ControlEventArgs InArgs) => ControlAdded?.Invoke(this, InArgs);
        protected virtual void OnControlRemoved(ControlEventArgs InArgs) => ControlRemoved?.Invoke(this, InArgs);
        protected virtual void OnLayout(LayoutEventArgs InArgs) => Layout?.Invoke(this, InArgs);
        protected virtual void OnClick(EventArgs InArgs) => Click?.Invoke(this, InArgs);
        protected virtual void OnDoubleClick(EventArgs InArgs) => DoubleClick?.Invoke(this, InArgs);
        protected virtual void OnPreviewKeyDown(PreviewKeyDownEventArgs InArgs) => PreviewKeyDown?.Invoke(this, InArgs);
        protected virtual void OnKeyPress(KeyPressEventArgs InArgs) => KeyPress?.Invoke(this, InArgs);
        protected virtual void OnKeyDown(KeyEventArgs InArgs) => KeyDown?.Invoke(this, InArgs);
        protected virtual void OnKeyUp(KeyEventArgs InArgs) => KeyUp?.Invoke(this, InArgs);
        protected virtual void OnMouseMove(MouseEventArgs InArgs) => MouseMove?.Invoke(this, InArgs);
        protected virtual void OnMouseClick(MouseEventArgs InArgs) => MouseClick?.Invoke(this, InArgs);
        protected virtual void OnMouseDoubleClick(MouseEventArgs InArgs) => MouseDoubleClick?.Invoke(this, InArgs);
        protected virtual void OnMouseDown(MouseEventArgs InArgs) => MouseDown?.Invoke(this, InArgs);
        protected virtual void OnMouseUp(MouseEventArgs InArgs) => MouseUp?.Invoke(this, InArgs);
        protected virtual void OnMouseEnter(EventArgs InArgs) => MouseEnter?.Invoke(this, InArgs);
        protected virtual void OnMouseLeave(EventArgs InArgs) => MouseLeave?.Invoke(this, InArgs);
        protected virtual void OnResize(EventArgs InArgs) => Resize?.Invoke(this, InArgs);
        protected virtual void OnResizeStart(EventArgs InArgs) => ResizeStart?.Invoke(this, InArgs);
        protected virtual void OnResizeEnd(EventArgs InArgs) => ResizeEnd?.Invoke(this, InArgs);
        protected virtual void OnDrag(EventArgs InArgs) => Drag?.Invoke(this, InArgs);
        protected virtual void OnDragStart(EventArgs InArgs) => DragStart?.Invoke(this, InArgs);
        protected virtual void OnDragEnd(EventArgs InArgs) => DragEnd?.Invoke(this, InArgs);
        protected virtual void OnStateChanged(EventArgs InArgs) => StateChanged?.Invoke(this, InArgs);
        protected virtual void OnTextAlignChanged(EventArgs InArgs) => TextAlignChanged?.Invoke(this, InArgs);
        protected virtual void OnDockChanged(EventArgs InArgs) => DockChanged?.Invoke(this, InArgs);
        protected virtual void OnParentChanged(EventArgs InArgs) => ParentChanged?.Invoke(this, InArgs);
        protected virtual void OnCursorChanged(EventArgs InArgs) => CursorChanged?.Invoke(this, InArgs);
        protected virtual void OnFontChanged(EventArgs InArgs) => FontChanged?.Invoke(this, InArgs);
        protected virtual void OnInactiveBorderColorChanged(EventArgs InArgs) => InactiveBorderColorChanged?.Invoke(this, InArgs);
        protected virtual void OnActiveBorderColorChanged(EventArgs InArgs) => ActiveBorderColorChanged?.Invoke(this, InArgs);
        protected virtual void OnBackColorChanged(EventArgs InArgs) => BackColorChanged?.Invoke(this, InArgs);
        protected virtual void OnForeColorChanged(EventArgs InArgs) => ForeColorChanged?.Invoke(this, InArgs);
        protected virtual void OnBorderChanged(EventArgs InArgs) => BorderChanged?.Invoke(this, InArgs);
        protected virtual void OnPaddingChanged(EventArgs InArgs) => PaddingChanged?.Invoke(this, InArgs);
        protected virtual void OnLocationChanged(EventArgs InArgs) => LocationChanged?.Invoke(this, InArgs);
        protected virtual void OnSizeChanged(EventArgs InArgs) => SizeChanged?.Invoke(this, InArgs);
        protected virtual void OnTextChanged(EventArgs InArgs) => TextChanged?.Invoke(this, InArgs);
        protected virtual void OnTabIndexChanged(EventArgs InArgs) => TabIndexChanged?.Invoke(this, InArgs);
        protected virtual void OnTabStopChanged(EventArgs InArgs) => TabStopChanged?.Invoke(this, InArgs);
        /// <summary>
        /// Drops focus when this control's own flag turns off, then raises EnabledChanged. Each
        /// child is told next and re-raises only if its own flag is on, because only then does its
        /// effective Enabled follow the parent. The notification recurses through the subtree.
        /// </summary>
        protected virtual void OnEnabledChanged(EventArgs InArgs)
        {
            if (!_Enabled && Focused && this.Form != null) this.Form.SetActiveControl(null);
            EnabledChanged?.Invoke(this, InArgs);
            for (var I = 0; I < Controls.Count; I++)
                Controls[I].OnParentEnabledChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Same pattern as OnEnabledChanged, for visibility.
        /// </summary>
        protected virtual void OnVisibleChanged(EventArgs InArgs)
        {
            if (!_Visible && Focused && this.Form != null) this.Form.SetActiveControl(null);
            VisibleChanged?.Invoke(this, InArgs);
            for (var I = 0; I < Controls.Count; I++)
                Controls[I].OnParentVisibleChanged(EventArgs.Empty);
        }
        protected virtual void OnParentEnabledChanged(EventArgs InArgs) { if (_Enabled) OnEnabledChanged(InArgs); }
        protected virtual void OnParentVisibleChanged(EventArgs InArgs) { if (_Visible) OnVisibleChanged(InArgs); }
        #endregion
        #endregion
        /// <summary>
        /// Control defaults come before style, so the setters called in SetupStyle find fields such
        /// as _Visible and _State already set.
        /// </summary>
        private void Setup()
        {
            SetupControl();
            SetupStyle();
        }
    }
}
