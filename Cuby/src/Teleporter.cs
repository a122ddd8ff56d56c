/*
 * A data block that, when touched on a client, moves an actor to another teleporter chosen by the
 * world. The target's center plus its height offset gives the new position, and its yaw and pitch
 * are combined with the actor's current rotation. Address, Target, offsets, angles and the
 * velocity flag are serialized as two length-prefixed strings, three Int16 values and a bool, in
 * the same order by WriteData and ReadRev1. Touch plays a success sound or a failure sound
 * depending on whether the actor accepts the destination.
 */
using System.IO;
using System.Numerics;
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby {
  public class Teleporter: DataBlock {
    /// <summary>
    /// Setting's Max of 32 applies to Address and Target alike.
    /// </summary>
    [ConfigVariable, Setting(Max = 32)]
    public string Address { set; get; }

    [ConfigVariable, Setting(Max = 32)]
    public string Target { set; get; }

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

    /// <summary>
    /// Velocity is cleared on arrival when either the source or the target teleporter has this set.
    /// </summary>
    [ConfigVariable, Setting]
    public bool ResetVelocity { set; get; }

    public string TeleportSoundName { get; private set; }
    public string TeleportFailedSoundName { get; private set; }

    public Teleporter(uint InPosition, ushort InTypeID): base(InPosition, InTypeID) {
      this.TeleportSoundName = "Content/Sounds/Game/Teleport.ogg";
      this.TeleportFailedSoundName = "Content/Sounds/Game/TeleportFailed.ogg";
    }

    public override void SetConfigDefaults() {
      base.SetConfigDefaults();
      // Both strings start empty rather than null, since BinaryWriter.Write(string) throws on
      // null.
      this.Address = this.Target = string.Empty;
    }

    public override void WriteData(BinaryWriter InWriter) {
      InWriter.Write(this.Address);
      InWriter.Write(this.Target);
      InWriter.Write(this.HeightOffset);
      InWriter.Write(this.YawDegrees);
      InWriter.Write(this.PitchDegrees);
      InWriter.Write(this.ResetVelocity);
    }

    public override void ReadData(BinaryReader InReader, uint InRevision) {
      // Only revision 1 is read. Other revisions leave the properties unchanged.
      if(InRevision == 1) {
        this.ReadRev1(InReader);
      }
    }

    public override bool Touch(Actor InActor, bool InWasTeleported) {
      base.Touch(InActor, InWasTeleported);
      // Returns true without teleporting in these cases: when not running as a client, for a null
      // actor, for an actor that cannot use teleporters, or when this touch follows a teleport.
      // The last case stops an actor landing on a teleporter from being sent on immediately.
      if(SharedCore.RepManager.NetMode != ENetMode.Client || InActor == null || !InActor.CanUseTeleporter || InWasTeleported == true) {
        return true;
      }
      var TargetTeleporter = SharedCore.World.GetTargetTeleporter(this);
      if(TargetTeleporter == null) {
        return true;
      }
      var NewPosition = TargetTeleporter.GetTeleportPosition(SharedCore.World);
      var NewRotation = TargetTeleporter.GetTeleportRotation();
      // The target's yaw and pitch are applied on top of the actor's existing rotation, not in
      // place of it.
      NewRotation = InActor.Rotation * NewRotation;
      // A rejected destination plays the failure sound, and the actor stays put.
      if(!InActor.CanTeleportTo(NewPosition)) {
        InActor.PlaySound(this.TeleportFailedSoundName);
        return true;
      }
      if(this.ResetVelocity || TargetTeleporter.ResetVelocity) {
        // Zeroes velocity before the move, so the actor arrives at rest.
        InActor.AddImpact(Vector3.Zero, true);
      }
      InActor.Teleport(NewPosition, NewRotation);
      InActor.PlaySound(this.TeleportSoundName);
      // False is returned only when the teleport actually happened. Every other path returns true.
      return false;
    }

    public Vector3 GetTeleportPosition(CubyWorld InWorld) {
      // Block center plus HeightOffset on Y. For example, a HeightOffset of 10 places the actor 10
      // units above the center of the target block.
      return InWorld.GetBlockPos(this.Position).ToSizedVector3() + Vector3.One * InWorld.BlockSize * 0.5f + Vector3.UnitY * this.HeightOffset;
    }

    public Quaternion GetTeleportRotation() {
      var YawRot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.DegreesToRadians(this.YawDegrees));
      var PitchRot = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.DegreesToRadians(this.PitchDegrees));
      // The yaw rotation is applied first and the pitch second, as in PlayerStart.
      return PitchRot * YawRot;
    }

    private void ReadRev1(BinaryReader InReader) {
      this.Address = InReader.ReadString();
      this.Target = InReader.ReadString();
      this.HeightOffset = InReader.ReadInt16();
      this.YawDegrees = InReader.ReadInt16();
      this.PitchDegrees = InReader.ReadInt16();
      this.ResetVelocity = InReader.ReadBoolean();
    }
  }
}
