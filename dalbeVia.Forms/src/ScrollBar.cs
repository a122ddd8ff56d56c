/*
 * Scroll bar built from a draggable thumb button, a back track HoldButton and two arrow buttons,
 * laid out along Orientation. UpdateSizes sizes the thumb from LargeChange's share of the range
 * and sets _BackSize, the distance the thumb can travel. Thumb_DragEnd maps Value to a thumb
 * position, and Thumb_Drag maps a thumb position back to Value. The _IsInputChange flag marks
 * user-driven changes. When it is set, the Value setter shows the value tip and raises Scroll
 * instead of moving the thumb. When it is clear, the setter snaps the thumb to the new Value.
 */
#region Using directives

using System;

using dalbeVia.Core;
using dalbeVia.Forms.Misc;
using dalbeVia.Graphics;

#endregion

namespace dalbeVia.Forms
{
	public class ScrollBar : ValueMinMaxControl
	{
		/// <summary>
		/// The maximum size of the ArrowButtons
		/// </summary>
		protected const int MAX_ARROW_SIZE = 17;

		/// <summary>
		/// The minimum size of the Thumb
		/// </summary>
		protected const int MIN_THUMB_SIZE = 12;

		/// <summary>
		/// Created only while ShowValue is true; otherwise null.
		/// </summary>
		private ToolTip      _ValueTip;

		private Button       _Thumb;
		private HoldButton   _BackButton;

		private ArrowButton  _ArrowMinus;
		private ArrowButton  _ArrowPlus;

		private EOrientation _Orientation;
		private Color        _ControlsColor;
		private Color        _ControlsHoverColor;
		private Color        _ControlsPressColor;
		private Color        _ArrowColor;

		/// <summary>
		/// Track length between the arrows, the largest size the thumb can have.
		/// </summary>
		private int          _MaxThumbSize;
		/// <summary>
		/// Track length minus thumb length, the distance the thumb can travel.
		/// </summary>
		private int          _BackSize;
		private int          _ArrowSize;
		private int          _SmallChange;
		private int          _LargeChange;
		/// <summary>
		/// Zero or less selects automatic sizing from LargeChange.
		/// </summary>
		private int          _ThumbSize;

		/// <summary>
		/// Set just before a user-driven change to Value and cleared by the Value setter or by
		/// Thumb_StateChanged.
		/// </summary>
		private bool         _IsInputChange;
		/// <summary>
		/// Paging direction chosen on the initial back-track click and kept while the click
		/// repeats.
		/// </summary>
		private bool         _IsMinus;

		private bool         _ShowArrows;
		private bool         _ShowValue;

		public event EventHandler<ScrollEventArgs> Scroll;

		#region Properties

		public sealed override string Text
		{
			set
			{
				// Prohibit the use of text
				throw new InvalidOperationException();
			}
		}

		public override int Value
		{
			set
			{
				base.Value = value;

				if (!_IsInputChange)
				{
					// A programmatic change moves the thumb to match the new Value.
					Thumb_DragEnd(this, EventArgs.Empty);
				}
				else
				{
					// For a user change the thumb is already where the user put it, so only the
					// tip and Scroll are raised.
					ShowValueTip(Value);

					_IsInputChange = false;
				}
			}
		}

		public EOrientation Orientation
		{
			get { return _Orientation; }
			set { SetOrientation(value); }
		}

		public Color ControlsColor
		{
			get { return _ControlsColor; }
			set { SetControlsColor(value); }
		}

		public Color ControlsHoverColor
		{
			get { return _ControlsHoverColor; }
			set { SetControlsHoverColor(value); }
		}

		public Color ControlsPressColor
		{
			get { return _ControlsPressColor; }
			set { SetControlsPressColor(value); }
		}

		public Color ArrowColor
		{
			get { return _ArrowColor; }
			set { SetArrowColor(value); }
		}

		public int SmallChange
		{
			// Capped by LargeChange, e.g. SmallChange 5 with LargeChange 3 reads as 3.
			get { return Math.Min(_SmallChange, _LargeChange); }
			set { SetSmallChange(value); }
		}

		public int LargeChange
		{
			// Capped by the number of values, e.g. range 0 to 100 has 101 values, so LargeChange
			// 200 reads as 101.
			get { return Math.Min(_LargeChange, Maximum - Minimum + 1); }
			set { SetLargeChange(value); }
		}

