/*
 * A spectator's weapon that either follows a non-spectating player or flies freely. The server
 * keeps the followed PlayerState, subscribes to its possession events, and moves the controller's
 * view target as that player gains or loses a pawn. Before switching back to its own pawn, it
 * teleports that pawn to the camera it was viewing, on both server and client, so free flight
 * resumes from that spot.
 */
using System.Numerics;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public class SpectatorWeapon : Weapon
	{
		/// <summary>
		/// The followed player's state; it is only changed through SetSpectatePS, so the event
		/// handlers stay paired with it.
		/// </summary>
		private PlayerState SpectatePS;

		public void SpectateNextPlayer()
		{
			// Runs on the server only; without a controller there is no view target to change.
			if (!IsServer || Holder.Controller == null)
				return;
			ServerSpectatePlayer(GetNextPlayer());
		}

		public void SpectateSelf(bool InTemporary)
		{
			if (!IsServer || Holder.Controller == null || Holder.Controller.ViewTarget == Holder)
				return;
			TeleportToViewTarget();
			ClientTeleportToViewTarget();
			Holder.Controller.SetViewTarget(Holder);
			// A temporary switch keeps the subscription, so the followed player's next
			// PawnPossessed moves the view back to them.
			if (InTemporary)
				return;
			SetSpectatePS(null);
		}

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			// Slot 0 spectates and slot 1 is free flight; group 1 places this weapon in the weapon
			// cycling order.
			FireModes[0] = new SpectateFire(this);
			FireModes[1] = new FreeFlightFire(this);
			GroupIndex = 1;
		}

		protected override void Destroyed()
		{
			base.Destroyed();
			// Drops the subscriptions so the followed state no longer calls into this weapon.
			SetSpectatePS(null);
		}

		/// <summary>
		/// Cycles through the non-spectators in SharedCore.PlayerStates. It returns the one after
		/// SpectatePS, wraps to the first when SpectatePS is last or absent, takes the first when
		/// nobody is followed, and returns null when nobody plays. Example: with B, C and D
		/// playing, following C gives D and following D gives B.
		/// </summary>
		private PlayerState GetNextPlayer()
		{
			PlayerState EmergencyPlayerState = null;
			bool IsNewPlayer = SpectatePS == null;
			bool FirstPlayerFound = false;
			foreach (PlayerState TempPlayerState in SharedCore.PlayerStates)
			{
				if (TempPlayerState.IsSpectator)
					continue;
				if (FirstPlayerFound)
					return TempPlayerState;
				if (TempPlayerState == SpectatePS)
					FirstPlayerFound = true;
				if (EmergencyPlayerState == null)
				{
					EmergencyPlayerState = TempPlayerState;
					if (IsNewPlayer)
						break;
				}
			}
			return EmergencyPlayerState;
		}

		/// <summary>
		/// Linear search for the pawn owned by the followed player; returns null when they have
		/// none.
		/// </summary>
		private Pawn FindCurrentViewTarget()
		{
			foreach (Actor TempActor in SharedCore.Actors)
				if (TempActor is Pawn && (TempActor as Pawn).PlayerState != null && (TempActor as Pawn).PlayerState == SpectatePS)
					return (Pawn)TempActor;
			return null;
		}

		private void TeleportToViewTarget()
		{
			// Stops when there is no controller or the view target has no root component.
			if (Holder.Controller?.ViewTarget.RootComponent == null)
				return;
			Vector3 CamPos;
			Quaternion CamRot;
			Holder.Controller.ViewTarget.GetView(out CamPos, out CamRot);
			Holder.Teleport(CamPos, CamRot);
		}

		private void SetSpectatePS(PlayerState InPS)
		{
			// Passing the current value does nothing, and the old state is unsubscribed before the
			// new one is subscribed, so handlers are never added twice.
			if (SpectatePS == InPS)
				return;
			if (SpectatePS != null)
			{
				SpectatePS.PawnPossessed -= ViewTarget_Possessed;
				SpectatePS.PawnUnPossessed -= ViewTarget_UnPossessed;
			}
			SpectatePS = InPS;
			if (SpectatePS != null)
			{
				SpectatePS.PawnPossessed += ViewTarget_Possessed;
				SpectatePS.PawnUnPossessed += ViewTarget_UnPossessed;
			}
		}

		private void ViewTarget_Possessed(object InSender, PawnEventArgs InArgs)
		{
			Holder.Controller?.SetViewTarget(InArgs.Pawn);
		}

		private void ViewTarget_UnPossessed(object InSender, PawnEventArgs InArgs)
		{
			// If the followed player lost a pawn while still playing, the switch is temporary and
			// waits for their next pawn; if they became a spectator, the follow ends.
			if (InSender is PlayerState)
				SpectateSelf(!(InSender as PlayerState).IsSpectator && InArgs.Pawn != null);
		}

		[ExecMethod]
		private bool Fly(bool InGhost)
		{
			// Only a successful mode change on a client is mirrored to the server; the command
			// counts as handled either way.
			if ((Holder?.Movement as HumanPawnMovementComponent)?.Fly(InGhost) == true)
			{
				if (IsClient)
					ServerFly(InGhost);
			}
			return true;
		}

		[NetMethod(Target = ENetMode.Client)]
		private void ClientTeleportToViewTarget()
		{
			// Off a client the call is forwarded through NetCall; on a client the local pawn is
			// moved.
			if (RepManager.NetMode != ENetMode.Client)
				NetCall(3);
			else
				TeleportToViewTarget();
		}

		[NetMethod(Target = ENetMode.Server)]
		private void ServerFly(bool InGhost)
		{
			if (RepManager.NetMode != ENetMode.Server)
				NetCall(4, InGhost);
			else
				Fly(InGhost);
		}

		/// <summary>
		/// Follows InPS, as chosen in SpectatorForm or by SpectateNextPlayer.
		/// </summary>
		[NetMethod(Target = ENetMode.Server)]
		public void ServerSpectatePlayer(PlayerState InPS)
		{
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(5, InPS);
				return;
			}
			if (Holder.Controller == null)
				return;
			// Null clears the follow and keeps the current view. Otherwise the view goes to the
			// followed pawn, or to the own pawn until PawnPossessed fires if none exists yet.
			SetSpectatePS(InPS);
			if (SpectatePS == null)
				return;
			Pawn ViewTarget = FindCurrentViewTarget() ?? Holder;
			Holder.Controller.SetViewTarget(ViewTarget);
		}
	}
}
