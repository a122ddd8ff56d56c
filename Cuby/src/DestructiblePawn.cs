	/*
	 * Gives a pawn health. Damage lowers it, and at zero or below the pawn dies through Die, with
	 * the instigator's owning player as killer; Heal and SetHealth cap it at MaxHealth. On the
	 * server, landing turns downward speed beyond FallDamageSpeed into FellDamage. Subclasses can
	 * reduce or cancel damage in ModifyDamage before it is subtracted.
	 */
	using System;
	using System.Numerics;
	using dalbeVia;
	using dalbeVia.Core;
	using dalbeVia.Net;
	using dalbeVia.Net.Replication;
	
	namespace Cuby;
	
	public abstract class DestructiblePawn : Pawn
	{
		/// <summary>
		/// Replicated only to connections that IsValidPawnInfoReceiver accepts.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced, ConditionMethod = nameof(IsValidPawnInfoReceiver))]
		public int Health
		{
			get;
			private set;
		}
		
		public virtual int MaxHealth
			=> 100;
		
		public String HitSoundName
		{
			get;
			protected set;
		}
		
		public float FallDamageSpeed
		{
			get;
			protected set;
		}

		public virtual Boolean IsValidPawnInfoReceiver(NetConnection InReceiver)
		{
			Player player = SharedCore.GetPlayer(InReceiver);
			
			// The owning connection always qualifies; any other connection qualifies only if its
			// player is a spectator.
			return InReceiver == NetOwner || (player != null && player.PlayerState.IsSpectator);
		}
		
		public override void HitFloor(Block InBlock, Vector3 InHitNormal)
		{
			if (IsServer)
				TakeFallDamage();
			
			base.HitFloor(InBlock, InHitNormal);
		}
		
		public virtual void Heal(int InHealth)
		{
			if (InHealth <= 0)
				return;
			
			Health = Math.Min(Health + InHealth, MaxHealth);
		}
		
		public virtual void TakeDamage<T>(int InDamage, Pawn InInstigatedBy, Vector3 InHitLocation, Vector3 InMomentum) where T : DamageType
		{
			if (InDamage <= 0)
				return;
			
			ModifyDamage<T>(ref InDamage, InInstigatedBy);
			
			// ModifyDamage may have lowered the damage to zero or below, so it is checked again.
			if (InDamage <= 0)
				return;

			Health -= InDamage;
			
			if (Health <= 0)
				Die<T>(InInstigatedBy?.Owner as Player);
			else
			{
				Velocity += InMomentum;
				PlaySound(HitSoundName);
			}
		}
		
		public virtual void TakeFallDamage()
		{
			if (Velocity.Y >= -FallDamageSpeed)
				return;
			
			// Damage grows with the speed past the threshold. With FallDamageSpeed 1200 and
			// Velocity.Y −1800: −100 × (−600) / 1200 = 50, and −2400 gives 100. The cast
			// truncates.
			Int32 damage = (Int32) (-100F * (Velocity.Y + FallDamageSpeed) / FallDamageSpeed);

			TakeDamage<FellDamage>(damage, null, Vector3.Zero, Vector3.Zero);
		}
		
		public void SetHealth(Int32 InHealth)
			=> Health = MathHelper.Clamp(InHealth, 0, MaxHealth);
		
		protected DestructiblePawn() {}
		
		protected DestructiblePawn
		(
			Vector3 InPosition,
			Quaternion InRotation
		) : base( InPosition, InRotation ) {}
		
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			
			FallDamageSpeed = 1200.0F;
			// MaxHealth is virtual, so a subclass's override sets the starting health.
			Health = MaxHealth;
		}

		protected virtual void ModifyDamage<T>(ref Int32 OutDamage, Pawn InInstigatedBy) where T : DamageType
		{
		}
	}