		public int ThumbSize
		{
			get { return _ThumbSize; }
			set { SetThumbSize(value); }
		}

		public bool ShowArrows
		{
			get { return _ShowArrows; }
			set { SetShowArrows(value); }
		}

		public bool ShowValue
		{
			get { return _ShowValue; }
			set { SetShowValue(value); }
		}

		public bool JumpToCursor { get; set; }

		#endregion

		protected override void SetupControl()
		{
			// Children are created before base setup so handlers and layout reached from it find
			// them.
			_BackButton  = new HoldButton() { CanFocus = false };
			_Thumb       = new Button()     { Draggable = true, CanFocus = false };

			_ArrowMinus  = new ArrowButton();
			_ArrowPlus   = new ArrowButton();

			base.SetupControl();

			// Handlers are attached before Maximum is set below, so that assignment already
			// triggers UpdateSizes.
			BackColorChanged += new EventHandler(Internal_BackColorChanged);

			MinimumChanged   += new EventHandler(Internal_MinMaxChanged);
			MaximumChanged   += new EventHandler(Internal_MinMaxChanged);

			_BackButton.Click    += new EventHandler(BackButton_Click);

			_Thumb.StateChanged  += new EventHandler(Thumb_StateChanged);
			_Thumb.Drag          += new EventHandler(Thumb_Drag);
			_Thumb.DragEnd       += new EventHandler(Thumb_DragEnd);

			_ArrowMinus.Click    += new EventHandler(Arrow_Click);
			_ArrowPlus.Click     += new EventHandler(Arrow_Click);
			
			Controls.Add(_BackButton);
			Controls.Add(_Thumb);
			Controls.Add(_ArrowMinus);
			Controls.Add(_ArrowPlus);

			Maximum         = 100;
			SmallChange     = 1;
			LargeChange     = 10;
			TabStop         = true;

			// Fields are set directly, bypassing setters that would run UpdateSizes; the
			// Orientation assignment then lays everything out.
			_ShowArrows     = true;
			_ShowValue      = false;
			_ArrowSize      = MAX_ARROW_SIZE;
			Orientation     = EOrientation.Vertical;
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();

			BackColor           = Color.FromArgb(0x1E, 0x1E, 0x1E);
			ControlsColor       = Color.FromArgb(0x3E, 0x3E, 0x42);
			ControlsHoverColor  = Color.FromArgb(0x60, 0x60, 0x60);
			ControlsPressColor  = Color.FromArgb(0x80, 0x80, 0x80);
			ArrowColor          = Color.CornflowerBlue;

			_Thumb.BorderStyle  = EBorderStyle.None;
			_Thumb.Border       = Padding.Empty;
		}

		protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs Args)
		{
			if (Orientation == EOrientation.Vertical)
			{
				// Up and Left step toward Minimum, Down and Right toward Maximum, by SmallChange.
				if (Args.Key == EInput.KeyUp) Arrow_Click(_ArrowMinus, EventArgs.Empty);
				else if (Args.Key == EInput.KeyDown) Arrow_Click(_ArrowPlus, EventArgs.Empty);
			}
			else if (Orientation == EOrientation.Horizontal)
			{
				if (Args.Key == EInput.KeyLeft) Arrow_Click(_ArrowMinus, EventArgs.Empty);
				else if (Args.Key == EInput.KeyRight) Arrow_Click(_ArrowPlus, EventArgs.Empty);
			}

			base.Graphics_PreviewKeyDown(Args);
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

			UpdateSizes();
		}

		protected virtual void UpdateSizes()
		{
			// Example: range 0 to 100 with LargeChange 10 gives 10/101, about 0.099, so a
			// 200-pixel track gets a 19-pixel thumb; the MIN_THUMB_SIZE floor of 12 applies below
			// that.
			float mul = ((Maximum - Minimum + 1) != 0) ? LargeChange / (float)(Maximum - Minimum + 1) : 1;

			if (Orientation == EOrientation.Horizontal)
			{
				UpdateHorizontalSizes(mul);
			}
			else
			{
				UpdateVerticalSizes(mul);
			}
		}

