using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Raised once per second of rendering with the number of frames rendered in it.
	/// </summary>
	public class AverageEventArgs : EventArgs
	{
		public int FrameCounter { get; }

		public AverageEventArgs(int InFrameCounter)
		{
			FrameCounter = InFrameCounter;
		}
	}
}
