/*
 * Loads a sprite font from a compressed stream. The stream is decompressed into memory, a binary
 * header with the "BMF" signature and version 3 is checked, and the numbered blocks are parsed
 * into character infos and kerning pairs. Every byte after the last accepted block is loaded as
 * the font's texture through the content manager. Kerning pairs go to the SpriteFont only when
 * ApplyKerning is set, and that flag is also the default when no options are given.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

internal class SpriteFontLoader : ContentLoader<SpriteFontOptions>
{
    public SpriteFontLoader(ContentManager InManager)
        : base(InManager)
    {
        LoadType = typeof(SpriteFont);
    }

    public override IDisposable Load(Stream InData, SpriteFontOptions InOptions)
    {
        // With no options, kerning is applied.
        var actual_options = InOptions ?? new SpriteFontOptions(ESpriteFontFlags.ApplyKerning);

        using var decompressed_font_data = new MemoryStream();
        Zip.Decompress(InData, decompressed_font_data);
        // The stream must be rewound after decompression, or the reader would start at the end.
        decompressed_font_data.Position = 0;

        var char_infos   = new Dictionary<int, CharacterInfo>();
        var kerning_pair = new Dictionary<int, Dictionary<int, sbyte>>();
        using (var reader = new BinaryReader(decompressed_font_data))
        {
            var text_height = ParseData(reader, char_infos, kerning_pair);
            // The image is everything after the parsed blocks; this depends on ParseData moving
            // back over the block-type byte it rejected.
            var image_data  = new byte[decompressed_font_data.Length - decompressed_font_data.Position];
            decompressed_font_data.Read(image_data, 0, image_data.Length);
            using var image_data_stream = new MemoryStream(image_data);

            var texture = ParseTexture(image_data_stream);
            if (texture == null || char_infos == null)
            {
                return null;
            }

            return new SpriteFont(texture, text_height, char_infos, actual_options.Flags.HasFlag(ESpriteFontFlags.ApplyKerning) ? kerning_pair : null);
        }
    }

    /// <summary>
    /// Returns the text height, which is the largest Height plus YOffset over all characters.
    /// </summary>
    protected virtual int ParseData(BinaryReader InReader, Dictionary<int, CharacterInfo> InCharacterInfos, Dictionary<int, Dictionary<int, sbyte>> InKerningPairs)
    {
        // The 4-byte header needs 4 bytes; a shorter stream throws EndOfStreamException.
        if (InReader.BaseStream.Length - InReader.BaseStream.Position < 4)
        {
            throw new EndOfStreamException();
        }

        if (InReader.ReadByte() != 'B' || InReader.ReadByte() != 'M' || InReader.ReadByte() != 'F' || InReader.ReadByte() != 3)
        {
            throw new FormatException();
        }

        var text_height = 0;

        const byte NUM_INFOS = 5;
        // Blocks must come in order 1, 2, 3 and so on, and no type above NUM_INFOS is accepted.
        byte expected_block_type = 1;

        while (InReader.BaseStream.Position < InReader.BaseStream.Length)
        {
            var block_type = InReader.ReadByte();
            if (block_type != expected_block_type || block_type > NUM_INFOS)
            {
                // The rejected byte belongs to the image data, so the position moves back before
                // stopping.
                InReader.BaseStream.Position--;
                break;
            }

            // Each block is a type byte followed by a 4-byte length and then the block's bytes.
            var block_length = InReader.ReadInt32();
            expected_block_type++;

            if (block_type == (byte)EFontBlockType.CharacterInfos)
            {
                ParseCharacterInfos(InReader, block_length, InCharacterInfos, ref text_height);
            }
            else if (block_type == (byte)EFontBlockType.KerningPairs)
            {
                ParseKerningPairs(InReader, block_length, InKerningPairs);
            }
            else
            {
                // Blocks other than character infos and kerning pairs are skipped by their length.
                InReader.BaseStream.Position += block_length;
            }
        }

        return text_height;
    }

    /// <summary>
    /// Reads fixed 20-byte records, so a 200-byte block gives 10 characters. Each record has a
    /// 4-byte character id, seven 2-byte fields and 2 bytes that are skipped.
    /// </summary>
    protected virtual void ParseCharacterInfos(BinaryReader InReader, int InBlockLength, Dictionary<int, CharacterInfo> InCharacterInfos, ref int OutTextHeight)
    {
        const int CHARACTER_INFO_SIZE = 20;
        var       num_character_infos = InBlockLength / CHARACTER_INFO_SIZE;
        for (var i = 0; i < num_character_infos; i++)
        {
            var character_index = InReader.ReadInt32();
            var character_info = new CharacterInfo
            {
                X        = InReader.ReadInt16(),
                Y        = InReader.ReadInt16(),
                Width    = (byte)InReader.ReadInt16(),
                Height   = (byte)InReader.ReadInt16(),
                XOffset  = (sbyte)InReader.ReadInt16(),
                YOffset  = (sbyte)InReader.ReadInt16(),
                XAdvance = (sbyte)InReader.ReadInt16()
            };

            // A character id that appears twice throws, because Add does not replace entries.
            InCharacterInfos.Add(character_index, character_info);

            // For example, Height 20 with YOffset 5 raises the text height to 25.
            if (character_info.Height + character_info.YOffset > OutTextHeight)
            {
                OutTextHeight = character_info.Height + character_info.YOffset;
            }

            // Skips the last 2 bytes of the record, so the next read starts at the next 20-byte
            // record.
            InReader.BaseStream.Position += 2;
        }
    }

    /// <summary>
    /// Reads 10-byte records of two 4-byte character ids and a 2-byte amount narrowed to sbyte. The
    /// pairs are grouped by first character; a repeated pair throws on Add.
    /// </summary>
    protected virtual void ParseKerningPairs(BinaryReader InReader, int InBlockLength, Dictionary<int, Dictionary<int, sbyte>> InKerningPairs)
    {
        const int KERNING_PAIR_SIZE = 10;
        var       num_kerning_pairs = InBlockLength / KERNING_PAIR_SIZE;
        for (var i = 0; i < num_kerning_pairs; i++)
        {
            var first  = InReader.ReadInt32();
            var second = InReader.ReadInt32();
            var amount = (sbyte)InReader.ReadInt16();

            if (!InKerningPairs.TryGetValue(first, out var kerning_pair))
            {
                kerning_pair = new Dictionary<int, sbyte>();
                InKerningPairs.Add(first, kerning_pair);
            }

            kerning_pair.Add(second, amount);
        }
    }

    /// <summary>
    /// Loads the image through the content manager with no texture flags set.
    /// </summary>
    protected virtual Texture2D ParseTexture(MemoryStream InData)
    {
        return Manager.Load<Texture2D>(InData, new TextureOptions(ETextureFlags.None));
    }
}
