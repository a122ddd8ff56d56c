using dalbeVia;
using dalbeVia.Core;

namespace Cuby
{
	/// <summary>
	/// A fixed list of colors.
	/// </summary>
	public static class CubyColor
	{
		/// <summary>
		/// Pure black.
		/// </summary>
		public static readonly Color Black = Color.FromArgb(4278190080);

		/// <summary>
		/// Semitransparent black.
		/// </summary>
		public static readonly Color BlackTrans = Color.FromArgb(3355443200);

		/// <summary>
		/// An intense shade of blue.
		/// </summary>
		public static readonly Color Blue = Color.FromArgb(4278190335);

		/// <summary>
		/// Dark gray.
		/// </summary>
		public static readonly Color DarkGray = Color.FromArgb(4279505940);

		/// <summary>
		/// Dark green.
		/// </summary>
		public static readonly Color DarkGreen = Color.FromArgb(4278215680);

		/// <summary>
		/// A dark shade of red.
		/// </summary>
		public static readonly Color DarkRed = Color.FromArgb(4287299584);

		/// <summary>
		/// Gold.
		/// </summary>
		public static readonly Color Gold = Color.FromArgb(4294956800);

		/// <summary>
		/// Gray without tones.
		/// </summary>
		public static readonly Color Gray = Color.FromArgb(4280821800);

		/// <summary>
		/// An intense shade of green.
		/// </summary>
		public static readonly Color Green = Color.FromArgb(4278222848);

		/// <summary>
		/// A very light shade of blue.
		/// </summary>
		public static readonly Color LightBlue = Color.FromArgb(4287138047);

		/// <summary>
		/// Silver.
		/// </summary>
		public static readonly Color LightGray = Color.FromArgb(4292072403);

		/// <summary>
		/// Light red.
		/// </summary>
		public static readonly Color LightRed = Color.FromArgb(4294936712);

		/// <summary>
		/// Bright green.
		/// </summary>
		public static readonly Color Lime = Color.FromArgb(4278255360);

		/// <summary>
		/// Orange.
		/// </summary>
		public static readonly Color Orange = Color.FromArgb(4294944000);

		/// <summary>
		/// Orange with a red tone.
		/// </summary>
		public static readonly Color OrangeRed = Color.FromArgb(4294919424);

		/// <summary>
		/// Pure red.
		/// </summary>
		public static readonly Color Red = Color.FromArgb(4294901760);

		/// <summary>
		/// Pure white.
		/// </summary>
		public static readonly Color White = Color.FromArgb(4294967295);

		/// <summary>
		/// Pure yellow.
		/// </summary>
		public static readonly Color Yellow = Color.FromArgb(4294967040);
	}
}
