/*
 * The strip at the top of a FormDecoration that shows the parent's text, hosts the
 * maximize/restore and close buttons, and lets the user drag the window or resize it from its top
 * edge. Its Bounds, ClientSize and ContentSize cannot be set from outside; FormDecoration places
 * it through SetBounds_Internal. Dragging and resizing change the parent decoration's size and
 * location. A double-click or the maximize button toggles between Normal and Maximized, and the
 * close button calls Form.Close. UpdateBar re-syncs layout, icons and colours with the form and
 * parent.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Forms
{
	public sealed class Titlebar : Control
	{
		#region Constants

		/// <summary>
		/// Bar heights in Normal and Maximized state; both buttons are NORMAL_HEIGHT - 11 = 20
		/// pixels tall.
		/// </summary>
		public const Int32 NORMAL_HEIGHT = 31;
		public const Int32 MAXIMIZED_HEIGHT = 23;

		private static readonly Color MinMaxHoverColor = Color.FromArgb(54, 101, 179);
		private static readonly Color MinMaxPressColor = Color.FromArgb(61, 96, 153);

		private static readonly Color CloseNormalColor = Color.FromArgb(199, 80, 80);
		private static readonly Color CloseHoverColor = Color.FromArgb(224, 67, 67);
		private static readonly Color ClosePressColor = Color.FromArgb(153, 61, 61);

		#endregion
		#region Properties

		public override Rectangle Bounds
		{
			set => throw new InvalidOperationException();
		}

		public override Size ClientSize
		{
			set => throw new InvalidOperationException();
		}

		public override Size ContentSize
		{
			set => throw new InvalidOperationException();
		}

		/// <summary>
		/// Follows the parent, so the top edge can resize the window only when the Sizable style is
		/// used in Normal state.
		/// </summary>
		public override Boolean Sizable => Parent != null && Parent.Sizable;
		public Button MaximizeButton { get; private set; }
		public Button CloseButton { get; private set; }

		#endregion
		#region Methods

		internal void UpdateBar()
		{
			if (Form == null || Parent == null)
			{
				return;
			}

			// In Normal state a 1-pixel top padding pushes the buttons, which sit at
			// ContentRectangle.Top, one pixel down.
			Padding = Form.FormState != EFormState.Maximized ? new Padding(0, 1, 0, 0) : Padding.Empty;
			// Example: with a content width of 400, the 44-wide close button sits at X 356 and the
			// 26-wide maximize button at 356 - 26 - 1 = 329, one pixel to its left.
			CloseButton.Location = new Point(ContentRectangle.Width - CloseButton.Size.Width, ContentRectangle.Top);
			MaximizeButton.Location = new Point(CloseButton.Location.X - MaximizeButton.Size.Width - 1, ContentRectangle.Top);

			MaximizeButton.ImageSource = Form.FormState == EFormState.Normal ? dalbeVia.Forms.Desktop.MaximizeSource : dalbeVia.Forms.Desktop.RestoreSource;
			MaximizeButton.Enabled = Form.MaximizeBox;

			// Takes the parent's border colour, so the active and inactive border colours also
			// show on the bar.
			BackColor = MaximizeButton.BackColor = Parent.BorderColor;
			ForeColor = MaximizeButton.ImageColor = Form.ForeColor;
			Text = Parent.Text;
		}

		#endregion
		#region Implementation

		protected override void SetupControl()
		{
			base.SetupControl();
			_ClickButtons = EInput.MouseLButton;

			Draggable = true;
			CanFocus = false;
			TextWordBreak = false;

			// A double-click on the bar toggles the window state just like the maximize button.
			MouseDoubleClick += MaximizeButton_Click;

			MaximizeButton = new Button()
			{
				Anchor = EAnchorStyles.Top | EAnchorStyles.Right,
				BorderStyle = EBorderStyle.None,
				Size = new Size(26, NORMAL_HEIGHT - 11),
				Padding = Padding.Empty,
				BackHoverColor = MinMaxHoverColor,
				BackPressColor = MinMaxPressColor,
				TabStop = false,
				CanFocus = false
			};

			MaximizeButton.Click += MaximizeButton_Click;

			CloseButton = new Button()
			{
				Anchor = EAnchorStyles.Top | EAnchorStyles.Right,
				BorderStyle = EBorderStyle.None,
				Size = new Size(44, NORMAL_HEIGHT - 11),
				Padding = Padding.Empty,
				BackColor = CloseNormalColor,
				BackHoverColor = CloseHoverColor,
				BackPressColor = ClosePressColor,
				TabStop = false,
				CanFocus = false
			};

			CloseButton.Click += CloseButton_Click;
			
			Controls.Add(MaximizeButton);
			Controls.Add(CloseButton);
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();
			TextAlign = EContentAlignment.MiddleCenter;
			// Only an 8-pixel band along the top edge resizes; the other edges belong to the
			// decoration.
			ResizeArea = new Padding(0, 8, 0, 0);
		}

		/// <summary>
		/// Shifts the parent by the offset GetKeepInBoundsDelta returns for the viewport, so the
		/// whole window moves with the bar.
		/// </summary>
		protected override void KeepInBounds()
		{
			if (Desktop == null)
			{
				return;
			}

			Point delta = GetKeepInBoundsDelta(Desktop.Graphics.State.ViewportRectangle);
			Parent.Bounds = new Rectangle(Parent.Bounds.X + delta.X, Parent.Bounds.Y + delta.Y, Parent.Bounds.Width, Parent.Bounds.Height);
		}

		protected override void UpdateDesktop(Desktop InDesktop)
		{
			base.UpdateDesktop(InDesktop);
			if (InDesktop == null)
			{
				return;
			}

			// Both buttons draw from the desktop's shared texture; the maximize icon starts in its
			// Normal-state form.
			MaximizeButton.Image = CloseButton.Image = InDesktop.DesktopTex;
			MaximizeButton.ImageSource = dalbeVia.Forms.Desktop.MaximizeSource;
			CloseButton.ImageSource = dalbeVia.Forms.Desktop.CloseSource;
		}

		protected override void OnResizeStart(MouseEventArgs InArgs)
		{
			if (Parent != null)
			{
				// Starting size from which OnResize accumulates the deltas.
				_ResizeSize = Parent.Size;
			}
		}

		/// <summary>
		/// Each call adds the delta to the size stored by the previous call; dragging the left or
		/// top edge subtracts it instead. The position is then corrected by the size change the
		/// parent actually applied, so the opposite edge stays put. Example: width 300 and a
		/// left-edge delta of -20 request 320; if 320 is applied, X moves by 300 - 320 = -20.
		/// </summary>
		protected override void OnResize(MouseEventArgs InArgs, Int32 InDeltaX, Int32 InDeltaY)
		{
			if (Parent == null)
			{
				return;
			}

			Int32 newWidth = _ResizeSize.Width;
			Int32 newHeight = _ResizeSize.Height;

			if ((ResizeState & EResizeState.Right) != 0)
			{
				newWidth += InDeltaX;
			}
			else if ((ResizeState & EResizeState.Left) != 0)
			{
				newWidth -= InDeltaX;
			}

			if ((ResizeState & EResizeState.Bottom) != 0)
			{
				newHeight += InDeltaY;
			}
			else if ((ResizeState & EResizeState.Top) != 0)
			{
				newHeight -= InDeltaY;
			}

			_ResizeSize = new Size(newWidth, newHeight);

			Size oldSize = Parent.Size;
			Parent.Size = _ResizeSize;

			Int32 newX = Parent.Location.X;
			Int32 newY = Parent.Location.Y;

			if ((ResizeState & EResizeState.Left) != 0)
			{
				newX += oldSize.Width - Parent.Width;
			}

			if ((ResizeState & EResizeState.Top) != 0)
			{
				newY += oldSize.Height - Parent.Height;
			}

			Parent.Location = new Point(newX, newY);
		}

		protected override void OnDrag(MouseEventArgs Args, Int32 DeltaX, Int32 DeltaY)
		{
			if (Form == null || Parent == null)
			{
				return;
			}

			_IsDragClick = false;

			// Dragging a maximized window first restores it, then centres it horizontally under
			// the cursor at the top. Example: cursor X 500 and a restored width of 400 give X 300,
			// which the drag delta then offsets.
			if (Form.FormState == EFormState.Maximized)
			{
				Form.FormState = EFormState.Normal;
				_DragLocation = Parent.Location = new Point(Args.X - Parent.Bounds.Width / 2, 0);
				MaximizeButton.ImageSource = dalbeVia.Forms.Desktop.MaximizeSource;
			}

			_DragLocation = _DragLocation.Offset(DeltaX, DeltaY);
			Parent.Location = _DragLocation;
		}

		protected override void OnDragStart(MouseEventArgs Args)
		{
			_IsDragClick = true;

			if (Parent != null)
			{
				// Drag origin that OnDrag offsets on each move.
				_DragLocation = Parent.Location;
			}

			OnDragStart(EventArgs.Empty);
		}

		#endregion
		#region Events

		private void MaximizeButton_Click(Object InSender, EventArgs InArgs)
		{
			// Also guards the double-click path, so a disabled MaximizeBox blocks both ways of
			// toggling.
			if (Form == null || !Form.MaximizeBox)
			{
				return;
			}

			Form.FormState = Form.FormState == EFormState.Normal ? EFormState.Maximized : EFormState.Normal;
		}

		private void CloseButton_Click(Object InSender, EventArgs InArgs)
		{
			Form?.Close();
		}

		#endregion
	}
}
