	/*
	 * A networked actor a Player can possess, holding a singly linked inventory of items and a
	 * movement component created on the server that receives its floor, wall, velocity and impact
	 * callbacks. Die works only on the server: it plays the death sound, disposes the pawn,
	 * reports the death to the game and respawns the controller unless told not to. Destruction on
	 * the server empties the inventory and tells the controller. Peers without a net owner mirror
	 * the current movement mode from the replicated MovementType.
	 */
	using System;
	using System.Numerics;
	using dalbeVia;
	using dalbeVia.Audio;
	using dalbeVia.Core;
	using dalbeVia.Graphics;
	using dalbeVia.Net;
	using dalbeVia.Net.Replication;
	
	namespace Cuby;
	
	public abstract class Pawn : Actor
	{
		[NetVariable(SendType = ENetSendType.ReliableSequenced, RepNotify = nameof(OnMovementTypeRep))]
		public Type MovementType
		{
			get;
			set;
		}
		
		/// <summary>
		/// Created only on the server and sent only to the owner, where OnMovementRep sets it up.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyOwner = true, RepNotify = nameof(OnMovementRep))]
		public MovementComponent Movement
		{
			get;
			private set;
		}
		
		[NetVariable(SendType = ENetSendType.ReliableSequenced, RepNotify = nameof(OnPlayerStateRep))]
		public PlayerState PlayerState
		{
			get;
			private set;
		}
		
		public Player Controller
		{
			get;
			private set;
		}

		public Item Inventory
		{
			get;
			protected set;
		}
		
		public String DeathSoundName
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// Local mirror of the mode named by MovementType, kept only on peers without a net owner.
		/// </summary>
		protected MovementMode ReplicatedMovement;
		
		public override void Tick(Single InDeltaTime)
		{
			base.Tick( InDeltaTime );
			
			CheckSpace();
		}
		
		public virtual void RenderOverlay( SpriteRenderer InCanvas )
		{
			for ( Item current = Inventory; current != null; current = current.NextItem )
				current.RenderOverlay( InCanvas );
		}

		public override void HitFloor(Block InBlock, Vector3 InHitNormal)
			=> Movement?.HitFloor( InBlock, ref InHitNormal );

		public override void HitWall(Block InBlock, Vector3 InHitNormal)
			=> Movement?.HitWall( InBlock, ref InHitNormal );
		
		public override void PerformMove(Single InDeltaTime)
		{
			// Only pawns with a net owner run the base movement step.
			if ( NetOwner != null )
				base.PerformMove( InDeltaTime );
		}
		
		public virtual void Suicide()
			=> Die<SuicideDamage>(Owner as Player);
		
		public virtual void Die<T>( Player InKiller = null, Boolean InNoRespawn = false ) where T : DamageType
		{
			if ( IsDisposed || !IsServer )
				return;
			
			T type = ObjectManager.CreateInstance< T >();
			
			// If the damage type cannot be created, the pawn is left alive.
			if ( type == null )
				return;
			
			Player player = Controller;
			
			// The sound is played before Dispose, and the controller is kept before disposal
			// clears it.
			PlaySound( type.ModifyDeathSound( DeathSoundName ) );
			
			Dispose();
			
			ServerCore.Game.PawnDied( type, player, InKiller );
			
			// Only a possessed pawn respawns, and not when InNoRespawn is set.
			if ( player != null && !InNoRespawn )
				ServerCore.Game.SpawnPawn( player );
		}
		
		public virtual void PossessedBy( Player InPlayer )
		{
			Controller = InPlayer;
			
			if ( Controller != null )
			{
				// The player state is taken from the controller, and the pawn reports itself to
				// it.
				PlayerState = Controller.PlayerState;
				
				PlayerState?.OnPawnPossessed( this );
			}
		}
		
		public virtual void UnPossessed()
		{
			PlayerState?.OnPawnUnPossessed( this );
			
			Controller = null;
			PlayerState = null;
		}
		
		public virtual void GiveItem< T >() where T : Item
		{
			if ( IsServer )
				Spawn< T >();
		}
		
		public virtual void AddItem(Item InItem)
		{
			if ( IsDisposed || InItem == null )
				return;
			
			// New items are appended at the tail, so each add walks the whole list.
			if ( Inventory == null )
				Inventory = InItem;
			else
			{
				Item inventory = Inventory;
				
				while ( inventory.NextItem != null )
					inventory = inventory.NextItem;

				inventory.NextItem = InItem;
			}
		}

		public virtual void DelItem( Item InItem )
		{
			if ( InItem == null || Inventory == null )
				return;

			Item item = Inventory;

			// Removing the head moves Inventory to the next item. An item not in the list leaves
			// it unchanged.
			if ( item == InItem )
				Inventory = Inventory.NextItem;
			else
			{
				while ( item.NextItem != null )
				{
					if ( item.NextItem == InItem )
					{
						item.NextItem = item.NextItem.NextItem;
						return;
					}

					item = item.NextItem;
				}
			}
		}
		
		#region Protected/Internal API
		
		protected Pawn() {}
		
		protected Pawn(Vector3 InPosition, Quaternion InRotation) : this() {}
		
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			
			DeathSoundName = "Content/Sounds/Game/Death.ogg";
			
			NoCollision = false;
			NoTraceCollision = false;
			HasManualMovement = true;
		}

		protected override void Destroyed()
		{
			base.Destroyed();
			
			if ( IsServer )
			{
				// The loop ends only once Inventory becomes null, so each item's Dispose must take
				// it out of the list.
				while ( Inventory != null )
					Inventory.Dispose();
				
				Controller?.PawnDied( this );
			}
		}
		
		protected override void CreateDefaultComponents(Object[] InParams)
		{
			base.CreateDefaultComponents( InParams );

			if ( IsServer )
				Movement = CreateMovementComponent( InParams );
		}
		
		protected override void RootComponentCreated()
		{
			base.RootComponentCreated();
			
			if ( RootComponent is MeshComponent mesh )
				mesh.Mesh = GetMesh();
		}
		
		protected override SceneComponent CreateRootComponent(Object[] InParams)
			=> CreateComponent< PawnMeshComponent >( InParams );
		
		protected override InputComponent CreateInputComponent( Object[] InParams )
			=> CreateComponent< InputComponent >();
		
		protected virtual MovementComponent CreateMovementComponent( Object[] InParams )
			=> null;
		
		protected virtual Mesh GetMesh()
			=> null;
		
		protected virtual void OnMovementTypeRep( Object InLastValue )
		{
			// Owners and unchanged types are skipped.
			if ( NetOwner != null || MovementType == InLastValue as Type )
				return;
			
			ReplicatedMovement?.ReplicatedEnd( this );
			
			// The old mode has already ended, so a type that is not a MovementMode leaves no new
			// mode begun.
			if ( !MovementType.IsSubclassOf( typeof( MovementMode ) ) )
				return;
			
			ReplicatedMovement = ObjectManager.CreateInstance( MovementType, ECreateInstanceFlags.Public ) as MovementMode;
			ReplicatedMovement?.ReplicatedBegin( this );
		}

		protected virtual void OnMovementRep( Object InLastValue )
		{
			// Setup waits until the world is loaded.
			if ( SharedCore.World is { IsLoaded: true } )
				Movement?.SetupMovement();
		}
		
		protected virtual void OnPlayerStateRep( Object InLastValue )
		{
		}
		
		protected override void ModifyVelocity(Single InDeltaTime)
			=> Movement?.ModifyVelocity( InDeltaTime, ref Velocity );

		protected override void OnImpact()
		{
			base.OnImpact();
			
			Movement.OnImpact();
		}
		
		protected virtual void CheckSpace()
		{
			// Falling below Y = −1000 on the server kills the pawn with no killer.
			if ( IsServer && Position.Y <= -1000.0F )
				Die<SpaceDamage>();
		}
		
		#endregion
	}
