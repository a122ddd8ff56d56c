/*
 * A Control that takes left-button clicks and draws on a transparent background.
 */
using dalbeVia.Core;

namespace dalbeVia.Forms
{
	public class Label : Control
	{
		#region Implementation

		protected override void SetupControl()
		{
			base.SetupControl();
			_ClickButtons = EInput.MouseLButton;
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();
			BackColor = Color.Transparent;
		}

		#endregion
	}
}
