/*
 * Event arguments holding an affected control and property name, both stored as public writable
 * fields.
 */
using System;

namespace dalbeVia.Forms
{
	public class LayoutEventArgs : EventArgs
	{
		public Control AffectedControl;
		public string AffectedProperty;

		public LayoutEventArgs(Control InAffectedControl, string InAffectedProperty)
		{
			AffectedControl = InAffectedControl;
			AffectedProperty = InAffectedProperty;
		}
	}
}
