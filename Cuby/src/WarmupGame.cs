using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using System;
using System.Linq;

namespace Cuby
{
	/// <summary>
	/// Class for handling warmup countdowns, and end countdowns.
	/// <para>Gamemodes should inherit from this game if they need warmup countdowns.</para>
	/// </summary>
	public abstract class WarmupGame : GameMode
	{
		#region CONFIG VARIABLES

		/// <summary>
		/// Seconds in between end of warmup and starting the game countdown.
		/// </summary>
		[ConfigVariable]
		protected int EndWarmupSeconds;

		#endregion

		#region INTERNAL VARIABLES

		/// <summary>
		/// Timer used in end warmup countdown.
		/// </summary>
		private TickTimer _EndwarmupTimer;

		/// <summary>
		/// Current count of end warmup countdown.
		/// </summary>
		private int _EndWarmupCounter = 0;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// In charge of warmup data.
		/// </summary>
		public WarmupGameState WarmupState { get { return State as WarmupGameState; } }

		#endregion

		#region METHODS

		public override void SetConfigDefaults()
		{
			base.SetConfigDefaults();

			EndWarmupSeconds = 5;
		}

		public override void Tick(float InDeltaTime)
		{
			base.Tick(InDeltaTime);

			_EndwarmupTimer.Tick(InDeltaTime);
		}

		protected override void SetupGame()
		{
			base.SetupGame();

			// The timer fires once per second, and each firing is one step of the end-warmup
			// countdown.
			_EndwarmupTimer = new TickTimer(1.0f);
			_EndwarmupTimer.Elapsed += EndwarmupTimer_Elapsed;

			// Leaving, switching to or from spectating, and changing ready state can each make
			// everyone ready, so all three trigger the check.
			PlayerState.PlayerDisconnected += WarmupGame_CheckReady;
			PlayerState.SpectatorChanged += WarmupGame_CheckReady;
			WarmupPlayerState.IsReadyChanged += WarmupGame_CheckReady;
		}

		protected override void Dispose(bool InDisposing)
		{
			base.Dispose(InDisposing);

			if (InDisposing)
			{
				// These unhook the same handlers attached in SetupGame. The events are static, so
				// a disposed game would otherwise still react to them.
				_EndwarmupTimer.Elapsed -= EndwarmupTimer_Elapsed;

				PlayerState.PlayerDisconnected -= WarmupGame_CheckReady;
				PlayerState.SpectatorChanged -= WarmupGame_CheckReady;
				WarmupPlayerState.IsReadyChanged -= WarmupGame_CheckReady;
			}
		}

		/// <summary>
		/// Don't score kill if warmup.
		/// </summary>
		protected override void ScoreKill(DamageType InDamageType, Player InKilled, Player InKiller)
		{
			// Kills made during warmup are never scored.
			if (!WarmupState.IsWarmup)
				base.ScoreKill(InDamageType, InKilled, InKiller);
		}

		protected virtual void RestartWarmup()
		{
			WarmupState.IsWarmup = true;

			// The loop resets each player's pawn class and kills the current pawn without damage,
			// so every player respawns fresh for the new warmup.
			for (int i = 0; i < SharedCore.Players.Count; ++i)
			{
				Player player = SharedCore.Players[i];

				player.PawnClass = DefaultPawnClass;

				player.Pawn?.Die<NoDamage>(null, false);

				WarmupPlayerState playerState = player.PlayerState as WarmupPlayerState;
				if (playerState != null)
					playerState.IsReady = false;
			} // for (players)
		}

		protected virtual void EndWarmup()
		{
			WarmupState.IsWarmup = false;

			// Every player state is cast to WarmupPlayerState here. Any other type would throw.
			for (int i = 0; i < SharedCore.PlayerStates.Count; ++i)
				((WarmupPlayerState)SharedCore.PlayerStates[i]).IsReady = true;

			_EndWarmupCounter = EndWarmupSeconds;

			_EndwarmupTimer.Start();
			// Runs the first tick at once, so the full count (for example 5) is sent without
			// waiting a second; later ticks send 4, 3, 2, 1 and then 0.
			EndwarmupTimer_Elapsed(_EndwarmupTimer, EventArgs.Empty);
		}

		#region HANDLERS

		private void EndwarmupTimer_Elapsed(object InSender, EventArgs InArgs)
		{
			// Only when the count reaches zero does this stop the timer and start the game. The
			// zero is still sent below, so clients see the countdown end.
			if (_EndWarmupCounter <= 0)
			{
				// Stop the timer and start the game.
				_EndwarmupTimer.Reset();

				StartGame();
			} // if (counter == 0)

			WarmupState.EndWarmupCounter = _EndWarmupCounter;

			// Decrement counter.
			if (_EndWarmupCounter > 0)
				--_EndWarmupCounter;
		}

		private void WarmupGame_CheckReady(object InSender, EventArgs InArgs)
		{
			// Any one of these being missing or false means there is no running warmup to end.
			// This covers events that fire during setup or teardown.
			if (!(InSender is PlayerState) || NumPlayers <= 0 || WarmupState == null || !WarmupState.IsWarmup || SharedCore.World == null)
				return;

			// Spectators are never counted. A match with only spectators and no unready players
			// ends the warmup straight away.
			if (SharedCore.PlayerStates.Cast<WarmupPlayerState>().Any(X => !X.IsSpectator && !X.IsReady))
				return;

			EndWarmup();
		}
		#endregion
		#endregion
	}
}
