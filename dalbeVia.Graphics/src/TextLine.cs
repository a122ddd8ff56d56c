/*
 * Holds one line of text and its measured pixel width, and puts off measuring while the line is
 * invisible or has no font. Update measures when asked to, or when an earlier deferred call asked
 * for it; NeedsUpdate and UpdateSize record what is still pending, and changing Text triggers
 * Update.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public class TextLine
    {
        #region Properties
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                SetText(value);
            }
        }
        public int Start { get; set; }
        public int Width { get; set; }

        public bool NeedsUpdate { get; private set; }
        public bool UpdateSize { get; private set; }

        protected virtual SpriteFont Font
        {
            get
            {
                return _Font;
            }
        }
        #endregion

        #region Private properties
        private SpriteFont _Font;
        private string _Text;
        #endregion

        #region Constructors and destructors
        public TextLine(SpriteFont InFont, string InText)
        {
            _Font = InFont;
            Text = InText;

            // Setting Text has already called Update, so this repeats it only when that call was
            // deferred. A null InText matches the initial null field, so nothing is measured and
            // Width stays 0.
            if (NeedsUpdate) Update(-1, true);
        }
        /// <summary>
        /// Takes a width without measuring; no font is set, so later Update calls are deferred
        /// unless a subclass overrides Font.
        /// </summary>
        public TextLine(string InText, int InWidth)
        {
            _Text = InText;
            Width = InWidth;
        }
        #endregion

        #region Public methods
        public virtual bool Update(int InIndex, bool InSizeChanged)
        {
            if (IsVisible(InIndex) == false || Font == null)
            {
                NeedsUpdate = true;
                // The OR keeps a size request from an earlier deferred call pending until the line
                // is actually measured.
                UpdateSize |= InSizeChanged;

                return false;
            }

            if (InSizeChanged || UpdateSize)
            {
                Width = MeasureTextWidth(Text, Font);
            }

            NeedsUpdate = false;
            UpdateSize = false;

            return true;
        }
        #endregion

        #region Protected methods
        protected virtual int MeasureTextWidth(string InText, SpriteFont InFont)
        {
            // Measures with the font passed in.
            return TextRenderer.MeasureText(InText, InFont, 0).Width;
        }
        protected virtual bool IsVisible(int InIndex)
        {
            return true;
        }
        protected virtual void SetText(string InText)
        {
            if (_Text == InText)
            {
                return;
            }

            _Text = InText;
            Update(-1, true);
        }
        #endregion
    }
}
