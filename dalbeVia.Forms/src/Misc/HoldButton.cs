using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms.Misc
{
	/// <summary>
	/// Represents a standard button with an assigned timer to stimulate hold looping.
	/// </summary>
	public class HoldButton : Button
	{
		/// <summary>
		/// Carries out special initial setup of the control's internal properties as soon as the object has been constructed.
		/// </summary>
		protected override void SetupControl()
		{
			// Inherited
			base.SetupControl();

			// Always enable hold click
			this.HoldClickEnabled = true;
		}
		/// <summary>
		/// Carries out special initial setup of the control's visual properties as soon as the object has been constructed.
		/// </summary>
		protected override void SetupStyle()
		{
			// Inherited
			base.SetupStyle();

			// Override
			this.BorderStyle = EBorderStyle.None;
			this.Border = Padding.Empty;
		}
	}
}
