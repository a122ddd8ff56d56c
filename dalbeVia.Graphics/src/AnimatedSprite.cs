using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents an animated sprite. This is used to show an animation according to: Elapsed = Elapsed + (SequenceLength / totalTimeOfAnimation).
	/// If Elapsed is greater than time of frame, it starts playing the next frame. The
	/// animation may be played to show motion.
	/// </summary>
	public class AnimatedSprite
	{
		private float _Elapsed = 0f;
		private int _FrameX, _FrameY;
		private bool _IsPlaying = false;
		
		/// <summary>
		/// Gets the animation associated with this sprite.
		/// </summary>
		public TextureAnimation Animation { get; }

		/// <summary>
		/// Gets the current sub-animation.
		/// </summary>
		public SubAnimation CurrentSubAnimation { get; private set; }

		/// <summary>
		/// Occurs when the sprite has ended it's animation. Useful for play-once
		/// animations.
		/// </summary>
		public event EventHandler AnimationEnded;

		/// <summary>
		/// Creates a new animation state.
		/// </summary>
		/// <param name="InAnimation">Animation</param>
		/// <exception cref="ArgumentNullException"/>
		public AnimatedSprite(TextureAnimation InAnimation)
		{
			if (InAnimation == null)
				throw new ArgumentNullException(nameof(InAnimation));

			Animation = InAnimation;
		}

		/// <summary>
		/// Gets the current frame source bounding rectangle.
		/// </summary>
		/// <returns>Source rectangle</returns>
		public Rectangle GetFrameSource()
		{
			return Animation.GetFrameSource(_FrameX, _FrameY);
		}

		/// <summary>
		/// Sets the animation sequence. This method will play the animation once, or start playing the current
		/// animation.
		/// </summary>
		/// <param name="InSubAnimation">Sub-animation to play</param>
		public void Start(SubAnimation InSubAnimation)
		{
			// Null is allowed and means the whole animation. A non-null segment must end within
			// Animation.NumFrames.
			if (InSubAnimation != null && (InSubAnimation.StartFrame + InSubAnimation.NumFrames > Animation.NumFrames))
				throw new ArgumentException(nameof(InSubAnimation));

			// Already playing animation?
			if (CurrentSubAnimation == InSubAnimation)
			{
				// Passing the current sub-animation only resumes it; the frame and elapsed time
				// are left as they are.
				Start();
				return;
			}
			
			CurrentSubAnimation = InSubAnimation;
			_Elapsed = 0.0f;

			// Determine whether to start at start frame or not
			SetCurrentFrame(InSubAnimation != null ? InSubAnimation.StartFrame : 0);

			Start();
		}

		/// <summary>
		/// Resumes the sprite's current animation.
		/// </summary>
		public void Start()
		{
			_IsPlaying = true;
		}

		/// <summary>
		/// Stops playing the sprite's current animation.
		/// </summary>
		public void Stop()
		{
			_IsPlaying = false;
		}

		/// <summary>
		/// Resets the sprite's current animation to its start.
		/// </summary>
		public void Reset()
		{
			Stop();
			// Reset leaves the shown frame unchanged until the next Tick recomputes it.
			_Elapsed = 0.0f;
		}

		/// <summary>
		/// Restarts playing the current sprite animation.
		/// </summary>
		public void Restart()
		{
			Reset();
			Start();
		}

		/// <summary>
		/// Updates the time of the current animation.
		/// </summary>
		/// <param name="InDeltaTime">Seconds elapsed since last call</param>
		public void Tick(float InDeltaTime)
		{
			if (!_IsPlaying)
				return;

			_Elapsed += InDeltaTime;

			float LengthOfAnimation = CurrentSubAnimation != null ? CurrentSubAnimation.Length : Animation.Length;
			int NumFrames = CurrentSubAnimation != null ? CurrentSubAnimation.NumFrames : Animation.NumFrames;

			if (_Elapsed > LengthOfAnimation)
			{
				// The modulo keeps the overshoot, so timing stays continuous across loops.
				// AnimationEnded fires at most once per Tick, even if the delta spans several
				// loops.
				_Elapsed %= LengthOfAnimation;
				AnimationEnded?.Invoke(this, EventArgs.Empty);
			}

			// Example: length 1 s, 4 frames, elapsed 0.6 gives frame 2. The Min keeps elapsed
			// equal to the length on the last frame instead of index 4.
			var FrameToAdvance = Math.Min((int)((_Elapsed / LengthOfAnimation) * NumFrames), NumFrames - 1);
			if (CurrentSubAnimation != null)
				FrameToAdvance += CurrentSubAnimation.StartFrame;

			SetCurrentFrame(FrameToAdvance);
		}

		private void SetCurrentFrame(int InFrame)
		{
			// Frames are numbered row by row, left to right.
			_FrameY = InFrame / Animation.MaxHorizontalFrames;
			_FrameX = InFrame - (_FrameY * Animation.MaxHorizontalFrames);
		}
	}
}
