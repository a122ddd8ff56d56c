using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents an animation of a sprite. The frames can be spread out horizontally as well
	/// as vertically, instead of horizontal rows. There may also be space between frames.
	/// The format will be represented by an atlas image, like so:
	/// 
	/// SpaceSpaceSpace...
	/// Space__Frame 0__Space__Frame 1__Space__Frame 2____________
	/// Space-------- ------------- ------------- --------------
	/// Space--------------------- Frame 3 -------------------
	/// Space-------- ------------- ------------- --------------
	/// Space---------____Frame 4____Space____Frame 5____________
	/// Space-------- ------------- ------------- --------------
	/// Space---------------------------------------------------
	/// S------- ------------- ------------- ------------- -----
	/// S___________Frame 0____Space____Frame 1____Space____Frame 2___
	/// ---------- ------------- ------------- ------------- -----
	/// ------------------- Frame 3 ------------------------
	/// ---------- ------------- ------------- ------------- -----
	/// ---------___Frame 4___Space___Frame 5___Space___Frame 6___
	/// ---------- ------------- ------------- ------------- -----
	/// </summary>
	public class TextureAnimation : TextureAtlas
	{
		/// <summary>
		/// Gets the length of the animation, in seconds.
		/// </summary>
		public float Length { get; }

		/// <summary>
		/// Creates a new animation. The frames are not space by default.
		/// </summary>
		/// <param name="InTexture">Image with the animation frames</param>
		/// <param name="InFrameWidth">Width of a frame</param>
		/// <param name="InFrameHeight">Height of a frame</param>
		/// <param name="InNumFrames">Number of frames</param>
		/// <param name="InLength">Overall length of the animation</param>
		public TextureAnimation(Texture2D InTexture, int InFrameWidth, int InFrameHeight, int InNumFrames,
			float InLength)
			: base(InTexture, InFrameWidth, InFrameHeight, InNumFrames)
		{
			// Length must be positive because playback divides elapsed time by it and wraps with a
			// modulo.
			if (InLength <= 0.0f)
				throw new ArgumentOutOfRangeException(nameof(InLength));

			// The frame checks have already run in the base constructor, so an invalid frame
			// layout throws before the length is checked.
			Length = InLength;
		}

		/// <summary>
		/// Creates a new animation. The frames are space by a number of pixels the distance given.
		/// </summary>
		/// <param name="InTexture">Image with the animation frames</param>
		/// <param name="InFrameWidth">Width of a frame</param>
		/// <param name="InFrameHeight">Height of a frame</param>
		/// <param name="InNumFrames">Number of frames</param>
		/// <param name="InFrameSpace">Space each frame is apart from other</param>
		/// <param name="InLength">Overall length of the animation</param>
		public TextureAnimation(Texture2D InTexture, int InFrameWidth, int InFrameHeight, int InNumFrames, int InFrameSpace,
			float InLength)
			: base(InTexture, InFrameWidth, InFrameHeight, InNumFrames, InFrameSpace)
		{
			// Same rule as the other constructor: a zero or negative length would break the
			// frame-time division in playback.
			if (InLength <= 0.0f)
				throw new ArgumentOutOfRangeException(nameof(InLength));

			Length = InLength;
		}
	}
}
