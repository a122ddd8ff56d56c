/*
 * A block that damages pawns touching it on the server and stores its damage as one 32-bit
 * integer.
 */
using System.IO;
using System.Numerics;
using dalbeVia.Config;

namespace Cuby
{
	public class Lava : DataBlock
	{
		#region Properties

		[ConfigVariable]
		[Setting]
		public int Damage
		{
			get;
			set;
		}

		#endregion
		#region Methods

		public Lava(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
		}

		#endregion

		#region Virtual Methods

		public override void SetConfigDefaults()
		{
			base.SetConfigDefaults();

			Damage = 100;
		}

		public override void WriteData(BinaryWriter InWriter)
		{
			InWriter.Write(Damage);
		}

		public override void ReadData(BinaryReader InReader, uint InRevision)
		{
			// Any revision other than 1 leaves Damage unchanged.
			switch(InRevision)
			{
				case 1: ReadRev1(InReader); break;
			}
		}

		public override bool Touch(Actor InActor, bool InWasTeleported)
		{
			base.Touch(InActor, InWasTeleported);

			if(SharedCore.RepManager.NetMode != dalbeVia.Net.Replication.ENetMode.Server)
			{
				return true;
			}

			var pawn = InActor as DestructiblePawn;
			// Actors that are not a DestructiblePawn give null here and take no damage; the damage
			// is passed with null and two zero vectors.
			pawn?.TakeDamage<LavaDamage>(Damage, null, Vector3.Zero, Vector3.Zero);

			return true;
		}

		#endregion

		void ReadRev1(BinaryReader InReader)
		{
			Damage = InReader.ReadInt32();
		}
	}
}
