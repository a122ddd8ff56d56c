	/*
	 * Base for pawn movement components. Input handlers accumulate a direction vector, a raw
	 * vector and move-flag bits between moves, and the Consume methods read and clear them.
	 * Subclasses register MovementMode instances through CreateMode and implement the per-step
	 * move, velocity and collision callbacks. SetupMovement runs OnMovementSetup once per
	 * instance, and on a client it asks the server to do the same.
	 */
	using System;
	using System.Numerics;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using dalbeVia.Core;
	using dalbeVia.Net;
	using dalbeVia.Net.Replication;
	
	namespace Cuby;
	
	public abstract class MovementComponent : ActorComponent
	{
		#region Fields

		/// <summary>
		/// A read-only view over _ModeList, so it also shows modes added later.
		/// </summary>
		protected ReadOnlyCollection< MovementMode > Modes;
		protected Vector3 InputVector, RawInputVector;
		protected Byte MoveFlags;
		protected Boolean IsMovementSetup;
		
		private List< MovementMode > _ModeList;
		
		#endregion

		#region Public API

		public abstract void Move( Single InDeltaTime, EStepFlags InStepFlags );
		
		public abstract void ModifyVelocity( Single InDeltaTime, ref Vector3 InOutVelocity );
		
		public abstract void HitFloor( Block InBlock, ref Vector3 InHitNormal );
		
		public abstract void HitWall( Block InBlock, ref Vector3 InHitNormal );
		
		protected abstract void OnMovementSetup();
		
		public virtual Boolean CanUseJumpPad
			=> true;
		
		public MovementComponent()
		{
			_ModeList = new List< MovementMode >();
			
			Modes = _ModeList.AsReadOnly();
		}
		
		public virtual Vector3 ConsumeInputVector( ref Vector3 InOutVector )
		{
			// Normalizing keeps combined inputs from being faster: (1, 0, 1) becomes about (0.707,
			// 0, 0.707). A zero vector stays zero rather than being normalized.
			Vector3 result = InOutVector != Vector3.Zero ? Vector3.Normalize(InOutVector) : Vector3.Zero;
			
			InOutVector = Vector3.Zero;
			
			return result;
		}
		
		public virtual void TransformInputVector( Quaternion InRotation )
		{
			if ( InputVector == Vector3.Zero )
				return;
			
			// For a unit rotation the conjugate is its inverse, so this undoes InRotation on the
			// input.
			InputVector = Vector3.Transform( InputVector, Quaternion.Conjugate( InRotation ) );
		}
		
		public virtual void AddInputVector( Vector3 InVector )
			=> InputVector += InVector;
		
		public virtual void AddRawInputVector( Vector3 InVector )
			=> RawInputVector += InVector;
		
		public virtual Byte ConsumeMoveFlags()
		{
			Byte result = MoveFlags;
			
			MoveFlags = 0x00;
			
			return result;
		}
		
		public virtual void AddMoveFlags( Byte InFlags )
			=> MoveFlags |= InFlags;
		
		public virtual void SetupMovement()
		{
			if ( IsMovementSetup )
				return;
			
			// The flag is set before anything else runs. When the server handles the request,
			// IsClient is false, so it does not send it again.
			IsMovementSetup = true;
			
			OnMovementSetup();
			
			if ( IsClient )
				ServerSetupMovement();
		}
		
		public virtual void OnTeleport() {}
		
		public virtual void OnImpact() {}
		
		public virtual Boolean CanTeleportTo( Vector3 InPosition )
		{
			SceneComponent comp = OwnerActor.RootComponent;
			
			// Without a root or collision, any destination is allowed.
			if ( comp == null || OwnerActor.NoCollision )
				return true;
			
			BoundingBox box = GetTeleportBox( comp, InPosition );
			
			return !SharedCore.World.IsIntersectingBlocks(box);
		}
		
		protected virtual BoundingBox GetTeleportBox( SceneComponent InComp, Vector3 InPosition )
			=> InComp.GetBoundingBox( InPosition );

		protected T CreateMode< T >() where T : MovementMode
		{
			T mode = ObjectManager.CreateInstance< T >(this);
			
			if ( mode != null )
				_ModeList.Add( mode );
			
			return mode;
		}

		/// <summary>
		/// A mode that was never registered gives IndexOf −1, which the cast turns into 255.
		/// </summary>
		protected Byte GetModeIndex( MovementMode InMode )
			=> ( Byte ) _ModeList.IndexOf( InMode );
		
		#endregion

		#region Network Callbacks

		[NetMethod( SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server )]
		protected void ServerSetupMovement()
		{
			// Sent to the server when not on it, as every NetMethod does.
			if ( RepManager.NetMode != ENetMode.Server )
				NetCall( 0, new Object[ 0 ] );
			else
				SetupMovement();
		}
		
		#endregion
	}
