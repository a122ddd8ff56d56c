using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cuby
{
	/// <summary>
	/// The base class responsible for holding game data.
	/// </summary>
	public abstract class GameState : Actor
	{
		#region NETWORK VARIABLES

		/// <summary>
		/// Name of game displayed in game browser and elsewhere.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public string GameName { get; set; }

		/// <summary>
		/// How many seconds are remaining on the game timer.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable, RepNotify = nameof(OnRemainingSecondsRep))]
		public int RemainingSeconds { get; set; }

		/// <summary>
		/// The server's map pool (SharedCore.MapList) as names, one a line, in MapVote.MapID order.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public string MapNames { get; set; }
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Scoreboard class to use in HUD.
		/// </summary>
		public virtual Type ScoreBoardClass { get { return typeof(ScoreBoard); } }

		/// <summary>
		/// Class type for HUD to use with this GameState.
		/// </summary>
		public virtual Type HUDClass { get { return typeof(HUD); } }

		/// <summary>
		/// List of teams in the game.
		/// </summary>
		public List<Team> TeamList { get; private set; }
		#endregion

		#region METHODS

		#region HANDLERS

		/// <summary>
		/// Runs when the remaining seconds replicate. It does nothing if there is no local player
		/// or HUD.
		/// </summary>
		protected virtual void OnRemainingSecondsRep(object InLastValue)
		{
			// Update HUD's remaining seconds.
			HUD hud = GameCore.Player?.HUD;
			hud?.SetRemainingSeconds(RemainingSeconds);
		}
		#endregion
		#endregion

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			GameName = MapNames = string.Empty;
			TeamList = new List<Team>();
		}

		protected override void Created()
		{
			base.Created();

			// Only one GameState is registered at a time. Creating another replaces the reference.
			SharedCore.GameState = this;

			// Only the server sets the name. Clients get it through replication.
			if (IsServer)
			{
				GameName = ServerCore.Game.Name;
				MapNames = string.Join("\n", (SharedCore.MapList ?? new string[0]).Select(System.IO.Path.GetFileNameWithoutExtension));
			}
		}

		protected override void Destroyed()
		{
			base.Destroyed();

			// Clear out teams.
			for (int i = TeamList.Count - 1; i >= 0; --i)
				TeamList[i].Dispose();

			// Cleared last so that team disposal can still reach the game state.
			SharedCore.GameState = null;
		}
	}
}
