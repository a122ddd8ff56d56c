/*
 * A vote to kick one player. Two kick votes are equal when they target the same player, whatever
 * ballots each holds.
 */
using dalbeVia;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public class KickVote : Vote
	{
		public Player Target { get; private set; }

		public KickVote(Player InTarget)
		{
			Target = InTarget;
		}

		public override int GetHashCode()
		{
			return Target.GetHashCode() ^ base.GetHashCode();
		}

		public override bool Equals(object InObject)
		{
			return Equals(InObject as KickVote);
		}

		public bool Equals(KickVote InVote)
		{
			if(InVote == null)
				return false;

			return InVote.Target == Target;
		}

	}
}
