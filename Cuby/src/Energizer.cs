/*
 * A block that heals pawns touching it on the server and saves its heal amount as one 32-bit
 * integer.
 */
using System.IO;
using dalbeVia.Config;

namespace Cuby
{
	public class Energizer : DataBlock
	{
		#region Properties

		[ConfigVariable]
		[Setting]
		public int Health
		{
			get;
			set;
		}

		public string HealSoundName
		{
			get;
			private set;
		}

		#endregion
		#region Methods

		public Energizer(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
			HealSoundName = "Content/Sounds/Game/Heal.ogg";
		}

		#endregion

		#region Virtual Methods

		public override void SetConfigDefaults()
		{
			base.SetConfigDefaults();

			Health     = 100;
		}

		public override void WriteData(BinaryWriter InWriter)
		{
			InWriter.Write(Health);
		}

		public override void ReadData(BinaryReader InReader, uint InRevision)
		{
			// Only revision 1 is read; any other revision leaves Health as it was.
			switch(InRevision)
			{
				case 1: ReadRev1(InReader); break;
			}
		}

		public override bool Touch(Actor InActor, bool InWasTeleported)
		{
			base.Touch(InActor, InWasTeleported);

			// Only the server heals, and a Health of zero or less turns healing off; actors that
			// are not a DestructiblePawn are ignored.
			if(SharedCore.RepManager.NetMode == dalbeVia.Net.Replication.ENetMode.Server && Health > 0)
			{
				var pawn = InActor as DestructiblePawn;

				if(pawn != null)
				{
					pawn.Heal(Health);
					pawn.PlaySound(HealSoundName, 1f, false);
				}
			}

			return true;
		}

		#endregion

		void ReadRev1(BinaryReader InReader)
		{
			Health = InReader.ReadInt32();
		}
	}
}
