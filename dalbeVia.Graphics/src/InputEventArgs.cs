using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// One change of an input: Amount is the new value (1 pressed, 0 released, or a move or wheel
	/// amount) and LastAmount the value before. A handler sets Handled to swallow the key event.
	/// </summary>
	public class InputEventArgs : EventArgs
	{
		public EInput Input { get; }

		public EKeyModifiers Modifiers { get; }

		public float Amount { get; }

		public float LastAmount { get; }

		public bool Handled { get; set; }

		public InputEventArgs(EInput InInput, EKeyModifiers InModifiers, float InAmount, float InLastAmount)
		{
			Input = InInput;
			Modifiers = InModifiers;
			Amount = InAmount;
			LastAmount = InLastAmount;
		}
	}
}
