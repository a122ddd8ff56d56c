/*
 * Holds the open votes of one kind and the rules that settle them. A player's ballot either opens
 * a new vote, which only a For ballot can do and only while MaxVotes allows, or updates a matching
 * vote, which is then recounted and checked against thresholds from the current player count.
 * Passing or failing removes the vote. While enabled, the manager listens to player connect,
 * disconnect and spectator changes, so ballots of players who leave are withdrawn and the votes
 * are checked again. Disabling unsubscribes and drops all votes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dalbeVia;
using dalbeVia.Config;

namespace Cuby
{
	public abstract class VoteManager : ICubyConfigClass
	{
		[ConfigVariable]
		public int MaxVotes { get; protected set; }
		[ConfigVariable]
		public byte PassPercentage { get; protected set; }
		
		[ConfigVariable]
		public bool SpectatorVote { get; protected set; }

		[ConfigVariable]
		public bool IsEnabled { get; protected set; }

		protected List<Vote> Votes;

		public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
		{
			SharedCore.SetConfigDefaults(this, InManager);
		}
		public virtual void SetConfigDefaults()
		{
			MaxVotes = 0; // 0 = infinite
			// The percentage of counted players that must vote For; GetRequiredVotes turns it into
			// counts.
			PassPercentage = 50;
			IsEnabled = true;
		}

		public virtual void SetLanguageDefaults()
		{
		}
		
		public virtual void HandlePlayerVote(Player InPlayer, Vote InVote, EVoteType InVoteType)
		{
			if(InPlayer == null || InPlayer.PlayerState == null || InVote == null)
				throw new ArgumentNullException();

			// Spectators' ballots are ignored unless SpectatorVote is set.
			if(!SpectatorVote && InPlayer.PlayerState.IsSpectator)
				return;

			var existingVote = GetExistingVote(InVote);
			if(existingVote == null)
			{
				// Only a For ballot can open a vote; an Against or Abstain ballot on a vote nobody
				// has started is dropped.
				if(InVoteType != EVoteType.For)
					return;

				if(MaxVotes != 0 && Votes.Count >= MaxVotes)
					return;

				// Create New Vote
				Votes.Add(existingVote = InVote);
			}

			// An unchanged ballot stops here, with no recount and no check.
			if(!existingVote.ChangePlayerVote(InPlayer.PlayerState, InVoteType))
				return;

			existingVote.CountVotes();

			CheckVote(InVote);
		}
		
		public virtual void RemoveVote(Vote InVote)
		{
			int index = Votes.IndexOf(InVote);
			if(index == -1)
				return;

			Votes.RemoveAt(index);
		}

		public virtual void ClearVotes()
		{
			Votes.Clear();
		}

		public void Enable()
		{
			if(IsEnabled)
				return;

			IsEnabled = true;
			OnEnabled();
		}

		public void Disable()
		{
			if(!IsEnabled)
				return;

			IsEnabled = false;
			OnDisabled();
		}

		protected VoteManager()
		{
			Votes = new List<Vote>();

			if(IsEnabled)
				OnEnabled();
		}

		protected virtual void OnEnabled()
		{
			PlayerState.PlayerConnected += PlayerConnected;
			PlayerState.PlayerDisconnected += PlayerDisconnected;
			PlayerState.SpectatorChanged += SpectatorChanged;
		}

		protected virtual void OnDisabled()
		{
			PlayerState.PlayerConnected -= PlayerConnected;
			PlayerState.PlayerDisconnected -= PlayerDisconnected;
			PlayerState.SpectatorChanged -= SpectatorChanged;

			ClearVotes();
		}

		protected virtual void CheckVote(Vote InVote)
		{
			int requiredVotesFor, requiredVotesAgainst;
			GetRequiredVotes(out requiredVotesFor, out requiredVotesAgainst);

			// The For threshold is tested first, so a vote that reaches both passes; a vote below
			// both stays open.
			if(InVote.ProCount >= requiredVotesFor)
				VotePassed(InVote);
			else if(InVote.ConCount >= requiredVotesAgainst)
				VoteFailed(InVote);
			else
				return;

			RemoveVote(InVote);
		}

		protected virtual void VotePassed(Vote InVote)
		{
		}
		protected virtual void VoteFailed(Vote InVote)
		{
		}

		protected virtual void PlayerConnected(object InSender, PlayerStateEventArgs InArgs)
		{
		}

		protected virtual void PlayerDisconnected(object InSender, PlayerStateEventArgs InArgs)
		{
			// The loop iterates over a copy because CheckVote may remove a vote from Votes. It
			// stops early once the manager is disabled, since disabling also clears Votes.
			foreach(var vote in Votes.ToList())
			{
				if(!IsEnabled)
					break;

				vote.RemovePlayerVote(InArgs.PlayerState);
				CheckVote(vote);
			}
		}

		protected virtual void SpectatorChanged(object InSender, PlayerStateEventArgs InArgs)
		{
			// When spectators may not vote, a spectator change withdraws the player's ballots as a
			// disconnect would.
			if(!SpectatorVote)
				PlayerDisconnected(InSender, InArgs);
		}

		protected virtual Vote GetExistingVote(Vote InVote)
		{
			foreach(var vote in Votes)
			{
				if(vote.Equals(InVote))
					return vote;
			}
			return null;
		}

		protected virtual void GetRequiredVotes(out int OutForVotes, out int OutAgainstVotes)
		{
			int playerCount = ServerCore.Game.NumPlayers;
			if(SpectatorVote)
				playerCount += ServerCore.Game.NumSpectators;

			// With 10 players and 50%, For needs (int)(10 × 0.5 + 1) = 6 and Against needs 10 − 6
			// + 1 = 5. The two thresholds add up to one more than the player count, so both cannot
			// be reached at once.
			OutForVotes = (int)(playerCount * (PassPercentage / 100f) + 1);
			OutAgainstVotes = playerCount - OutForVotes + 1;
		}
	}
}
