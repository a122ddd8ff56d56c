/*
 * Base for a poll where each player state holds at most one ballot, For or Against; choosing
 * Abstain withdraws it. ChangePlayerVote and RemovePlayerVote edit the ballots. CountVotes must
 * run afterwards to refresh ProCount and ConCount, which otherwise keep their last totals.
 */
using dalbeVia;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Collections.Generic;

namespace Cuby
{
	public abstract class Vote : IEquatable<Vote>
	{
		public Dictionary<PlayerState, EVoteType> Votes { get; private set; }

		public int ProCount { get; private set; }
		public int ConCount { get; private set; }

		protected Vote()
		{
			Votes = new Dictionary<PlayerState, EVoteType>();
		}

		public override int GetHashCode()
		{
			return ProCount.GetHashCode() ^ ConCount.GetHashCode();
		}

		public override bool Equals(object InObject)
		{
			return false;
		}

		public bool Equals(Vote InVote)
		{
			return false;
		}

		/// <summary>
		/// Returns true only when the ballots changed: a new For or Against, a switch, or a
		/// withdrawal. Repeating the current choice, or abstaining without a ballot, returns false.
		/// </summary>
		public virtual bool ChangePlayerVote(PlayerState InPS, EVoteType InVoteType)
		{
			if(InPS == null)
				throw new ArgumentNullException();

			EVoteType currVoteType;
			if(!Votes.TryGetValue(InPS, out currVoteType))
			{
				if(InVoteType == EVoteType.Abstain)
					return false;

				// Add vote
				Votes.Add(InPS, InVoteType);
				return true;
			}

			if(currVoteType == InVoteType)
				return false;

			if(InVoteType == EVoteType.Abstain)
			{
				// Remove vote
				Votes.Remove(InPS);
				return true;
			}

			// Change vote
			Votes[InPS] = InVoteType;
			return true;
		}

		public virtual void RemovePlayerVote(PlayerState InPS)
		{
			if(InPS == null)
				throw new ArgumentNullException();

			if(Votes.ContainsKey(InPS))
				Votes.Remove(InPS);
		}

		public virtual void CountVotes()
		{
			ProCount = ConCount = 0;
			// ChangePlayerVote never stores Abstain, so only For and Against entries are tallied
			// here.
			foreach(KeyValuePair<PlayerState, EVoteType> pair in Votes)
			{
				if(pair.Value == EVoteType.For)
					ProCount++;
				else if(pair.Value == EVoteType.Against)
					ConCount++;
			}
		}
	}
}
