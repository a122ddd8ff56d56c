/*
 * Edits a decimal number between Minimum and Maximum as text, with two stacked arrow buttons at
 * the right edge. Typed text is parsed and committed only by UpdateValue, which runs on Return,
 * when focus leaves, and before each arrow or wheel step. SetValue is the single route that
 * clamps: it passes the clamped number to the Value setter, which throws on out-of-range input,
 * and then reformats Text with DecimalPlaces digits.
 */
#region Using directives

using System;

using dalbeVia.Core;
using dalbeVia.Forms.Misc;

#endregion

namespace dalbeVia.Forms
{
	public class NumericUpDown : TextBox
	{
		/// <summary>
		/// Width in pixels of the arrow column, which is also removed from the content rectangle.
		/// </summary>
		private const int ARROW_SIZE = 17;

		private ArrowButton _ArrowPlus;
		private ArrowButton _ArrowMinus;

		private decimal     _Minimum;
		private decimal     _Maximum;
		private decimal     _Value;
		private int         _DecimalPlaces;

		public event EventHandler MinimumChanged;
		public event EventHandler MaximumChanged;
		public event EventHandler ValueChanged;

		#region Properties

		public Color ArrowColor
		{
			get { return _ArrowPlus.ImageColor; }
			set { _ArrowPlus.ImageColor = _ArrowMinus.ImageColor = value; }
		}

		public decimal Minimum
		{
			get { return _Minimum; }
			set
			{
				if (_Minimum == value) return;

				// Pushing Maximum up keeps Minimum <= Maximum, but that shift raises no
				// MaximumChanged; Value is clamped after the new bound is stored, so ValueChanged
				// fires before MinimumChanged.
				if (_Maximum < value) _Maximum = value;

				_Minimum = value;

				if (_Value < value) Value = value;

				OnMinimumChanged(EventArgs.Empty);
			}
		}

		public decimal Maximum
		{
			get { return _Maximum; }
			set
			{
				if (_Maximum == value) return;

				// Mirror of the Minimum setter: Minimum follows a lower Maximum silently, and
				// ValueChanged precedes MaximumChanged.
				if (_Minimum > value) _Minimum = value;

				_Maximum = value;

				if(_Value > value) Value = value;

				OnMaximumChanged(EventArgs.Empty);
			}
		}

		public decimal Value
		{
			get { return _Value; }
			set
			{
				if (_Value == value) return;

				// Out-of-range values throw here; SetValue clamps before it reaches this setter.
				if (value < Minimum) throw new ArgumentException(LESS_THAN_MIN);
				if (value > Maximum) throw new ArgumentException(GREATER_THAN_MAX);

				_Value = value;

				// SetValue now finds _Value equal to its argument, so it only rewrites Text.
				SetValue(_Value);

				OnValueChanged(EventArgs.Empty);
			}
		}

		public decimal Increment { get; set; }

		public int DecimalPlaces
		{
			get { return _DecimalPlaces; }
			set
			{
				if (_DecimalPlaces == value) return;

				_DecimalPlaces = value;

				// Only the displayed text is reformatted; the stored _Value keeps its digits until
				// the next UpdateValue rounds it.
				SetValue(_Value);
			}
		}

		#endregion

		protected override void SetupControl()
		{
			// The arrows exist before base setup because ArrowColor and UpdateContent dereference
			// them.
			_ArrowPlus  = new ArrowButton();
			_ArrowMinus = new ArrowButton();

			base.SetupControl();

			// Minimum = 0 equals the field default and returns early; SetValue writes the initial
			// text, "0" with zero decimal places.
			Minimum      = 0;
			Maximum      = 100;
			Increment    = 1;
			SetValue(_Value);

			_ArrowPlus.HoldClickEnabled = _ArrowMinus.HoldClickEnabled = true;

			// Both arrows share Arrow_Click, which tells them apart by sender.
			_ArrowPlus.Click  += new EventHandler(Arrow_Click);
			_ArrowMinus.Click += new EventHandler(Arrow_Click);
			
			Controls.Add(_ArrowPlus);
			Controls.Add(_ArrowMinus);
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();

			ArrowColor = Color.CornflowerBlue;

			// Turns the minus arrow's image 180 degrees so it points opposite the plus arrow.
			_ArrowMinus.ImageRotation = MathHelper.DegreesToRadians(180);
		}

