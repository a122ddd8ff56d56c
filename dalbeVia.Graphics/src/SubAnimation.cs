using System;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a sub-animation of a texture animation. This is a segment of the original animation
	/// represented by different frames.
	/// </summary>
	public class SubAnimation
	{
		/// <summary>
		/// Gets the name of the sub-animation.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the length of this sub-animation, in seconds.
		/// </summary>
		public float Length { get; }

		/// <summary>
		/// Gets the starting frame.
		/// </summary>
		public int StartFrame { get; }

		/// <summary>
		/// Gets the number of frames to play.
		/// </summary>
		public int NumFrames { get; }

		/// <summary>
		/// Creates a new sub-animation.
		/// </summary>
		/// <param name="InLength">Sub-animation length</param>
		/// <param name="InStartFrame">Starting frame</param>
		/// <param name="InNumFrames">Number of frames to play</param>
		public SubAnimation(float InLength, int InStartFrame, int InNumFrames)
		{
			// A positive length is required because playback divides by it.
			if (InLength <= 0.0f)
				throw new ArgumentOutOfRangeException(nameof(InLength));

			// Only the lower bound is checked here. Whether the frames fit an animation is checked
			// when the segment is started.
			if (InStartFrame < 0)
				throw new ArgumentOutOfRangeException(nameof(InStartFrame));

			if (InNumFrames <= 0)
				throw new ArgumentOutOfRangeException(nameof(InNumFrames));

			Length = InLength;
			StartFrame = InStartFrame;
			NumFrames = InNumFrames;
		}

		/// <summary>
		/// Creates a new sub-animation.
		/// </summary>
		/// <param name="InName">Sub-animation name</param>
		/// <param name="InLength">Sub-animation length</param>
		/// <param name="InStartFrame">Starting frame</param>
		/// <param name="InNumFrames">Number of frames to play</param>
		public SubAnimation(string InName, float InLength, int InStartFrame, int InNumFrames)
			: this(InLength, InStartFrame, InNumFrames)
		{
			// The named form requires a name; the unnamed constructor leaves Name null.
			if (InName == null)
				throw new ArgumentNullException(nameof(InName));

			Name = InName;
		}
	}
}
