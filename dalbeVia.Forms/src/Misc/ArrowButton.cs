using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms.Misc
{
	/// <summary>
	/// Represents a standard button with a constant arrow image as its face.
	/// </summary>
	public class ArrowButton : HoldButton
	{
		/// <summary>
		/// Carries out special initial setup of the control's internal properties as soon as the object has been constructed.
		/// </summary>
		protected override void SetupControl()
		{
			// Inherited
			base.SetupControl();

			// Center arrow
			this.ImageAlign = EContentAlignment.MiddleCenter;
			// Not focusable by default
			this._CanFocus = false;
		}
		/// <summary>
		/// Updates the class programatically when the desktop has changed, or has been given.
		/// </summary>
		/// <param name="InDesktop">Represents the desktop.</param>
		protected override void UpdateDesktop(Desktop InDesktop)
		{
			// Inherited
			base.UpdateDesktop(InDesktop);

			// Check
			if (InDesktop == null)
			{
				return;
			}

			// Update
			this.Image = InDesktop.DesktopTex; this.ImageSource = Desktop.ArrowSource;
		}
	}
}