		protected virtual void UpdateHorizontalSizes(float ThumbSizeMultiplier)
		{
			_MaxThumbSize        = ContentRectangle.Width - _ArrowSize * 2;

			// A positive ThumbSize overrides the proportional size.
			_Thumb.Size          = new Size((ThumbSize <= 0) ? Math.Max((int)(_MaxThumbSize * ThumbSizeMultiplier), MIN_THUMB_SIZE) : ThumbSize, ContentRectangle.Height);
			// Boundary confines dragging to the track between the arrows.
			_Thumb.Boundary      = new Rectangle(Padding.Left + _ArrowSize, Padding.Top, _MaxThumbSize, _Thumb.Height);
			// The thumb is hidden when it would fill the whole track.
			_Thumb.Visible       = (_Thumb.Width < _MaxThumbSize);
			_BackSize            = _MaxThumbSize - _Thumb.Size.Width;

			_BackButton.Size     = new Size(_MaxThumbSize, ContentRectangle.Height);
			_BackButton.Location = new Point(_ArrowSize, Padding.Top);

			// The thumb is repositioned from Value after the travel distance changes.
			Thumb_DragEnd(this, EventArgs.Empty);

			_ArrowMinus.Size     = 
			_ArrowPlus.Size      = new Size(_ArrowSize, ContentRectangle.Height);

			_ArrowMinus.Location = new Point(Padding.Left, Padding.Top);
			_ArrowPlus.Location  = new Point(Padding.Left + ContentRectangle.Width - _ArrowSize, Padding.Top);
		}

		protected virtual void UpdateVerticalSizes(float ThumbSizeMultiplier)
		{
			_MaxThumbSize        = ContentRectangle.Height - _ArrowSize * 2;

			// Vertical counterpart of the horizontal layout, with width and height swapped.
			_Thumb.Size          = new Size(ContentRectangle.Width, (ThumbSize <= 0) ? Math.Max((int)(_MaxThumbSize * ThumbSizeMultiplier), MIN_THUMB_SIZE) : ThumbSize);
			_Thumb.Boundary      = new Rectangle(Padding.Left, Padding.Top + _ArrowSize, _Thumb.Width, _MaxThumbSize);
			_Thumb.Visible       = (_Thumb.Height < _MaxThumbSize);
			_BackSize            = _MaxThumbSize - _Thumb.Size.Height;

			_BackButton.Size     = new Size(ContentRectangle.Width, _MaxThumbSize);
			_BackButton.Location = new Point(Padding.Left, _ArrowSize);

			Thumb_DragEnd(this, EventArgs.Empty);

			_ArrowMinus.Size     =
			_ArrowPlus.Size      = new Size(ContentRectangle.Width, _ArrowSize);

			_ArrowMinus.Location = new Point(Padding.Left, Padding.Top);
			_ArrowPlus.Location  = new Point(Padding.Left, Padding.Top + ContentRectangle.Height - _ArrowSize);
		}

		protected void SetOrientation(EOrientation NewOrientation)
		{
			if (_Orientation == NewOrientation) return;

			_Orientation = NewOrientation;

			// Layout is redone before the arrows are rotated to the new axis.
			UpdateSizes();

			if (Orientation == EOrientation.Horizontal)
			{
				// Arrow images are rotated to point outward: left and right when horizontal, up
				// and down when vertical.
				_ArrowMinus.ImageRotation = MathHelper.DegreesToRadians(270.0f);
				_ArrowPlus.ImageRotation  = MathHelper.DegreesToRadians(90.0f);
			}
			else 
			{
				_ArrowMinus.ImageRotation = 0;
				_ArrowPlus.ImageRotation  = MathHelper.DegreesToRadians(180.0f);
			}
		}

		protected void SetControlsColor(Color NewControlsColor)
		{
			if (_ControlsColor == NewControlsColor) return;

			_ControlsColor = NewControlsColor;

			// Both arrows and the thumb share the base, hover and press colours.
			_ArrowMinus.BackColor = 
			_ArrowPlus.BackColor  = 
			_Thumb.BackColor      = _ControlsColor;
		}

		protected void SetControlsHoverColor(Color NewControlsHoverColor)
		{
			if (_ControlsHoverColor == NewControlsHoverColor) return;

			_ControlsHoverColor = NewControlsHoverColor;

			_ArrowMinus.BackHoverColor = 
			_ArrowPlus.BackHoverColor  = 
			_Thumb.BackHoverColor      = _ControlsHoverColor;
		}

