/*
 * Describes a bitmap font: a glyph texture, a text height, per-character layout records keyed by
 * integer character ID, and an optional two-level kerning table. Both lookups throw
 * ObjectDisposedException after disposal, and disposing the font also disposes its texture, so the
 * font owns the texture it is given.
 */
using System;
using System.Collections.Generic;

using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Per-glyph record whose narrow field types bound the values: offsets and advance must fit in
    /// -128..127, and width and height in 0..255.
    /// </summary>
    public class CharacterInfo
    {
        public short X;
        public short Y;
        public byte Width;
        public byte Height;
        public sbyte XOffset;
        public sbyte YOffset;
        public sbyte XAdvance;
    }
    public sealed class SpriteFont : CoreDisposable
    {
        public Texture2D Texture { get; private set; }
        public int TextHeight { get; private set; }

        private Dictionary<int, CharacterInfo> _CharacterInfos;
        /// <summary>
        /// The outer key is the first character ID and the inner key is the one that follows it;
        /// this may be null, which means no kerning.
        /// </summary>
        private Dictionary<int, Dictionary<int, sbyte>> _KerningPairs;

        public SpriteFont(Texture2D InTexture, int InTextHeight, Dictionary<int, CharacterInfo> InCharacterInfos, Dictionary<int, Dictionary<int, sbyte>> InKerningPairs)
        {
            Texture = InTexture;
            TextHeight = InTextHeight;

            _CharacterInfos = InCharacterInfos;
            _KerningPairs = InKerningPairs;
        }
        
        public int GetKerningAmount(int InFirstCharID, int InSecondCharID)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("SpriteFont");
            }

            if (_KerningPairs == null)
            {
                return 0;
            }

            Dictionary<int, sbyte> Info;
            sbyte Amount;
            // A missing first or second entry means the pair has no adjustment.
            if (!_KerningPairs.TryGetValue(InFirstCharID, out Info) || !Info.TryGetValue(InSecondCharID, out Amount))
            {
                return 0;
            }

            return Amount;
        }
        public bool TryGetCharacterInfo(int InCharID, out CharacterInfo OutCharacterInfo)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("SpriteFont");
            }

            return _CharacterInfos.TryGetValue(InCharID, out OutCharacterInfo);
        }

        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
            {
                Texture?.Dispose();
            }
        }
    }
}