		protected override void Activate()
		{
			base.Activate();

			SelectAll();
		}

		protected override void Deactivate()
		{
			base.Deactivate();

			// Clears the selection and then commits whatever was typed.
			Select(0, 0);
			UpdateValue();
		}

		protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
		{
			base.Graphics_PreviewKeyDown(InArgs);

			if (InArgs.Key == EInput.KeyReturn) UpdateValue();
		}

		protected override void Graphics_KeyPress(KeyPressEventArgs InArgs)
		{
			// Only digits, '.' and '-' reach the base text box; their order is not checked, and
			// unparsable text falls back to the old value in UpdateValue.
			if ((InArgs.KeyChar < '0' || InArgs.KeyChar > '9') && InArgs.KeyChar != '.' && InArgs.KeyChar != '-') return;

			base.Graphics_KeyPress(InArgs);
		}

		protected override void Graphics_MouseWheel(MouseEventArgs InArgs)
		{
			base.Graphics_MouseWheel(InArgs);

			if (!Form.Focused || !Focused) return;

			// Commits typed text first so the step starts from what the user sees.
			UpdateValue();

			// Steps by the wheel delta divided by 120 rather than by Increment, e.g. a delta of
			// 240 adds 2; SetValue clamps the result.
			SetValue(_Value + (decimal)(InArgs.Delta / 120));
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

			// The plus arrow takes the upper half and the minus arrow the remainder, e.g. height
			// 21 gives plus 10 pixels and minus 11 pixels starting at y 10.
			int size = ClientRectangle.Height / 2;

			_ArrowPlus.Location  = new Point(ClientRectangle.Width - ARROW_SIZE, 0);
			_ArrowMinus.Location = new Point(ClientRectangle.Width - ARROW_SIZE, size);
			
			_ArrowPlus.Size      = new Size(ARROW_SIZE, size);
			_ArrowMinus.Size     = new Size(ARROW_SIZE, ClientRectangle.Height - size);
		}

		protected virtual void UpdateValue()
		{
			// Text that fails to parse keeps _Value; the rounding uses
			// MidpointRounding.AwayFromZero, so "2.345" with two places becomes 2.35.
			if (!decimal.TryParse(Text, out decimal val)) val = _Value;

			SetValue(Math.Round(val, _DecimalPlaces, MidpointRounding.AwayFromZero));
		}

		protected override Rectangle GetContentRectangle()
		{
			return base.GetContentRectangle().Increase(-ARROW_SIZE, 0);
		}

		protected virtual void SetValue(decimal InValue)
		{
			// Out-of-range input is clamped, not rejected, e.g. 150 with Maximum 100 stores 100.
			if (_Value != InValue) Value = MathHelper.Clamp(InValue, _Minimum, _Maximum);

			// Builds a format such as "{0:F2}", which shows 3.5 as "3.50".
			Text = string.Format("{0:F" + _DecimalPlaces.ToString() + "}", _Value);
		}

		protected virtual void OnMinimumChanged(EventArgs InArgs)
		{
			MinimumChanged?.Invoke(this, InArgs);
		}

		protected virtual void OnMaximumChanged(EventArgs InArgs)
		{
			MaximumChanged?.Invoke(this, InArgs);
		}

		protected virtual void OnValueChanged(EventArgs InArgs)
		{
			ValueChanged?.Invoke(this, InArgs);
		}

		protected virtual void Arrow_Click(object InSender, EventArgs InArgs)
		{
			UpdateValue();

			// Commits pending text first, so typing 7 over a value of 5 and pressing plus with
			// Increment 1 yields 8.
			decimal inc = (InSender == _ArrowPlus) ? Increment : -Increment;

			SetValue(_Value + inc);
		}
	}
}
