using System;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	/// <summary>
	/// Network object that is created upon connect, then sends and replicates information
	/// common throughout the game, like the player's name, ping and anything else that can
	/// be shared across characters.
	/// </summary>
	public abstract class PlayerState : NetObject, IComparable
	{
		#region Public Events

		/// <summary>
		/// Called whenever a player connects.
		/// </summary>
		/// <remarks>
		/// Will also be called when the game starts and a PlayerState is
		/// already present.
		/// </remarks>
		public static event EventHandler<PlayerStateEventArgs> PlayerConnected;

		/// <summary>
		/// Called whenever a player disconnects.
		/// </summary>
		public static event EventHandler<PlayerStateEventArgs> PlayerDisconnected;

		/// <summary>
		/// Called whenever a player switches forms (from player to spec or the opposite).
		/// </summary>
		public static event EventHandler<PlayerStateEventArgs> SpectatorChanged;

		/// <summary>
		/// Called whenever a player becomes or stops being an administrator.
		/// </summary>
		public static event EventHandler<PlayerStateEventArgs> AdminChanged;

		/// <summary>
		/// Called whenever the pawn of this player has been possessed by another
		/// PlayerState.
		/// </summary>
		public event EventHandler<PawnEventArgs> PawnPossessed;

		/// <summary>
		/// Called whenever the Pawn of this player will stop being possessed by
		/// another PlayerState.
		/// </summary>
		public event EventHandler<PawnEventArgs> PawnUnPossessed;
		#endregion

		#region Properties
		/// <summary>
		/// The name of the player that's unique across the server.
		/// </summary>
		[NetVariable(OnlyInitial = true, SendType = ENetSendType.Reliable)]
		public string PlayerName { get; private set; }

		/// <summary>
		/// Whether the player is a steam client or not.
		/// </summary>
		[NetVariable(OnlyInitial = true, SendType = ENetSendType.Reliable)]
		public bool IsGuest { get; private set; }

		/// <summary>
		/// The identifier string for this player.
		/// </summary>
		public string GUID => PlayerName;
		
		/// <summary>
		/// The connection latency in milliseconds.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public float Ping { get; private set; }

		/// <summary>
		/// The amount of points this player has acquired during this game.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public int Score { get; set; }

		/// <summary>
		/// The index of the team this player is currently a part of.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public byte TeamIndex { get; set; }

		/// <summary>
		/// Whether this player is in spectator mode.
		/// </summary>
		[NetVariable(RepNotify = nameof(IsSpectatorRep), SendType = ENetSendType.Reliable)]
		public bool IsSpectator { get; private set; }
		
		/// <summary>
		/// Whether this player has full admin rights.
		/// </summary>
		/// <remarks>Admins typically have more power in the server's console.</remarks>
		[NetVariable(RepNotify = nameof(IsAdminRep), SendType = ENetSendType.Reliable)]
		public bool IsAdmin { get; private set; }
		#endregion
		
		#region Methods

		/// <summary>
		/// Runs on receivers when the replicated spectator flag arrives, with the previous value
		/// boxed as an object. It fires only when the value really changed, so duplicate updates
		/// raise nothing.
		/// </summary>
		void IsSpectatorRep(object InLastValue)
		{
			bool LastValue = (bool) InLastValue;
			if(IsSpectator == LastValue)
				return;

			OnSpectatorChanged();
			SpectatorChanged?.Invoke(this, new PlayerStateEventArgs(this));
		}

		/// <summary>
		/// Replicated counterpart of SetAdmin for receivers. Unlike SetAdmin, this path also calls
		/// OnAdminChanged before raising the event.
		/// </summary>
		void IsAdminRep(object InLastValue)
		{
			bool LastValue = (bool) InLastValue;
			if(IsAdmin == LastValue)
				return;

			OnAdminChanged();
			AdminChanged?.Invoke(this, new PlayerStateEventArgs(this));
		}

		/// <summary>
		/// Update the information in this state.
		/// </summary>
		public virtual void Tick(float InDeltaTime)
		{
			// Only the server reads the connection's ping. Clients get the value through
			// replication, so the ping a client shows lags by one send.
			if(IsServer)
				Ping = NetOwner.Ping;
		}

		/// <summary>
		/// Called whenever a pawn is possessed by this PlayerState.
		/// </summary>
		public virtual void OnPawnPossessed(Pawn InPawn)
		{
			PawnPossessed?.Invoke(this, new PawnEventArgs(InPawn));
		}

		/// <summary>
		/// Called whenever a pawn is no longer being possessed by this PlayerState.
		/// </summary>
		public virtual void OnPawnUnPossessed(Pawn InPawn)
		{
			PawnUnPossessed?.Invoke(this, new PawnEventArgs(InPawn));
		}

		/// <summary>
		/// Switches between spectator mode and player mode.
		/// </summary>
		public virtual void SetSpectator(bool InIsSpectator)
		{
			if(IsSpectator == InIsSpectator)
				return;

			IsSpectator = InIsSpectator;

			OnSpectatorChanged();
			SpectatorChanged?.Invoke(this, new PlayerStateEventArgs(this));
		}

		/// <summary>
		/// Sets the administrator status for this player.
		/// </summary>
		public virtual void SetAdmin(bool InIsAdmin)
		{
			if(IsAdmin == InIsAdmin)
				return;

			IsAdmin = InIsAdmin;

			AdminChanged?.Invoke(this, new PlayerStateEventArgs(this));
		}

		/// <summary>
		/// Sorts in descending score order: a higher score compares as smaller, so it comes first.
		/// A null or non-PlayerState argument sorts after this one. Equal scores return 0, so their
		/// order after List.Sort is not fixed.
		/// </summary>
		public int CompareTo(object InObject)
		{
			PlayerState InPS = InObject as PlayerState;
			if(InPS == null || InPS.Score > Score)
			{
				return 1;
			}
			else if(InPS.Score < Score)
			{
				return -1;
			}
			return 0;
		}
		#endregion

		#region Initialization
		protected PlayerState() {}
		/// <summary>
		/// Guest names get an "@" prefix, so a guest can never clash with a non-guest of the same
		/// base name. Because GUID returns PlayerName, the prefix is also part of the identifier.
		/// </summary>
		protected PlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator)
		{
			if(InIsGuest)
				InPlayerName = "@" + InPlayerName;

			PlayerName = InPlayerName;
			IsGuest = InIsGuest;
			IsSpectator = InIsSpectator;
		}
		
		protected override void Created()
		{
			base.Created();

			// Registers in the shared list before PlayerConnected fires, so handlers already see
			// this state in SharedCore.PlayerStates.
			SharedCore.PlayerStates.Add(this);

			PlayerConnected?.Invoke(this, new PlayerStateEventArgs(this));
		}

		protected override void Destroyed()
		{
			base.Destroyed();

			// Passes a null pawn so instance listeners get a final unpossess notice before they
			// are detached below.
			OnPawnUnPossessed(null);

			SharedCore.PlayerStates.Remove(this);

			PlayerDisconnected?.Invoke(this, new PlayerStateEventArgs(this));

			// Instance handlers are cleared last, after the disconnect notice, so nothing keeps
			// this destroyed state's subscribers alive.
			PawnPossessed = null;
			PawnUnPossessed = null;
		}

		/// <summary>
		/// Called whenever the spectator flag has changed.
		/// </summary>
		protected virtual void OnSpectatorChanged() {}

		/// <summary>
		/// Called whenever the administrator flag has changed.
		/// </summary>
		protected virtual void OnAdminChanged() {}
		#endregion
	}
}
