/*
 * Wraps a Form as its child and surrounds it with a flat, resizable border and a Titlebar across
 * the top. UpdateRectangles lays out the bar above the form. In Normal state it uses a taller bar
 * with side and bottom borders; when maximized it uses a shorter bar and no border. Form forwards
 * most bounds, input and tick calls here, and activation changes refresh the title bar.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Forms
{
	public class FormDecoration : Control
	{
		#region Constants

		/// <summary>
		/// Width of the left, right and bottom borders and of the grab area used for resizing.
		/// </summary>
		public const Byte DEFAULT_BORDER_WIDTH = 8;

		#endregion
		#region Fields

		/// <summary>
		/// Created in SetupControl; UpdateRectangles does nothing until it exists.
		/// </summary>
		private Titlebar _Titlebar;

		#endregion
		#region Initializers

		public FormDecoration(Form InForm)
		{
			if (InForm == null)
			{
				throw new ArgumentNullException(nameof(InForm));
			}

			Form = InForm;
			Location = InForm.Location;

			// UpdateForm runs last, so the desktop taken from the form reaches every child,
			// including the form and the title bar.
			Controls.Add(Form);

			UpdateForm();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Resizing is allowed only for the Sizable style and only in Normal state.
		/// </summary>
		public override Boolean Sizable => Form.FormBorderStyle == EFormBorderStyle.Sizable && Form.FormState == EFormState.Normal;
		public override Boolean CanFocus => false;

		/// <summary>
		/// The top extent is the title bar height, because the frame itself has no top border.
		/// </summary>
		public Padding DecorationBorder => new Padding(Border.Left, _Titlebar.Height, Border.Right, Border.Bottom);

		#endregion
		#region Methods

		/// <summary>
		/// Example: in Normal state with ActualBorder matching Border (8, 0, 8, 8) and a 31-pixel
		/// bar, the rectangle grows by 16 horizontally and 39 vertically.
		/// </summary>
		public Rectangle AdjustBounds(Rectangle InBounds)
		{
			return InBounds.Increase(ActualBorder.Horizontal, ActualBorder.Vertical + _Titlebar.Height);
		}

		#endregion
		#region Implementation

		/// <summary>
		/// A viewport resize simply relayouts the bar and the form.
		/// </summary>
		protected override void Graphics_Resize() => PerformLayout();

		protected override void SetupControl()
		{
			base.SetupControl();
			BackColor = Color.Transparent;

			_Titlebar = new Titlebar();
			Controls.Add(_Titlebar);
		}

		protected override void SetupStyle()
		{
			BorderStyle = EBorderStyle.Flat;
			ResizeArea = new Padding(DEFAULT_BORDER_WIDTH);
		}

		protected override void Activate()
		{
			base.Activate();
			_Titlebar.UpdateBar();
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			_Titlebar.UpdateBar();
		}

		/// <summary>
		/// The title bar moves this whole decoration back into the viewport.
		/// </summary>
		protected override void KeepInBounds() => _Titlebar.KeepInBounds_Internal();

		protected override void UpdateForm()
		{
			UpdateDesktop(Form.Desktop);
			UpdateChildren();
		}

		protected override void UpdateRectangles()
		{
			base.UpdateRectangles();

			if (Form == null || _Titlebar == null)
			{
				return;
			}

			// Example: a Normal decoration with a 400×339 client area gets the bar at (0, 0, 400,
			// 31) and the form at (0, 31, 400, 308).
			Int32 titlebarHeight = Form.FormState != EFormState.Maximized ? Titlebar.NORMAL_HEIGHT : Titlebar.MAXIMIZED_HEIGHT;
			Border = Form.FormState != EFormState.Maximized ? new Padding(DEFAULT_BORDER_WIDTH, 0, DEFAULT_BORDER_WIDTH, DEFAULT_BORDER_WIDTH) : Padding.Empty;

			Form.SetBounds_Internal(new Rectangle(0, titlebarHeight, ClientRectangle.Width, ClientRectangle.Height - _Titlebar.Height));
			_Titlebar.SetBounds_Internal(new Rectangle(0, 0, ClientRectangle.Width, titlebarHeight));

			// Refreshes button positions, icons and colours for the current state.
			_Titlebar.UpdateBar();
		}

		#endregion
	}
}
