using System;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	/// <summary>
	/// The type of PlayerState used in the WarmupGameState.
	/// </summary>
	public abstract class WarmupPlayerState : PlayerState
	{
		#region Properties
		/// <summary>
		/// Whether this particular player is ready to start the game.
		/// </summary>
		[NetVariable(RepNotify = nameof(IsReadyRep), SendType = ENetSendType.Reliable)]
		public bool IsReady { get; set; }
		
		/// <summary>
		/// Called whenever this player has changed its ready state.
		/// </summary>
		public static event EventHandler IsReadyChanged;
		#endregion

		#region Methods
		/// <summary>
		/// Receiver side of IsReady. It raises IsReadyChanged only when the replicated value
		/// differs from the previous one.
		/// </summary>
		void IsReadyRep(object InLastValue)
		{
			bool LastValue = (bool) InLastValue;
			if(IsReady != LastValue)
			{
				IsReadyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override void SetSpectator(bool InIsSpectator)
		{
			WarmupGameState WGS = SharedCore.GameState as WarmupGameState;
			// Becoming a spectator during warm-up clears readiness first, so a spectator is never
			// counted as ready.
			if(WGS != null && WGS.IsWarmup && InIsSpectator)
				IsReady = false;

			base.SetSpectator(InIsSpectator);
		}
		#endregion

		#region Initialization
		protected WarmupPlayerState() {}
		protected WarmupPlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator) : base(InPlayerName, InIsGuest, InIsSpectator) {}

		protected override void Created()
		{
			base.Created();

			// The server seeds readiness: players joining after warm-up start ready, and players
			// joining during warm-up start not ready.
			if(IsServer)
			{
				WarmupGameState Game = SharedCore.GameState as WarmupGameState;
				if(Game != null)
				{
					IsReady = !Game.IsWarmup;
				}
			}
		}

		/// <summary>
		/// Called whenever this player would like to switch its ready state.
		/// </summary>
		[NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Server)]
		public void SetReady(bool InIsReady)
		{
			// Any mode other than Server forwards the request over the net as method 0 and stops.
			// The remaining checks and the broadcast run in the Server-targeted invocation.
			if(RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0, InIsReady);
				return;
			}

			// Spectators cannot toggle readiness, and repeating the current value does nothing.
			if(IsReady == InIsReady || IsSpectator) return;

			WarmupGameState Game = SharedCore.GameState as WarmupGameState;
			// Readiness only matters while a warm-up game state is running.
			if(Game == null || !Game.IsWarmup)
				return;

			IsReady = InIsReady;

			// Announces the change to everyone, then raises the local event, because a local
			// assignment does not trigger IsReadyRep.
			ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)(InIsReady ? GameMessage.ID.PlayerReady : GameMessage.ID.PlayerNotReady), this);
			IsReadyChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion
	}
}
