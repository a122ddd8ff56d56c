/*
 * Borderless grouping control that cannot take focus, has a transparent background, and throws if
 * Text is assigned.
 */
#region Using directives

using System;

using dalbeVia.Core;

#endregion

namespace dalbeVia.Forms
{
	public class Panel : Control
	{
		public sealed override string Text
		{
			set
			{
				// Prohibit the use of text
				throw new InvalidOperationException();
			}
		}

		protected override void SetupControl()
		{
			base.SetupControl();

			_CanFocus = false;
		}

		protected override void SetupStyle()
		{
			base.SetupStyle();

			BackColor = Color.Transparent;
		}
	}
}
