/*
 * Read-only bar that fills part of its content area in proportion to Value within Minimum to
 * Maximum. OnValueChanged turns Value into the fraction _Progress, and UpdateVectors turns that
 * fraction into a cached location and size. RenderClient then draws that rectangle tinted with the
 * cached colour vector. A horizontal bar fills from the left edge and a vertical bar fills upward
 * from the bottom.
 */
#region Using directives

using System;
using System.Numerics;

using dalbeVia.Core;
using dalbeVia.Graphics;

#endregion

namespace dalbeVia.Forms
{
	public class ProgressBar : ValueMinMaxControl
	{
		private EOrientation _Orientation;
		private Color        _ProgressColor;
		private Vector4      _ProgressColorVector;

		/// <summary>
		/// Cached in UpdateVectors so RenderClient only reads them.
		/// </summary>
		private Vector2      _ProgressLocationVector;
		private Vector2      _ProgressSizeVector;

		/// <summary>
		/// Fraction of the range that is filled, 0 when the range is empty.
		/// </summary>
		private float        _Progress;

		#region Properties

		public EOrientation Orientation
		{
			get { return _Orientation; }
			set
			{
				if (_Orientation == value) return;

				_Orientation = value;

				Invalidate();
				// The fill rectangle is recomputed because its fill direction changes.
				UpdateVectors();
			}
		}

		public Color ProgressColor
		{
			get { return _ProgressColor; }
			set
			{
				if (_ProgressColor == value) return;

				_ProgressColor = value;

				// _ProgressColor will be used only if Progress > 0
				if (_Progress > 0) Invalidate();

				// RenderClient uses this vector form of the colour rather than the Color itself.
				_ProgressColorVector = _ProgressColor.ToVector4();
			}
		}

		#endregion

		protected override void SetupControl()
		{
			base.SetupControl();

			Maximum    = 100;
			// Default range starts at 0 to 100; the bar is display-only and never takes focus.
			_CanFocus  = false;
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();

			TextAlign        = EContentAlignment.MiddleCenter;
			BorderStyle      = EBorderStyle.Flat;
			Border           = new Padding(1);

			ProgressColor = Color.CornflowerBlue;
		}

		protected override void UpdateVectors()
		{
			base.UpdateVectors();

			if (_Orientation == EOrientation.Horizontal)
			{
				// Width scales with the fraction, e.g. a 200-pixel content width at 0.25 fills 50
				// pixels from the left.
				_ProgressSizeVector     = new Vector2(ClippedContentRectangle.Width * _Progress, 
													  ClippedContentRectangle.Height);
				_ProgressLocationVector = new Vector2(ClippedContentRectangle.X, 
													  ClippedContentRectangle.Y);
			}
			else
			{
				_ProgressSizeVector     = new Vector2(ClippedContentRectangle.Width,
													  ClippedContentRectangle.Height * _Progress);
				// Grows upward, e.g. a height of 80 at 0.25 gives a 20-pixel bar whose top is
				// Bottom - 20.
				_ProgressLocationVector = new Vector2(ClippedContentRectangle.X,
													  ClippedContentRectangle.Bottom - _ProgressSizeVector.Y);
			}
		}

		protected override void RenderClient(SpriteRenderer InRenderer)
		{
			base.RenderClient(InRenderer);

			// Skips drawing until the desktop texture exists and something is filled.
			if (Desktop.DesktopTex != null && _Progress > 0)
			{
				// Draw progress
				InRenderer.Draw(Desktop.DesktopTex, _ProgressLocationVector, _ProgressSizeVector,
								Desktop.WhiteSource, GetFinalColor(_ProgressColorVector));
			}
		}

		protected override void OnValueChanged(EventArgs InArgs)
		{
			float range = Maximum - Minimum;

			// Example: Minimum 0, Maximum 100, Value 25 gives 0.25; a range of 0 gives 0 instead
			// of dividing by zero.
			_Progress = (range > 0) ? (Value - Minimum) / range : 0;

			UpdateVectors();

			// _Progress and the vectors are updated before ValueChanged handlers run.
			base.OnValueChanged(InArgs);
		}
	}
}
