using System;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a 2D texture that contains many small frames. The frames can be spread out horizontally as well
	/// as vertically, instead of horizontal rows. There may also be space between frames. The
	/// format will be represented by an atlas image, like so:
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
	public class TextureAtlas
	{
		/// <summary>
		/// Gets the image with the animation frames.
		/// </summary>
		public Texture2D Texture { get; }

		/// <summary>
		/// Gets the width of a frame.
		/// </summary>
		public int FrameWidth { get; }

		/// <summary>
		/// Gets the height of a frame.
		/// </summary>
		public int FrameHeight { get; }

		/// <summary>
		/// Gets the space between frames.
		/// </summary>
		public int FrameSpace { get; }

		/// <summary>
		/// Gets the number of frames.
		/// </summary>
		public int NumFrames { get; }

		/// <summary>
		/// Gets the number of frames that can fit horizontally given this texture.
		/// </summary>
		public int MaxHorizontalFrames { get; }

		/// <summary>
		/// Gets the number of frames that can fit vertically given this texture.
		/// </summary>
		public int MaxVerticalFrames { get; }

		/// <summary>
		/// Gets the frame dimensions.
		/// </summary>
		public Vector2 FrameSize => new Vector2(FrameWidth, FrameHeight);

		/// <summary>
		/// Creates a new atlas. It has no space between frames.
		/// </summary>
		/// <param name="InTexture">Texture image with the animation frames</param>
		/// <param name="InFrameWidth">Width of a texture frame</param>
		/// <param name="InFrameHeight">Height of a texture frame</param>
		/// <param name="InNumFrames">Number of texture frames</param>
		public TextureAtlas(Texture2D InTexture, int InFrameWidth, int InFrameHeight, int InNumFrames)
		{
			if (InTexture == null)
				throw new ArgumentNullException(nameof(InTexture));

			if (InFrameWidth <= 0 || InFrameWidth > InTexture.Width)
				throw new ArgumentOutOfRangeException(nameof(InFrameWidth));

			if (InFrameHeight <= 0 || InFrameHeight > InTexture.Height)
				throw new ArgumentOutOfRangeException(nameof(InFrameHeight));

			if (InNumFrames <= 0)
				throw new ArgumentOutOfRangeException(nameof(InNumFrames));

			// Frames per row and column are computed from the frame size alone.
			MaxHorizontalFrames = InTexture.Width / InFrameWidth;
			MaxVerticalFrames = InTexture.Height / InFrameHeight;

			// The frames must fit in the grid; for example, a 64x32 texture with 16x16 frames
			// holds at most 8.
			if (InNumFrames > (MaxHorizontalFrames * MaxVerticalFrames))
				throw new ArgumentOutOfRangeException(nameof(InNumFrames));

			Texture = InTexture;
			FrameWidth = InFrameWidth;
			FrameHeight = InFrameHeight;
			NumFrames = InNumFrames;
		}

		/// <summary>
		/// Creates a new animation. The InFrameSpace parameter means how many pixels the
		/// frames are apart from each other.
		/// </summary>
		/// <param name="InTexture">Texture image with the animation frames</param>
		/// <param name="InFrameWidth">Width of a texture frame</param>
		/// <param name="InFrameHeight">Height of a texture frame</param>
		/// <param name="InNumFrames">Number of texture frames</param>
		/// <param name="InFrameSpace">Space each frame is apart from other</param>
		public TextureAtlas(Texture2D InTexture, int InFrameWidth, int InFrameHeight, int InNumFrames,
			int InFrameSpace) : this(InTexture, InFrameWidth, InFrameHeight, InNumFrames)
		{
			// The spacing is checked after the base constructor has already validated the frames.
			if (InFrameSpace < 0)
				throw new ArgumentOutOfRangeException(nameof(InFrameSpace));

			FrameSpace = InFrameSpace;

			// With spacing, one space leads the row and each frame takes its width plus one space.
			MaxHorizontalFrames = InTexture.Width / (InFrameWidth + InFrameSpace);
			MaxVerticalFrames = InTexture.Height / (InFrameHeight + InFrameSpace);

			if (InNumFrames > (MaxHorizontalFrames * MaxVerticalFrames))
				throw new ArgumentOutOfRangeException(nameof(InNumFrames));
		}

		/// <summary>
		/// Gets the source area of a frame in the texture image.
		/// Row and column start at the index 0.
		/// </summary>
		/// <param name="InFrameX">Frame column</param>
		/// <param name="InFrameY">Frame row</param>
		/// <returns>Source rectangle</returns>
		public Rectangle GetFrameSource(int InFrameX, int InFrameY)
		{
			// Spacing also comes before the first frame. Example: width 16, space 2, column 3
			// gives x = 2 + 3*18 = 56.
			return new Rectangle(FrameSpace + (InFrameX * (FrameWidth + FrameSpace)),
				FrameSpace + (InFrameY * (FrameHeight + FrameSpace)), FrameWidth, FrameHeight);
		}

		/// <summary>
		/// Gets the source area of a frame in the texture image.
		/// The first frame is index 0.
		/// </summary>
		/// <param name="InFrame">Frame index</param>
		/// <returns>Source rectangle</returns>
		public Rectangle GetFrameSource(int InFrame)
		{
			// Row-major indexing: frame 5 with 4 frames per row is column 1, row 1.
			int FrameY = InFrame / MaxHorizontalFrames;
			int FrameX = InFrame - (FrameY * MaxHorizontalFrames);

			return new Rectangle(FrameSpace + (FrameX * (FrameWidth + FrameSpace)),
				FrameSpace + (FrameY * (FrameHeight + FrameSpace)), FrameWidth, FrameHeight);
		}
	}
}
