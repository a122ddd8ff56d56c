using System;

namespace Cuby
{
	/// <summary>
	/// Holds a target value together with a float number of seconds.
	/// </summary>
	public class InterpolationTarget<T> where T : IEquatable<T>
	{
		public InterpolationTarget(T InTarget, float InSeconds)
		{
			Target = InTarget;
			Seconds = InSeconds;
		}
		public T Target;
		public float Seconds;
	}
}
