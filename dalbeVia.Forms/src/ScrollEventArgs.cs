/*
 * Scroll event arguments: orientation, event type, new and previous values.
 */
using System;

namespace dalbeVia.Forms
{
	public class ScrollEventArgs : EventArgs
	{
		public EOrientation ScrollOrientation;
		public EScrollEventType Type;
		/// <summary>
		/// Not set by the constructor, so it stays null until assigned.
		/// </summary>
		public String ValueText;
		
		public int NewValue;
		public int LastValue;
		
		public ScrollEventArgs(EOrientation InScrollOrientation, EScrollEventType InType, int InNewValue, int InLastValue)
		{
			ScrollOrientation = InScrollOrientation;
			Type = InType;
			NewValue = InNewValue;
			LastValue = InLastValue;
		}
	}
}
