using System;

namespace dalbeVia.Core
{
	/// <summary>
	/// Contains methods/values that can be helpful for a variety of game calculations.
	/// </summary>
	public static class MathHelper
	{
		/// <summary>
		/// Represents the mathematical constant pi divided by two.
		/// </summary>
		public const float PI_OVER_2 = (float)(Math.PI / 2);

		/// <summary>
		/// Represents the mathematical constant pi divided by four.
		/// </summary>
		public const float PI_OVER_4 = (float)(Math.PI / 4);

		/// <summary>
		/// Represents the mathematical constant pi divided by six.
		/// </summary>
		public const float PI_OVER_6 = (float)(Math.PI / 6);

		/// <summary>
		/// Converts degrees to radians.
		/// </summary>
		/// <param name="InDegrees">Degrees to convert.</param>
		/// <returns>The degrees with the specified values converted to radians.</returns>
		public static float DegreesToRadians(float InDegrees)
		{
			return InDegrees * DEG_TO_RAD;
		}

		/// <summary>
		/// Represents the number of radians in one degree.
		/// </summary>
		private const float DEG_TO_RAD = (float)(Math.PI / 180.0);

		/// <summary>
		/// Converts radians to degrees.
		/// </summary>
		/// <param name="InRadians">Radians to convert.</param>
		/// <returns>The radians with the specified values converted to degrees.</returns>
		public static float RadiansToDegrees(float InRadians)
		{
			return InRadians * RAD_TO_DEG;
		}

		/// <summary>
		/// Represents the number of degrees in one radian.
		/// </summary>
		private const float RAD_TO_DEG = (float)(180.0 / Math.PI);

		/// <summary>
		/// Linearly interpolates between two values.
		/// </summary>
		/// <param name="InS1">Source value.</param>
		/// <param name="InS2">Destination value.</param>
		/// <param name="InAmount">Value between 0 and 1 indicating the weight of value2.</param>
		/// <returns>The linear blend of value1 and value2.</returns>
		public static float Lerp(float InS1, float InS2, float InAmount)
		{
			// Amount is not clamped; for example Lerp(0, 10, 1.5) gives 15.
			return InS1 + (InS2 - InS1) * InAmount;
		}

		/// <summary>
		/// Restricts a value to be within a specified range.
		/// </summary>
		/// <typeparam name="T">The type of the value and the maximum values.</typeparam>
		/// <param name="InValue">The value to clamp.</param>
		/// <param name="InMin">The minimum value.</param>
		/// <param name="InMax">The maximum value.</param>
		/// <returns>The clamped value.</returns>
		public static T Clamp<T>(T InValue, T InMin, T InMax) where T : IComparable<T>
		{
			// If the range is inverted, InMin wins and the result is always InMin.
			if (InMin.CompareTo(InMax) > 0)
			{
				InMax = InMin;
			}

			if (InValue.CompareTo(InMin) < 0)
			{
				return InMin;
			}
			else if (InValue.CompareTo(InMax) > 0)
			{
				return InMax;
			}
			else
			{
				return InValue;
			}
		}
	}
}
