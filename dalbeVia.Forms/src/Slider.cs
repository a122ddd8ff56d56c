/*
 * Horizontal ScrollBar variant with a fixed 12-pixel thumb, no arrows, a value tip, and clicks
 * that jump the thumb to the cursor.
 */
#region Using directives
using dalbeVia.Core;

#endregion

namespace dalbeVia.Forms
{
	public class Slider : ScrollBar
	{
		protected override void SetupControl()
		{
			base.SetupControl();

			Orientation  = EOrientation.Horizontal;
			ThumbSize    = 12;
			// With LargeChange 1, travel maps to the full range, e.g. 0 to 100 reaches 100 at the
			// far end.
			LargeChange  = 1;
			ShowArrows   = false;
			ShowValue    = true;
			JumpToCursor = true;
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();

			BorderStyle = EBorderStyle.Flat;
			Border      = Padding = new Padding(1);
		}
	}
}
