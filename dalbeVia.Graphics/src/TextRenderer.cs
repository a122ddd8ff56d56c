using System;
using System.Collections.Generic;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Defines static methods for rendering text.
	/// </summary>
	public static class TextRenderer
	{
		/// <summary>
		/// The default pass character if none is set.
		/// </summary>
		public const char DEFAULT_PASS_CHAR = '\0';

		/// <summary>
		/// Controls what the app will draw as a new line.
		/// </summary>
		public const char NEW_LINE = '\n';

		/// <summary>
		/// Determines the color code prefix. (Esc)
		/// </summary>
		public const byte COLOR_CODE_BYTE = 27;

		/// <summary>
		/// Determines the ASCII code for the space character.
		/// </summary>
		public const byte SPACE_BYTE = 32;

		/// <summary>
		/// Determines the ASCII code for the tab character.
		/// </summary>
		public const byte TAB_BYTE = 9;

		/// <summary>
		/// Draws a pixel offset everytime text is drawn.
		/// </summary>
		public static Point DrawOffset = Point.Empty;

		/// <summary>
		/// Causes any kind of text drawn to be replaced by the character
		/// given. If set to 0, text will be unchanged. For example, this
		/// is useful for passwords.
		/// </summary>
		public static char PassChar = DEFAULT_PASS_CHAR;

		/// <summary>
		/// The tab width in space characters.
		/// </summary>
		public static int TabWidth = 4;

		/// <summary>
		/// Measures the size that a text would take up if displayed in a certain font.
		/// </summary>
		/// <param name="InText">Text to measure</param>
		/// <param name="InFont">Font</param>
		/// <param name="InOffset">X-axis position on the window</param>
		/// <returns>The size that the text would take up</returns>
		public static Size MeasureText(string InText, SpriteFont InFont, int InOffset = 0)
		{
			CharacterInfo CharInfo;
			
			int Width = 0;
			int Height = 0;
			int SpaceXAdvance = 0;

			// If font has a space charinfo, keep record of space xadvance
			if (InFont.TryGetCharacterInfo(SPACE_BYTE, out CharInfo))
				SpaceXAdvance = CharInfo.XAdvance;

			 // Process every character
			for (int i = 0; i < InText.Length; ++i)
			{
				// When PassChar is non-zero every character, tabs and colour codes included, is
				// measured as PassChar, so masked text is as wide as that many PassChar glyphs.
				int Char = (PassChar != DEFAULT_PASS_CHAR) ? PassChar : InText[i];

				// Handle color change codes
				if (Char == COLOR_CODE_BYTE)
				{
					// A colour code is the escape character plus three characters for red, green
					// and blue. This skips three and the loop increment skips the fourth, so all
					// four take no width.
					i += 3;
					continue;
				}

				// Advance offsets for tab character
				if (Char == TAB_BYTE)
				{
					// The tab stop is found from InOffset plus the width so far, so stops line up
					// with the window position rather than the start of the string.
					Width += GetTabXAdvance(InOffset + Width, SpaceXAdvance);
				}

				if (InFont.TryGetCharacterInfo(Char, out CharInfo))
				{
					if (i > 0)
						Width += InFont.GetKerningAmount(InText[i - 1], Char);

					Width += CharInfo.XAdvance;
				}
			}

			// Height is always one font line; newlines are not counted by this overload.
			Height = InFont.TextHeight;

			return new Size(Width, Height);
		}

		/// <summary>
		/// Measures the size of a text based on whether it would have to wrap.
		/// </summary>
		/// <param name="InText">Text to measure</param>
		/// <param name="InFont">Font</param>
		/// <param name="InProposedSize">Maximum bounds</param>
		/// <param name="InFlags">Text layout options</param>
		/// <returns>The size that the text would take up</returns>
		public static Size MeasureText(string InText, SpriteFont InFont, Size InProposedSize,
			ETextFormatFlags InFlags)
		{
			var Bounds = new Rectangle(Point.Empty, InProposedSize);
			// GetLines always returns at least one line, even for empty text, so the height is
			// never below one TextHeight.
			var Lines = GetLines(InText, InFont, ref Bounds, InFlags);

			int Width = 0;

			foreach (TextLine Line in Lines)
			{
				if (Line.Width > Width)
					Width = Line.Width;
			}

			// Width is the widest line and height is line count times TextHeight.
			return new Size(Width, InFont.TextHeight * Lines.Count);
		}
	
		/// <summary>
		/// Renders a line of text on the screen with a specified color.
		/// Draw must be called between Sprites.Begin and Sprites.End.
		/// </summary>
		/// <param name="InRenderer">Sprite renderer</param>
		/// <param name="InText">Text to draw</param>
		/// <param name="InFont">Font</param>
		/// <param name="InPosition">Position</param>
		/// <param name="InColor">Color</param>
		public static void DrawText(this SpriteRenderer InRenderer, string InText, SpriteFont InFont,
			Vector2 InPosition, Vector4 InColor)
		{
			if (InText == null)
				throw new ArgumentNullException(nameof(InText));

			DrawText(InRenderer, InText, InFont, ref InPosition, ref InColor);
		}

		/// <summary>
		/// Renders a line of text on the screen with a specified color.
		/// Draw must be called between Sprites.Begin and Sprites.End
		/// </summary>
		/// <param name="InRenderer">Sprite renderer</param>
		/// <param name="InText">Text to draw</param>
		/// <param name="InFont">Font</param>
		/// <param name="InBounds">Bounding rectangle</param>
		/// <param name="InForeColor">Color</param>
		/// <param name="InFlags">Text layout options</param>
		public static void DrawText(this SpriteRenderer InRenderer, string InText, SpriteFont InFont,
			Rectangle InBounds, Vector4 InForeColor, ETextFormatFlags InFlags)
		{
			if (InText == null)
				throw new ArgumentNullException(nameof(InText));

			// Empty or inverted bounds draw nothing and skip the layout work.
			if (InBounds.Width <= 0 || InBounds.Height <= 0)
				return;

			List<TextLine> Lines = GetLines(InText, InFont, ref InBounds, InFlags);
			DrawText(InRenderer, Lines, InFont, InBounds, InForeColor, InFlags);
		}

		/// <summary>
		/// Renders lines of text on the screen with a specified color.
		/// Draw must be called between Sprites.Begin and Sprites.End
		/// </summary>
		/// <param name="InRenderer">Sprite renderer</param>
		/// <param name="InLines">Lines of the text</param>
		/// <param name="InFont">Font type</param>
		/// <param name="InBounds">Bounding rectangle</param>
		/// <param name="InForeColor">The color used for rendering</param>
		/// <param name="InFlags">Text layout options</param>
		public static void DrawText(this SpriteRenderer InRenderer, List<TextLine> InLines, SpriteFont InFont,
			Rectangle InBounds, Vector4 InForeColor, ETextFormatFlags InFlags)
		{
			if (InRenderer == null)
				throw new ArgumentNullException(nameof(InRenderer));
			if (InLines == null)
				throw new ArgumentNullException(nameof(InLines));
			if (InFont == null)
				throw new ArgumentNullException(nameof(InFont));

			Vector2 Position = Vector2.Zero;
			
			// Initial Y bound based on draw flags
			int Y = GetY(ref InBounds, InFont.TextHeight * InLines.Count, InFlags);

			// Initial line to start drawing from
			int Line = Math.Max((InBounds.Y - Y) / InFont.TextHeight, 0);

			Vector4 ActualColor = InForeColor;

			for (var i = Line; i < InLines.Count; i++)
			{
				// Block of text
				TextLine CurrentLine = InLines[i];

				// Dont draw if height is at the end
				Position.Y = Y + InFont.TextHeight * i;
				// Later lines only move further down, so the first one past the bottom ends the
				// loop.
				if (Position.Y >= InBounds.Bottom)
					break;

				// Dont draw if height is above the beginning
				if (Position.Y <= InBounds.Top - InFont.TextHeight)
					continue;

				// The colour is reset for each line, so a colour code only affects the rest of its
				// own line.
				ActualColor = InForeColor;
				Position.X = GetX(ref InBounds, CurrentLine.Width, InFlags);
				DrawText(InRenderer, CurrentLine.Text, InFont, ref Position, ref ActualColor);
			}
		}

		/// <summary>
		/// Gets information about the visible portion of the line of text.
		/// </summary>
		/// <param name="InText">Input text</param>
		/// <param name="InFont">Font</param>
		/// <param name="InBounds">Bounding rectangle</param>
		/// <param name="InOffset">Current offset</param>
		/// <returns>Information about visible text</returns>
		public static VisibleTextInfo GetVisibleTextInfo(string InText, SpriteFont InFont, Rectangle InBounds, Point InOffset)
		{
			return GetVisibleTextInfo(InText, InFont, ref InBounds, InOffset.X);
		}

		/// <summary>
		/// Gets the closest character index to a point on the formatted text.
		/// </summary>
		/// <param name="InText">Text to search in</param>
		/// <param name="InFont">Font</param>
		/// <param name="InX">Mouse x</param>
		/// <param name="InOffset">Current offset</param>
		public static int GetCharacterIndex(string InText, SpriteFont InFont, int InX, int InOffset = 0)
		{
			CharacterInfo CharInfo;
			
			int Start = 0;
			int Width = 0;
			int CurrentItemXAdvance = 0;
			int LastXAdvance = 0;
			int SpaceXAdvance = 0;
			
			// If font has a space charinfo, keep record of space xadvance
			if (InFont.TryGetCharacterInfo(SPACE_BYTE, out CharInfo))
				SpaceXAdvance = CharInfo.XAdvance;

			 // Process every character
			for (int i = 0; i < InText.Length; ++i)
			{
				int Char = (PassChar != DEFAULT_PASS_CHAR) ? PassChar : InText[i];

				// Handle color change codes
				if (Char == COLOR_CODE_BYTE)
				{
					i += 3;
					continue;
				}

				// Handle advance offsets for space and tab characters
				if (Char == TAB_BYTE)
				{
					// The tab advance is measured at the left edge of the current character, which
					// is Width plus the second half of the previous glyph.
					CurrentItemXAdvance = GetTabXAdvance(InOffset + Width + LastXAdvance, SpaceXAdvance);
				}
				else if (!InFont.TryGetCharacterInfo(Char, out CharInfo))
				{
					continue;
				}
				else
				{
					CurrentItemXAdvance = CharInfo.XAdvance;
				}

				if (i > 0)
					Width += InFont.GetKerningAmount(InText[i - 1], Char);

				// Advance offsets for last character
				int HalfXAdvance = CurrentItemXAdvance >> 1;
				// Each glyph is split into halves so the index changes at the middle of a glyph.
				// Example: advances 10 and 8 give Width 5, then 5+5+4 = 14, so x = 12 returns
				// index 1.
				Width += LastXAdvance + HalfXAdvance;
				LastXAdvance = CurrentItemXAdvance - HalfXAdvance;

				// Stop at this character if width is greater than X
				if (Width >= InX)
					break;

				// Start is the index after the last character whose midpoint lies left of InX.
				Start = i + 1;
			}
			
			// When InX lies past the middle of the last glyph this is InText.Length.
			return Start;
		}

		/// <summary>
		/// Gets the closest character index to a point on the formatted text.
		/// </summary>
		/// <param name="InText">Text to search in</param>
		/// <param name="InFont">Font</param>
		/// <param name="InProposedSize">Proposed size</param>
		/// <param name="InFlags">Flags</param>
		/// <param name="InPosition">Position</param>
		/// <returns></returns>
		public static int GetCharacterIndex(string InText, SpriteFont InFont, Size InProposedSize,
			ETextFormatFlags InFlags, Point InPosition)
		{
			var Bounds = new Rectangle(Point.Empty, InProposedSize);
			var Lines = GetLines(InText, InFont, ref Bounds, InFlags);

			int Y = GetY(ref Bounds, InFont.TextHeight * Lines.Count, InFlags);

			// Current line list (it clamps 0 at min and count - 1 at max)
			var LineIndex = MathHelper.Clamp((InPosition.Y - Y) / InFont.TextHeight, 0, Lines.Count - 1);
			// The clamp above maps a point above or below the text to the first or last line.
			var Line = Lines[LineIndex];

			// Index of the first character of the chosen line within the whole text. Split lines
			// dropped their newline characters, so each earlier line counts one more.
			int LineStart = 0;
			bool IsSplit = !InFlags.HasFlag(ETextFormatFlags.WordBreak);
			for (int i = 0; i < LineIndex; ++i)
				LineStart += Lines[i].Text.Length + (IsSplit ? 1 : 0);

			// X is made relative to the aligned start of the chosen line before searching it.
			return LineStart + GetCharacterIndex(Line.Text, InFont, InPosition.X - GetX(ref Bounds, Line.Width, InFlags), 0);
		}
	
		private static List<TextLine> GetLines(string InText, SpriteFont InFont, ref Rectangle InBounds,
			ETextFormatFlags InFlags)
		{
			var Lines = new List<TextLine>();

			// Is single-line text
			if (InFlags.HasFlag(ETextFormatFlags.SingleLine) || !InFlags.HasFlag(ETextFormatFlags.WordBreak))
			{
				string[] Split = InText.Split(NEW_LINE);

				if (InFlags.HasFlag(ETextFormatFlags.SingleLine))
				{
					Lines.Add(new TextLine(InFont, Split[0]));
				}
				else
				{
					foreach (string Line in Split)
						Lines.Add(new TextLine(InFont, Line));
				}

				return Lines;
			}

			// Is multi-line text
			int CurrentBreakPoint = -1;
			int CharsProcessed = 0;
			int Width = 0;
			int WidthBreakPoint = 0;
			int XAdvance = 0;

			CharacterInfo CharInfo;

			for (int i = 0; i < InText.Length; ++i)
			{
				int Char = InText[i];

				// Color change codes take no width
				if (Char == COLOR_CODE_BYTE)
				{
					i += 3;
					continue;
				}

				// Special case if character is a new line
				if (Char == NEW_LINE)
				{
					CurrentBreakPoint = -1;
					// A newline forces a break, and the width up to it becomes the width of the
					// ending line.
					WidthBreakPoint = Width;
				}
				else if (InFont.TryGetCharacterInfo(Char, out CharInfo))
				{
					// Advance width by character
					if (i > 0)
						XAdvance = InFont.GetKerningAmount(InText[i - 1], Char);

					// Until a space is seen, WidthBreakPoint is the width before the current
					// character, so a line with no space breaks just before the character that
					// overflows.
					if (CurrentBreakPoint == -1)
						WidthBreakPoint = Width;

					Width += XAdvance + CharInfo.XAdvance;
				}
				else
				{
					continue;
				}

				// Determine whether to break or not
				if (Width > InBounds.Width || Char == NEW_LINE)
				{
					// The break goes after the last space if one was seen; otherwise it goes at
					// the overflowing character, which then starts the next line.
					int EndIndex = InFlags.HasFlag(ETextFormatFlags.WordBreak) && CurrentBreakPoint != -1
						? CurrentBreakPoint
						: i;

					Lines.Add(new TextLine(InText.Substring(CharsProcessed, EndIndex - CharsProcessed), WidthBreakPoint));
					CurrentBreakPoint = -1;
					CharsProcessed = EndIndex;
					// Only the width of the text after the break point carries over into the next
					// line.
					Width -= WidthBreakPoint;
				}
				else if (Char == SPACE_BYTE)
				{
					// The break point is just after the space, so the space stays at the end of
					// the finished line.
					CurrentBreakPoint = i + 1;
					WidthBreakPoint = Width;
				}
			}
			
			// The remainder always forms the final line, even when it is empty.
			Lines.Add(new TextLine(InText.Substring(CharsProcessed, InText.Length - CharsProcessed), Width));

			return Lines;
		}

		private static VisibleTextInfo GetVisibleTextInfo(string InText, SpriteFont InFont, ref Rectangle InBounds,
			int InOffsetX)
		{
			VisibleTextInfo Ret = new VisibleTextInfo();

			// Empty text or zero-size bounds give a default info with Start and Length at 0.
			if (string.IsNullOrEmpty(InText) || InBounds.Width == 0 || InBounds.Height == 0)
				return Ret;

			Ret.OffsetX = InOffsetX;

			// Loop until we pass the bounding rectangle
			for (int i = 0; i < InText.Length; i++)
			{
				int Char = InText[i];

				// Handle color change codes
				if (Char == COLOR_CODE_BYTE)
				{
					i += 3;
					continue;
				}

				if (!InFont.TryGetCharacterInfo(Char, out CharacterInfo Info))
					continue;

				// Advance location by character
				if (i > 0)
					InOffsetX += InFont.GetKerningAmount(InText[i - 1], Char);

				InOffsetX += Info.XAdvance;

				// Dont show the text if start offset is below 0
				if (InOffsetX < 0)
				{
					// Characters ending left of 0 are counted into Start. OffsetX keeps the x
					// where the next character begins.
					Ret.OffsetX = InOffsetX;
					++Ret.Start;
					continue;
				}

				// Dont show text when end offset passes the surface boundary
				if (InOffsetX - Info.XAdvance >= InBounds.Width)
					break;

				// Details, how many characters can be displayed
				++Ret.Length;
			}
			
			return Ret;
		}

		private static int GetX(ref Rectangle InBounds, int InWidth, ETextFormatFlags InFlags)
		{
			// Right
			if (InFlags.HasFlag(ETextFormatFlags.Right))
				return InBounds.Right - InWidth + DrawOffset.X;

			// Center
			if (InFlags.HasFlag(ETextFormatFlags.HorizontalCenter))
				return InBounds.Left + (InBounds.Width / 2) - (InWidth / 2) + DrawOffset.X;

			// Left
			return InBounds.Left + DrawOffset.X;
		}

		private static int GetY(ref Rectangle InBounds, int InHeight, ETextFormatFlags InFlags)
		{
			// Bottom
			if (InFlags.HasFlag(ETextFormatFlags.Bottom))
				return InBounds.Bottom - InHeight + DrawOffset.Y;

			// Middle
			if (InFlags.HasFlag(ETextFormatFlags.VerticalCenter))
				return InBounds.Top + (InBounds.Height / 2) - (InHeight / 2) + DrawOffset.Y;

			// Top
			return InBounds.Top + DrawOffset.Y;
		}

		private static int GetTabXAdvance(int InX, int InSpaceXAdvance)
		{
			int Adv = InSpaceXAdvance * TabWidth;
			// Distance to the next tab stop. A position exactly on a stop advances a full stop.
			// Example: space 8, TabWidth 4 gives stops every 32, so from x 40 the advance is 24.
			return Adv - (InX % Adv);
		}

		private static void DrawText(SpriteRenderer InRenderer, string InText, SpriteFont InFont,
			ref Vector2 InPosition, ref Vector4 OutColor)
		{
			Vector2 CurrentPosition = InPosition;
			// Tab stops are measured from where this line starts, not from the window edge.
			int PositionXStart = (int)InPosition.X;
			int SpaceXAdvance = 0;

			if (InFont.TryGetCharacterInfo(SPACE_BYTE, out CharacterInfo SpaceInfo))
				SpaceXAdvance = SpaceInfo.XAdvance;

			for (int i = 0; i < InText.Length; i++)
			{
				// Determine current character
				int Char = (PassChar != DEFAULT_PASS_CHAR) ? PassChar : InText[i];

				// Handle color code
				if (Char == COLOR_CODE_BYTE)
				{
					// Move onto next three character (RGB), if exists
					i += 3;
					// The colour is applied only if all three colour characters exist. A truncated
					// code is skipped with no change.
					if (i < InText.Length)
						OutColor = TextToColor(InText.Substring(i - 2, 3), OutColor.W);

					continue;
				}

				// Advance offsets for tab character
				if (Char == TAB_BYTE)
					CurrentPosition.X += GetTabXAdvance((int)(CurrentPosition.X - PositionXStart), SpaceXAdvance);
				
				// Characters with no glyph in the font take no space.
				if (!InFont.TryGetCharacterInfo(Char, out CharacterInfo Info))
					continue;

				// Advance offsets by character
				if (i > 0)
					CurrentPosition.X += InFont.GetKerningAmount(InText[i - 1], Char);

				// Do not render space character
				if (Char <= SPACE_BYTE)
				{
					// Space and control characters advance the pen but are not drawn.
					CurrentPosition.X += Info.XAdvance;
					continue;
				}

				// Draw the character
				Vector2 CharPos = new Vector2(CurrentPosition.X + Info.XOffset, CurrentPosition.Y + Info.YOffset);
				Vector2 CharSize = new Vector2(Info.Width, Info.Height);
				Rectangle SourceRect = new Rectangle((int)Info.X, (int)Info.Y, (int)Info.Width, (int)Info.Height);

				InRenderer.Draw(InFont.Texture, CharPos, CharSize, SourceRect, OutColor);

				// Advance draw X offset
				CurrentPosition.X += Info.XAdvance;
			}
		}

		private static Vector4 TextToColor(string InText, float InAlpha)
		{
			// The low byte of each character is its channel intensity; for example, char 255 gives
			// 1.0 and char 0 gives 0.
			var R = (byte)InText[0] / 255.0f;
			var G = (byte)InText[1] / 255.0f;
			var B = (byte)InText[2] / 255.0f;
			return new Vector4(R, G, B, InAlpha);
		}
	}
}