		protected void SetControlsPressColor(Color NewControlsPressColor)
		{
			if (_ControlsPressColor == NewControlsPressColor) return;

			_ControlsPressColor = NewControlsPressColor;

			_ArrowMinus.BackPressColor = 
			_ArrowPlus.BackPressColor  = 
			_Thumb.BackPressColor      = _ControlsPressColor;
		}

		protected void SetArrowColor(Color NewArrowColor)
		{
			if (_ArrowColor == NewArrowColor) return;

			_ArrowColor = NewArrowColor;

			_ArrowMinus.ImageColor = 
			_ArrowPlus.ImageColor  = _ArrowColor;
		}

		protected void SetSmallChange(int NewSmallChange)
		{
			// Negative steps throw; no layout is needed because the thumb size depends only on
			// LargeChange.
			if (NewSmallChange < 0) throw new ArgumentOutOfRangeException("NewSmallChange", LESS_THAN_ZERO);
			if (_SmallChange == NewSmallChange) return;

			_SmallChange = NewSmallChange;
		}

		protected void SetLargeChange(int NewLargeChange)
		{
			if (NewLargeChange < 0) throw new ArgumentOutOfRangeException("NewLargeChange", LESS_THAN_ZERO);
			if (_LargeChange == NewLargeChange) return;

			_LargeChange = NewLargeChange;

			// The thumb size and travel depend on LargeChange, so layout is redone.
			UpdateSizes();
		}

		protected void SetThumbSize(int NewThumbSize)
		{
			if (_ThumbSize == NewThumbSize) return;

			_ThumbSize = NewThumbSize;

			UpdateSizes();
		}

		protected void SetShowArrows(bool NewShowArrows)
		{
			if (_ShowArrows == NewShowArrows) return;

			_ShowArrows           = NewShowArrows;
			_ArrowMinus.Visible   =
			_ArrowPlus.Visible    = _ShowArrows;
			// Hidden arrows take zero space, so the track and thumb span the whole length.
			_ArrowSize            = _ShowArrows ? MAX_ARROW_SIZE : 0;

			UpdateSizes();
		}

		protected void SetShowValue(bool NewShowValue)
		{
			if (_ShowValue == NewShowValue) return;

			_ShowValue  = NewShowValue;
			// A new tip is created each time ShowValue is turned on.
			_ValueTip   = _ShowValue ? new ToolTip() : null;
		}

		/// <param name="Change">
		/// if Change < 0: Change Thumb Location to Minus; 
		/// if > 0: to Plus
		/// </param>
		protected virtual void ChangeThumbLocation(int Change)
		{
			// The upper bound is the first value of the last page, unless Value already lies
			// beyond it. Example: range 0 to 100 with LargeChange 10: 85 + 10 stops at 91, while
			// 95 + 1 stays at 95.
			Value = MathHelper.Clamp(Value + Change, Minimum, Math.Max(Value, Maximum - LargeChange + 1));

			// The thumb is snapped explicitly because a user change skips the snap in the Value
			// setter.
			Thumb_DragEnd(this, EventArgs.Empty);
		}

		protected virtual void ShowValueTip(int Value)
		{
			// Scroll is raised only for user-driven changes; the tip shows for every call while
			// ShowValue is on, with a duration argument of 1000.
			ScrollEventArgs args = new ScrollEventArgs(Orientation, EScrollEventType.First, Value, Value)
			{ ValueText = Value.ToString() };
			
			if (_IsInputChange) OnScroll(args);

			_ValueTip?.Show(args.ValueText, this, 1000);
		}

		protected virtual void OnScroll(ScrollEventArgs Args)
		{
			Scroll?.Invoke(this, Args);
		}

		protected virtual void Internal_BackColorChanged(object Sender, EventArgs Args)
		{
			// Every state uses the bar's BackColor, so the track does not light up on hover or
			// press.
			_BackButton.BackPressColor = 
			_BackButton.BackHoverColor =
			_BackButton.BackColor      = BackColor;
		}

		protected virtual void Internal_MinMaxChanged(object Sender, EventArgs Args)
		{
			// A new range changes the thumb's share, so layout is redone.
			UpdateSizes();
		}

