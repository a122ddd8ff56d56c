/*
 * A block that, on the server, launches actors touching it with a configurable impulse. It saves
 * that impulse as three 32-bit integers followed by a bool.
 */
using System.IO;
using System.Numerics;
using dalbeVia.Config;

namespace Cuby
{
	public class JumpPad : DataBlock
	{
		#region Properties

		[ConfigVariable]
		[Setting(Min = int.MinValue, Max = int.MaxValue)]
		public int BoostX
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Min = int.MinValue, Max = int.MaxValue)]
		public int BoostY
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting(Min = int.MinValue, Max = int.MaxValue)]
		public int BoostZ
		{
			get;
			set;
		}

		[ConfigVariable]
		[Setting]
		public bool OverrideVelocity
		{
			get;
			set;
		}

		public string JumpPadSoundName
		{
			get;
			private set;
		}

		#endregion
		#region Methods

		public JumpPad(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
			JumpPadSoundName = "Content/Sounds/Game/JumpPad.ogg";
		}

		#endregion

		#region Virtual Methods

		public override void SetConfigDefaults()
		{
			base.SetConfigDefaults();

			// BoostX and BoostZ are not set here, so a fresh pad pushes straight along +Y by 1000.
			BoostY           = 1000;
			OverrideVelocity = true;
		}

		/// <summary>
		/// The field order must match ReadRev1.
		/// </summary>
		public override void WriteData(BinaryWriter InWriter)
		{
			InWriter.Write(BoostX);
			InWriter.Write(BoostY);
			InWriter.Write(BoostZ);
			InWriter.Write(OverrideVelocity);
		}

		public override void ReadData(BinaryReader InReader, uint InRevision)
		{
			switch(InRevision)
			{
				case 1: ReadRev1(InReader); break;
			}
		}

		public override bool Touch(Actor InActor, bool InWasTeleported)
		{
			base.Touch(InActor, InWasTeleported);

			// Skipped off the server, for a null actor, for actors that may not use jump pads, and
			// on a touch that comes from a teleport.
			if(SharedCore.RepManager.NetMode != dalbeVia.Net.Replication.ENetMode.Server || InActor == null || !InActor.CanUseJumpPad || InWasTeleported)
			{
				return true;
			}

			// The boost vector and OverrideVelocity are passed together to AddImpact.
			InActor.AddImpact(new Vector3(BoostX, BoostY, BoostZ), OverrideVelocity);
			InActor.PlaySound(JumpPadSoundName, 1f, false);

			return true;
		}

		#endregion

		void ReadRev1(BinaryReader InReader)
		{
			BoostX           = InReader.ReadInt32();
			BoostY           = InReader.ReadInt32();
			BoostZ           = InReader.ReadInt32();
			OverrideVelocity = InReader.ReadBoolean();
		}
	}
}
