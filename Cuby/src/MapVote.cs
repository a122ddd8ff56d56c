/*
 * An immutable map vote key made of vote type, game type and map id, with equality over all three
 * fields. A separate mutable class pairs one such key with a tally.
 */
using dalbeVia;
using System;

namespace Cuby
{
	public class MapVote : IEquatable<MapVote>
	{
		public readonly byte VoteType;
		public readonly byte GameTypeID;
		public readonly ushort MapID;

		public MapVote(byte VoteType, byte GameTypeID, ushort MapID)
		{
			this.VoteType = VoteType;
			this.GameTypeID = GameTypeID;
			this.MapID = MapID;
		}

		public override int GetHashCode()
		{
			// XOR of the three fields. Different keys can share a hash, and Equals still tells
			// them apart.
			return VoteType.GetHashCode() ^GameTypeID.GetHashCode() ^ MapID.GetHashCode();
		}

		public override bool Equals(object Obj)
		{
			if(!(Obj is MapVote))
				return false;
			return Equals((MapVote)Obj);
		}

		public bool Equals(MapVote MV)
		{
			return MV.VoteType == VoteType && MV.GameTypeID == GameTypeID && MV.MapID == MapID;
		}
	}

	public class MapVoteCounter
	{
		public MapVote Vote;
		public ushort Counter;
	}
}
