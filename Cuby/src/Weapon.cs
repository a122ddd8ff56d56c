/*
 * Base for items that a HumanPawn holds and fires. Exec commands choose a weapon by group index
 * (directly, or next or previous with wrap-around) and start or stop a fire mode. Methods prefixed
 * Server forward themselves through NetCall when not on the server. The server then checks the
 * holder, and Tick drives each WeaponFire's cooldown. Holder comes from Owner at creation, and the
 * first weapon created for an empty hand becomes selected.
 */
using System;
using System.Collections.Generic;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public abstract class Weapon : Item
	{
		/// <summary>
		/// Indexed by the fire mode byte passed to Fire and StopFire; there are two slots by
		/// default, and either may be null.
		/// </summary>
		public WeaponFire[] FireModes;

		public bool IsSelected
		{
			get { return Holder != null && Holder.Weapon == this; }
		}

		public HumanPawn Holder { get; protected set; }

		public override void Tick(float InDeltaTime)
		{
			if (!IsServer)
				return;
			// The set stops a WeaponFire object placed in several slots from being checked more
			// than once per tick.
			HashSet<WeaponFire> DoneModes = new HashSet<WeaponFire>();
			foreach (WeaponFire FireMode in FireModes)
				if (FireMode != null && !DoneModes.Contains(FireMode))
				{
					FireMode.CheckFire(InDeltaTime);
					DoneModes.Add(FireMode);
				}
		}

		public override bool CanExecuteCommand()
		{
			// Only the holder's selected weapon accepts commands.
			if (Holder == null || Holder.Weapon != this)
				return false;
			return base.CanExecuteCommand();
		}

		public virtual void OnSelected() { }

		public virtual void OnUnselected() { }

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			FireModes = new WeaponFire[2];
		}

		protected override void Created()
		{
			base.Created();
			Holder = Owner as HumanPawn;
			// Selects itself when the holder has no weapon yet.
			if (!Holder.IsDisposed && Holder.Weapon == null)
				SwitchWeapon(this);
		}

		protected override void Destroyed()
		{
			base.Destroyed();
			// Clears the holder's selection if this weapon was the one selected.
			if (!Holder.IsDisposed && Holder.Weapon == this)
				SwitchWeapon(null);
		}

		/// <summary>
		/// Walks the holder's inventory by GroupIndex, skipping non-weapons and itself. Next picks
		/// the lowest group at or above its own, Prev the highest at or below, First the lowest
		/// strictly below, Last the highest at or above, and Index the first group equal to
		/// InSearchIndex. Ties keep the first found, except Last, which keeps the final one.
		/// Example: with its own group 2 and others at 1, 3 and 5, Next gives 3 and Prev gives 1.
		/// </summary>
		protected Weapon FindWeapon(EWeaponSearchType InSearchType, byte InSearchIndex = 0)
		{
			Weapon SelectedWeapon = null;
			Item CurrentItem = Holder.Inventory;
			while (CurrentItem != null)
			{
				Weapon CurrentWeapon = CurrentItem as Weapon;
				// Advanced before the skip checks, so skipped items still move the loop on.
				CurrentItem = CurrentItem.NextItem;
				if (CurrentWeapon == null || CurrentWeapon == this)
					continue;
				if (InSearchType == EWeaponSearchType.Next && (CurrentWeapon.GroupIndex < GroupIndex || (SelectedWeapon != null && CurrentWeapon.GroupIndex >= SelectedWeapon.GroupIndex)))
					continue;
				if (InSearchType == EWeaponSearchType.Prev && (CurrentWeapon.GroupIndex > GroupIndex || (SelectedWeapon != null && CurrentWeapon.GroupIndex <= SelectedWeapon.GroupIndex)))
					continue;
				if (InSearchType == EWeaponSearchType.First && (CurrentWeapon.GroupIndex >= GroupIndex || (SelectedWeapon != null && CurrentWeapon.GroupIndex >= SelectedWeapon.GroupIndex)))
					continue;
				if (InSearchType == EWeaponSearchType.Last && (CurrentWeapon.GroupIndex < GroupIndex || (SelectedWeapon != null && CurrentWeapon.GroupIndex < SelectedWeapon.GroupIndex)))
					continue;
				if (InSearchType == EWeaponSearchType.Index && CurrentWeapon.GroupIndex != InSearchIndex)
					continue;
				SelectedWeapon = CurrentWeapon;
				if (InSearchType == EWeaponSearchType.Index)
					break;
			}
			return SelectedWeapon;
		}

		protected void SwitchWeapon(Weapon InWeapon)
		{
			// Does nothing for the current weapon and refuses a weapon held by another pawn.
			if (Holder.Weapon == InWeapon || (InWeapon != null && InWeapon.Holder != Holder))
				return;
			if (Holder.Weapon != null)
			{
				// The old weapon stops firing before it is deselected.
				Holder.Weapon.StopAllFireModes();
				Holder.Weapon.OnUnselected();
			}
			Holder.Weapon = InWeapon;
			Holder.Weapon?.OnSelected();
			// A client applies the change locally and also asks the server to make it.
			if (IsClient)
				ServerSwitchWeapon(InWeapon);
		}

		protected void StopAllFireModes()
		{
			foreach (WeaponFire FireMode in FireModes)
				if (FireMode != null)
					FireMode.IsFiring = false;
		}

		[ExecMethod]
		public virtual bool SwitchWeapon(byte InGroupIndex)
		{
			Weapon SelectedWeapon = FindWeapon(EWeaponSearchType.Index, InGroupIndex);
			if (SelectedWeapon != null)
				SwitchWeapon(SelectedWeapon);
			return true;
		}

		[ExecMethod]
		public virtual bool NextWeapon()
		{
			Weapon SelectedWeapon = FindWeapon(EWeaponSearchType.Next);
			// With nothing at or above its group, it wraps to the lowest group; own 5 with others
			// at 1 and 3 gives 1.
			if (SelectedWeapon == null)
				SelectedWeapon = FindWeapon(EWeaponSearchType.First);
			if (SelectedWeapon != null)
				SwitchWeapon(SelectedWeapon);
			return true;
		}

		[ExecMethod]
		public virtual bool PrevWeapon()
		{
			Weapon SelectedWeapon = FindWeapon(EWeaponSearchType.Prev);
			if (SelectedWeapon == null)
				SelectedWeapon = FindWeapon(EWeaponSearchType.Last);
			if (SelectedWeapon != null)
				SwitchWeapon(SelectedWeapon);
			return true;
		}

		[ExecMethod]
		public virtual bool Fire(byte InMode)
		{
			// Sends the holder's current aim so the server fires in the direction the client had.
			ServerStartFire(InMode, Holder.Yaw, Holder.Pitch);
			return true;
		}

		[ExecMethod]
		public virtual bool StopFire(byte InMode)
		{
			ServerStopFire(InMode);
			return true;
		}

		[NetMethod(Target = ENetMode.Server)]
		protected virtual void ServerStartFire(byte InMode, float InClientYaw, float InClientPitch)
		{
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0, InMode, InClientYaw, InClientPitch);
				return;
			}
			// Ignored unless this weapon is still selected and the mode index exists.
			if (Holder.Weapon != this || InMode >= FireModes.Length)
				return;
			WeaponFire FireMode = FireModes[InMode];
			if (FireMode == null || FireMode.IsFiring)
				return;
			// Only one mode fires at a time; the others stop first.
			StopAllFireModes();
			Holder.SetYawPitch(InClientYaw, InClientPitch);
			FireMode.IsFiring = true;
			// A zero delta fires at once if the cooldown is over, rather than waiting for the next
			// Tick.
			FireMode.CheckFire(0.0f);
		}

		[NetMethod(Target = ENetMode.Server)]
		protected virtual void ServerStopFire(byte InMode)
		{
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(1, InMode);
				return;
			}
			if (Holder.Weapon != this || InMode >= FireModes.Length)
				return;
			WeaponFire FireMode = FireModes[InMode];
			if (FireMode != null && FireMode.IsFiring)
				FireMode.IsFiring = false;
		}

		[NetMethod(Target = ENetMode.Server)]
		protected virtual void ServerSwitchWeapon(Weapon InWeapon)
		{
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(2, InWeapon);
				return;
			}
			SwitchWeapon(InWeapon);
		}
	}

	public abstract class WeaponFire
	{
		public Weapon Weapon;

		public float FireDelay;
		public float NextFireTime;
		public bool IsFiring;

		/// <summary>
		/// Counts NextFireTime down. On the tick it reaches zero it is clamped and does not fire;
		/// the next tick with IsFiring set fires and restarts the delay. Example: FireDelay 1 with
		/// ticks of 0.4 gives fire, 0.6, 0.2, 0, fire.
		/// </summary>
		public virtual void CheckFire(float InDeltaTime)
		{
			if (NextFireTime > 0.0f)
			{
				NextFireTime -= InDeltaTime;
				if (NextFireTime < 0.0f)
					NextFireTime = 0.0f;
				return;
			}
			if (!IsFiring)
				return;
			NextFireTime = FireDelay;
			Fire();
		}

		/// <summary>
		/// Subclasses override this to act on a shot; the base does nothing.
		/// </summary>
		public virtual void Fire() { }

		protected WeaponFire(Weapon InWeapon)
		{
			Weapon = InWeapon;
			FireDelay = 1.0f;
			NextFireTime = 0.0f;
			IsFiring = false;
		}
	}
}