		protected virtual void Thumb_StateChanged(object Sender, EventArgs Args)
		{
			if (_Thumb.State != EControlState.Drag) return;

			// When a drag starts, the tip and Scroll are raised for the current value, and the
			// flag is cleared again.
			_IsInputChange = true;

			ShowValueTip(Value);

			_IsInputChange = false;
		}

		protected virtual void Thumb_Drag(object Sender, EventArgs Args)
		{
			// Inverse of Thumb_DragEnd: an offset of 90 along a travel of 181 with range 0 to 100
			// and LargeChange 10 gives round(90/181 × 91) = 45.
			int value = (int)Math.Round((((Orientation == EOrientation.Horizontal) ? _Thumb.Location.X - Padding.Left : 
																					 _Thumb.Location.Y - Padding.Top) - (float)_ArrowSize) / 
										  _BackSize * (Maximum - Minimum - LargeChange + 1)) + Minimum;

			// The flag keeps the Value setter from snapping the thumb away from the cursor.
			_IsInputChange = true;

			Value = MathHelper.Clamp(value, Minimum, Maximum);
		}

		protected virtual void Thumb_DragEnd(object Sender, EventArgs Args)
		{
			// Full travel maps to Maximum - LargeChange + 1, e.g. 91 for range 0 to 100 with
			// LargeChange 10. Value 91 on a 181-pixel travel with 17-pixel arrows puts the thumb
			// at 198.
			int loc = _ArrowSize + (int)Math.Round((Value - (float)Minimum) / (Maximum - Minimum - LargeChange + 1) * _BackSize);

			if (Orientation == EOrientation.Horizontal)
			{
				_Thumb.Location = new Point(Padding.Left + loc, Padding.Top);
			}
			else if (Orientation == EOrientation.Vertical)
			{
				_Thumb.Location = new Point(Padding.Left, Padding.Top + loc);
			}
		}

		protected virtual void BackButton_Click(object Sender, EventArgs Args)
		{
			// Prevent click when the thumb is hidden
			if (!_Thumb.Visible) return;

			// The cursor position is converted into coordinates relative to the clipped client
			// area.
			Point mouseLoc = new Point(Desktop.CurrentMouseArgs.Location.X - ClippedClientRectangle.X, Desktop.CurrentMouseArgs.Y - ClippedClientRectangle.Y);

			if (JumpToCursor)
			{
				if (Orientation == EOrientation.Vertical)
					_Thumb.Location = new Point(Padding.Left, mouseLoc.Y - _Thumb.Height / 2);
				else if (Orientation == EOrientation.Horizontal)
					_Thumb.Location = new Point(mouseLoc.X - _Thumb.Width / 2, Padding.Top);

				_Thumb.State = EControlState.Press;

				Thumb_Drag(this, EventArgs.Empty);

				_Thumb.State = EControlState.Drag;
			}
			else
			{
				// Prevent click when cursor is on the thumb
				if (_Thumb.Bounds.Contains(mouseLoc)) return;

				// Если точка лежит над или левее ползунка - движемся в минус
				bool isAboveOrLeft = (Orientation == EOrientation.Vertical) ? 
										(mouseLoc.Y < _Thumb.Location.Y) : 
										(mouseLoc.X < _Thumb.Location.X);

				// Изменение мыши с пресса на драг не должно менять знак изменения,
				// т.к. пользователь может отвести мышь, например, ниже ползунка и
				// ожидать, что ползунок будет двигаться к знакам плюс (стремиться
				// вниз), но в этом случае, если еще применимо, ползунок должен стремиться
				// вверх к знакам минус. Это лишние движения мыши.
				if (_BackButton.IsUserClick) _IsMinus = isAboveOrLeft;
				else if (isAboveOrLeft != _IsMinus) return;

				// Each click, whether the first or a repeat, pages by LargeChange in the chosen
				// direction.
				_IsInputChange = true;

				ChangeThumbLocation(_IsMinus ? -LargeChange : LargeChange);
			}

			return;
		}

		protected virtual void Arrow_Click(object Sender, EventArgs Args)
		{
			_IsInputChange = true;

			// The arrows and the keys step by SmallChange through the same clamping as paging.
			ChangeThumbLocation((Sender == _ArrowMinus) ? -SmallChange : SmallChange);
		}
	}
}
