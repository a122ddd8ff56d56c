/*
 * A data block marking a player spawn point, with a team index, a vertical offset and a facing
 * direction. WriteData and ReadRev1 use the same 7-byte layout: byte, then three Int16 values.
 * GetStartPosition and GetStartRotation turn these values into world-space placement.
 */
using System.IO;
using System.Numerics;
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Net.Replication;

namespace Cuby {
  public class PlayerStart: DataBlock {
    /// <summary>
    /// The byte type limits this to 0–255.
    /// </summary>
    [ConfigVariable, Setting(Max = byte.MaxValue)]
    public byte TeamIndex { set; get; }

    /// <summary>
    /// Height offset.
    /// </summary>
    [ConfigVariable, Setting(Min = short.MinValue, Max = short.MaxValue)]
    public short HeightOffset { set; get; }

    /// <summary>
    /// Yaw rotation, in degrees.
    /// </summary>
    [ConfigVariable, Setting(Min = short.MinValue, Max = short.MaxValue)]
    public short YawDegrees { set; get; }

    /// <summary>
    /// Pitch rotation, in degrees.
    /// </summary>
    [ConfigVariable, Setting(Min = short.MinValue, Max = short.MaxValue)]
    public short PitchDegrees { set; get; }

    public PlayerStart(uint InPosition, ushort InTypeID): base(InPosition, InTypeID) {
    }

    public override void SetConfigDefaults() {
      base.SetConfigDefaults();
    }

    public override void WriteData(BinaryWriter InWriter) {
      InWriter.Write(TeamIndex);
      InWriter.Write(HeightOffset);
      InWriter.Write(YawDegrees);
      InWriter.Write(PitchDegrees);
    }

    public override void ReadData(BinaryReader InReader, uint InRevision) {
      // Only revision 1 is read. Any other revision leaves the properties unchanged.
      if(InRevision == 1) {
        this.ReadRev1(InReader);
      }
    }

    public Vector3 GetStartPosition(CubyWorld InWorld) {
      // Half a block on every axis moves the point from the block's corner to its center, and
      // HeightOffset is then added on Y only.
      return InWorld.GetBlockPos(this.Position).ToSizedVector3() + Vector3.One * InWorld.BlockSize * 0.5f + Vector3.UnitY * this.HeightOffset;
    }

    public Quaternion GetStartRotation() {
      var YawRot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.DegreesToRadians(this.YawDegrees));
      var PitchRot = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.DegreesToRadians(this.PitchDegrees));
      // With System.Numerics quaternions, PitchRot * YawRot applies the yaw rotation first and the
      // pitch second.
      return PitchRot * YawRot;
    }

    private void ReadRev1(BinaryReader InReader) {
      this.TeamIndex = InReader.ReadByte();
      this.HeightOffset = InReader.ReadInt16();
      this.YawDegrees = InReader.ReadInt16();
      this.PitchDegrees = InReader.ReadInt16();
    }
  }
}
