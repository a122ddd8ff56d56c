/*
 * A data block that holds map-wide values: author, version, block size, light direction and color,
 * sky color and fog. Its defaults give a block size of 57, white light along (-1, -1, -1), and sky
 * and fog in cornflower blue. WriteData and ReadRev1 must keep the same field order and types.
 * After a read, the world is told to apply the values when this block is its active settings.
 */
using System;
using System.IO;
using dalbeVia.Config;
using dalbeVia.Core;

namespace Cuby
{
	public class MapSettings : DataBlock
	{
		#region Properties

		[ConfigVariable]
		[Setting(Max = 128)]
		public string Author
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Min = 1)]
		public uint Version
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Min = 1)]
		public uint BlockSize
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(ControlType = ESettingControlType.NumericUpDown, Min = int.MinValue, Max = int.MaxValue)]
		public float LightDirectionX
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(ControlType = ESettingControlType.NumericUpDown, Min = int.MinValue, Max = int.MaxValue)]
		public float LightDirectionY
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(ControlType = ESettingControlType.NumericUpDown, Min = int.MinValue, Max = int.MaxValue)]
		public float LightDirectionZ
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte LightColorRed
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte LightColorGreen
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte LightColorBlue
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte SkyColorRed
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte SkyColorGreen
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte SkyColorBlue
		{
			get;
			set;
		}

		/// <summary>
		/// Capped at 1 by its setting; the default is 0.
		/// </summary>
		[ConfigVariable]
		[Setting(ControlType = ESettingControlType.NumericUpDown, Max = 1)]
		public float FogStart
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte FogColorRed
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte FogColorGreen
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Max = 255)]
		public byte FogColorBlue
		{
			get;
			set;
		}

		#endregion
		#region Methods

		public MapSettings(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
		}

		#endregion

		#region Virtual Methods

		public override void SetConfigDefaults()
		{
			base.SetConfigDefaults();

			Author         = string.Empty;
			Version        = 1;
			BlockSize      = 57;
			// The chained assignment sets all three axes to -1.
			LightDirectionX = LightDirectionY = LightDirectionZ = -1f;
			LightColorRed  = LightColorGreen = LightColorBlue = 255;
			FogStart       = 0f;
			// Fog and sky start with the same color.
			FogColorRed    = SkyColorRed = Color.CornflowerBlue.R;
			FogColorGreen  = SkyColorGreen = Color.CornflowerBlue.G;
			FogColorBlue   = SkyColorBlue = Color.CornflowerBlue.B;
		}

		/// <summary>
		/// The layout is a string, two uints, three floats, six bytes, a float, then three bytes,
		/// and ReadRev1 reads it back in that order.
		/// </summary>
		public override void WriteData(BinaryWriter InWriter)
		{
			InWriter.Write(Author);
			InWriter.Write(Version);
			InWriter.Write(BlockSize);
			InWriter.Write(LightDirectionX);
			InWriter.Write(LightDirectionY);
			InWriter.Write(LightDirectionZ);
			InWriter.Write(LightColorRed);
			InWriter.Write(LightColorGreen);
			InWriter.Write(LightColorBlue);
			InWriter.Write(SkyColorRed);
			InWriter.Write(SkyColorGreen);
			InWriter.Write(SkyColorBlue);
			InWriter.Write(FogStart);
			InWriter.Write(FogColorRed);
			InWriter.Write(FogColorGreen);
			InWriter.Write(FogColorBlue);
		}

		public override void ReadData(BinaryReader InReader, uint InRevision)
		{
			// Any other revision reads nothing and leaves every property, and the world's
			// settings, as they were.
			switch(InRevision)
			{
				case 1: ReadRev1(InReader); break;
			}
		}

		#endregion

		void ReadRev1(BinaryReader InReader)
		{
			Author          = InReader.ReadString();
			Version         = InReader.ReadUInt32();
			BlockSize       = InReader.ReadUInt32();
			LightDirectionX = InReader.ReadSingle();
			LightDirectionY = InReader.ReadSingle();
			LightDirectionZ = InReader.ReadSingle();
			LightColorRed   = InReader.ReadByte();
			LightColorGreen = InReader.ReadByte();
			LightColorBlue  = InReader.ReadByte();
			SkyColorRed     = InReader.ReadByte();
			SkyColorGreen   = InReader.ReadByte();
			SkyColorBlue    = InReader.ReadByte();
			FogStart        = InReader.ReadSingle();
			FogColorRed     = InReader.ReadByte();
			FogColorGreen   = InReader.ReadByte();
			FogColorBlue    = InReader.ReadByte();

			// Only the instance the world currently uses as its Settings is passed to
			// UpdateSettings; any other MapSettings block just keeps the values it read.
			if(SharedCore.World.Settings == this)
			{
				SharedCore.World.UpdateSettings(this);
			}
		}
	}
}
