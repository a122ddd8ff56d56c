/*
 * Event arguments carrying one control in a public, writable field.
 */
using System;

namespace dalbeVia.Forms
{
	public class ControlEventArgs : EventArgs
	{
		public Control Control;

		public ControlEventArgs(Control InControl)
		{
			this.Control = InControl;
		}
	}
}
