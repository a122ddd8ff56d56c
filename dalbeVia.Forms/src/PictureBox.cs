/*
 * Image control that drops its back and mask textures and cannot take focus.
 */
#region Using directives

#endregion

namespace dalbeVia.Forms
{
	public class PictureBox : ImageControl
	{
		protected override void SetupControl()
		{
			base.SetupControl();

			_BackTex = _MaskTex = null;

			_CanFocus = false;
		}
	}
}
