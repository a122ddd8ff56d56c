/*
 * A single-line label that remeasures its text with TextRenderer whenever the text or the font is
 * set, and keeps the result in _TextSize. Measurement is skipped while no font is set, so
 * _TextSize keeps its previous value until a font arrives.
 */
using System;
using dalbeVia.Graphics;
using dalbeVia.Core;

namespace dalbeVia.Forms
{
	internal class TickerLabel : Label
	{
		#region Fields

		private Size _TextSize;

		#endregion
		#region Properties

		public override String Text
		{
			set
			{
				base.Text = value;
				if (Font != null)
				{
					_TextSize = TextRenderer.MeasureText(Text, Font);
				}
			}
		}

		public override SpriteFont Font
		{
			set
			{
				base.Font = value;
				if (Font != null)
				{
					_TextSize = TextRenderer.MeasureText(Text, Font);
				}
			}
		}

		public Int32 TickerSpeed { get; private set; }

		#endregion
		#region Implementation

		protected override void SetupControl()
		{
			base.SetupControl();
			TextWordBreak = false;
		}

		protected override void Tick(Single InDeltaTime)
		{
			base.Tick(InDeltaTime);
		}

		#endregion
	}
}
