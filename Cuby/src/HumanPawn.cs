	/*
	 * A first-person pawn driven by bound input. Look axes change Yaw and Pitch locally, while
	 * move axes and flags go to the movement component, a HumanPawnMovementComponent unless
	 * overridden. Crouching swaps the collision scale, hit box and mesh scale, and sets a target
	 * that TickEye eases the eye height toward over CROUCH_ANIM_TIME. Teleport resets Yaw and
	 * Pitch from the new rotation, and on the server it repeats itself on the client through
	 * ClientTeleport. Floor hits, and with them fall damage, pass on only while the movement
	 * component is in its fall mode.
	 */
	using System;
	using System.Numerics;
	using dalbeVia;
	using dalbeVia.Core;
	using dalbeVia.Net;
	using dalbeVia.Net.Replication;
	
	namespace Cuby;
	
	public abstract class HumanPawn : DestructiblePawn
	{
		#region Fields

		/// <summary>
		/// Input names bound in CreateInputComponent; every one is an axis except JUMP_NAME, which
		/// is an action.
		/// </summary>
		public const String
			TURN_RIGHT_NAME	= "TurnRight",
			LOOK_DOWN_NAME	= "LookDown",
			MOVE_FORWARD_NAME	= "MoveForward",
			MOVE_BACKWARD_NAME	= "MoveBackward",
			MOVE_LEFT_NAME	= "MoveLeft",
			MOVE_RIGHT_NAME	= "MoveRight",
			MOVE_UP_NAME	= "MoveUp",
			MOVE_DOWN_NAME	= "MoveDown",
			CROUCH_NAME	= "Crouch",
			WALK_NAME	= "Walk",
			HASTE_NAME	= "Haste",
			JUMP_NAME	= "Jump";

		/// <summary>
		/// Eye heights are measured up from the bottom of the pawn's scaled box. ROTATION_BIAS
		/// keeps pitch just short of straight up or down.
		/// </summary>
		private const Single
			EYE_HEIGHT	= 82.0F,
			CROUCHED_EYE_HEIGHT	= 48.0F,
			CROUCH_ANIM_TIME	= 0.15F,
			ROTATION_SPEED = 0.001F,
			ROTATION_BIAS = 0.01F;
		
		/// <summary>
		/// Box heights are eye height plus headroom: 88 standing and 56 crouched. Half of their
		/// 32-unit difference is the shift applied to the position when crouching.
		/// </summary>
		public static readonly Vector3
			NormalScale = new Vector3( 25.0F, EYE_HEIGHT + 6.0F, 25.0F ),
			CrouchedScale = new Vector3( 25.0F, CROUCHED_EYE_HEIGHT + 8.0F, 25.0F ),
			HitBoxNormalSize = new Vector3( 36.0F, EYE_HEIGHT + 6.0F, 36.0F ),
			HitBoxCrouchedSize = new Vector3( 36.0F, CROUCHED_EYE_HEIGHT + 8.0F, 36.0F );
		
		private Vector3 _HitBoxSize;
		/// <summary>
		/// 0 is the standing eye and 1 the crouched eye; the target is only ever set to 0 or 1.
		/// </summary>
		private Single _CurrentEyeModifier, _TargetEyeModifier;
		
		#endregion

		#region Properties

		public Weapon Weapon
		{
			get;
			set;
		}
		
		public Vector3 EyePosition
		{
			get;
			private set;
		}
		
		public Single Yaw
		{
			get;
			private set;
		}
		
		public Single Pitch
		{
			get;
			private set;
		}
		
		public Single AccelRate
		{
			get;
			protected set;
		}
		
		public Single AirControl
		{
			get;
			protected set;
		}
		
		public Single GroundSpeed
		{
			get;
			protected set;
		}
		
		public Single JumpHeight
		{
			get;
			protected set;
		}
		
		public Single WalkSpeedMultiplier
		{
			get;
			protected set;
		}
		
		public Single HasteSpeedMultiplier
		{
			get;
			protected set;
		}
		
		public override Boolean CanUseTeleporter
			=> true;
		
		public override Boolean CanUseJumpPad
			=> Movement.CanUseJumpPad;
		
		public String JumpSoundName
		{
			get;
			protected set;
		}
		
		protected virtual Vector3 NormalMeshScale
			=> Vector3.One;
		
		protected virtual Vector3 CrouchedMeshScale
			=> Vector3.One;
		
		#endregion

		#region Methods

		public override void Tick( Single InDeltaTime )
		{
			base.Tick( InDeltaTime );
			
			if ( RootComponent == null )
				return;
			
			// On the owning client, the root follows the locally accumulated Yaw and Pitch every
			// tick.
			if ( IsClient && NetOwner != null )
				RootComponent.SetRotation( Yaw, Pitch );
			
			TickEye( InDeltaTime );
		}
		
		public virtual void TickEye( Single InDeltaTime )
		{
			if ( RootComponent == null )
				return;
			
			if ( _CurrentEyeModifier != _TargetEyeModifier )
			{
				// Step per tick as a fraction of the full crouch. At 60 fps: (1/60) / 0.15 ≈
				// 0.111, so a full crouch takes about nine frames.
				Single by = InDeltaTime / CROUCH_ANIM_TIME;
				
				_CurrentEyeModifier += _TargetEyeModifier > _CurrentEyeModifier ? by : -by;
				// The clamp stops the last step from overshooting the 0 or 1 target.
				_CurrentEyeModifier = MathHelper.Clamp( _CurrentEyeModifier, 0.0F, 1.0F );
			}

			// Linear blend between the two heights. A modifier of 0.5 gives 82 − 34 × 0.5 = 65.
			Single height = EYE_HEIGHT - (EYE_HEIGHT - CROUCHED_EYE_HEIGHT) * _CurrentEyeModifier;
			
			// Position is treated as the box centre, so half of Scale.Y is taken away to reach the
			// bottom before the eye height is added.
			EyePosition = Position - Vector3.UnitY * Scale.Y * 0.5F + Vector3.UnitY * height;
		}
		
		public override void HitFloor( Block InBlock, Vector3 InHitNormal )
		{
			// Outside the fall mode, floor hits reach neither fall damage nor the movement
			// component's HitFloor.
			if ( Movement is HumanPawnMovementComponent moveComp && moveComp.Mode == moveComp.FallMode )
				base.HitFloor( InBlock, InHitNormal );
		}
		
		public override Boolean CanTeleportTo( Vector3 InPosition )
		{
			if ( Movement == null )
				return base.CanTeleportTo( InPosition );
			
			return Movement.CanTeleportTo( InPosition );
		}
		
		public override void GetView( out Vector3 OutPosition, out Quaternion OutRotation )
		{
			// A zero delta recomputes the eye from the current position without advancing the
			// crouch blend.
			TickEye( 0.0F );
			
			OutPosition = EyePosition;
			OutRotation = Rotation;
		}
		
		public override void Teleport( Vector3 InPosition, Quaternion InRotation )
		{
			base.Teleport( InPosition, InRotation );
			
			InRotation.ToYawPitch( out Single yaw, out Single pitch );
			
			Yaw = yaw;
			Pitch = pitch;
			
			Movement?.OnTeleport();
			
			// The client's copy runs with IsServer false, so it does not send the call back again.
			if ( IsServer )
				ClientTeleport( InPosition, InRotation );
		}

		/// <summary>
		/// The hit box is centred on the replicated position and uses the current standing or
		/// crouched size.
		/// </summary>
		public virtual BoundingBox GetHitBox()
			=> new BoundingBox( RepPosition - _HitBoxSize * 0.5F, _HitBoxSize );
		
		public virtual void SetYawPitch( Single InYaw, Single InPitch )
		{
			// Unchanged angles skip the root rotation update.
			if ( Yaw == InYaw && Pitch == InPitch )
				return;

			Yaw = InYaw;
			Pitch = InPitch;

			RootComponent.SetRotation( Yaw, Pitch );
		}
		
		public virtual void StartCrouch()
		{
			if ( RootComponent == null )
				return;
			
			_HitBoxSize = HitBoxCrouchedSize;
			_TargetEyeModifier = 1.0F;
			
			RootComponent.SetScale( CrouchedScale );
			
			if ( NetOwner != null )
			{
				Vector3 v = RepPosition;
				// Moves down by (88 − 56) × 0.5 = 16 so the shorter box keeps its bottom where it
				// was; StopCrouch moves up by the same amount.
				Vector3 vec = new Vector3( v.X, v.Y - ( NormalScale.Y - CrouchedScale.Y ) * 0.5F, v.Z );
				
				RootComponent.ResetInterpolation();
				RootComponent.SetPosition( vec );
			}
			
			(RootComponent as MeshComponent)?.SetMeshScale( CrouchedMeshScale );
		}

		public virtual void StopCrouch()
		{
			if ( RootComponent == null )
				return;
			
			_HitBoxSize = HitBoxNormalSize;
			_TargetEyeModifier = 0.0F;

			RootComponent.SetScale( NormalScale );
			
			if ( NetOwner != null )
			{
				Vector3 v = RepPosition;
				Vector3 vec = new Vector3( v.X, v.Y + ( NormalScale.Y - CrouchedScale.Y ) * 0.5F, v.Z );

				RootComponent.ResetInterpolation();
				RootComponent.SetPosition( vec );
			}
			
			(RootComponent as MeshComponent)?.SetMeshScale( NormalMeshScale );
		}

		#endregion

		#region Protected-Internal API

		protected HumanPawn() {}
		
		protected HumanPawn
		(
			Vector3 InPosition,
			Quaternion InRotation
		) : base( InPosition, InRotation ) {}
		
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			
			// The hit box starts at standing size, matching the NormalScale that
			// RootComponentCreated applies.
			_HitBoxSize = HitBoxNormalSize;

			AccelRate = 2048.0F;
			AirControl = 0.35F;
			GroundSpeed = 440.0F;
			JumpHeight = 340.0F;
			WalkSpeedMultiplier = 0.4F;
			HasteSpeedMultiplier = 5.0F;
			JumpSoundName = "Content/Sounds/Game/Jump.ogg";
		}
		
		protected override InputComponent CreateInputComponent( Object[] InParams )
		{
			InputComponent comp = base.CreateInputComponent( InParams );

			comp.BindAxis( TURN_RIGHT_NAME, TurnRight );
			comp.BindAxis( LOOK_DOWN_NAME, LookDown );
			// Each opposite pair shares one handler, so the direction comes from the sign of the
			// value each binding delivers.
			comp.BindAxis( MOVE_FORWARD_NAME, MoveForward );
			comp.BindAxis( MOVE_BACKWARD_NAME, MoveForward );
			comp.BindAxis( MOVE_LEFT_NAME, MoveLeft );
			comp.BindAxis( MOVE_RIGHT_NAME, MoveLeft );
			comp.BindAxis( MOVE_UP_NAME, MoveUp );
			comp.BindAxis( MOVE_DOWN_NAME, MoveUp );
			comp.BindAxis( CROUCH_NAME, Crouch );
			comp.BindAxis( WALK_NAME, Walk );
			comp.BindAxis( HASTE_NAME, Haste );
			comp.BindAction( JUMP_NAME, Jump );
			
			return comp;
		}
		
		protected override MovementComponent CreateMovementComponent(Object[] InParams)
			=> CreateComponent<HumanPawnMovementComponent>();
		
		protected override void RootComponentCreated()
		{
			base.RootComponentCreated();

			if ( IsClient )
			{
				// Clients start Yaw and Pitch from the spawn rotation, so the first Tick does not
				// snap the view.
				Rotation.ToYawPitch( out Single yaw, out Single pitch );
				
				Yaw = yaw;
				Pitch = pitch;
			}

			if ( RootComponent is MeshComponent mesh )
			{
				mesh.SetScale( NormalScale );
				mesh.SetMeshScale( NormalMeshScale );
			}
			
			TickEye( 0.0F );
		}
		
		protected virtual void TurnRight( Single InAmount )
		{
			// Mouse movement is ignored while the cursor is shown.
			if ( RootComponent == null || InAmount == 0.0F || GameCore.Instance.Window.ShowCursor )
				return;
			
			Yaw += InAmount * ROTATION_SPEED * SharedCore.Config.Sensitivity;
		}

		protected virtual void LookDown( Single InAmount )
		{
			if ( RootComponent == null || InAmount == 0.0F || GameCore.Instance.Window.ShowCursor )
				return;
			
			// Pitch is held within ±(π/2 − 0.01) radians.
			Pitch = MathHelper.Clamp( Pitch + InAmount * ROTATION_SPEED * SharedCore.Config.Sensitivity, -MathF.PI * 0.5F + ROTATION_BIAS, MathF.PI * 0.5F - ROTATION_BIAS );
		}
		
		protected virtual void MoveForward( Single InAmount )
		{
			if ( InAmount != 0.0F )
				Movement?.AddInputVector( -Vector3.UnitZ * InAmount );
		}
		
		protected virtual void MoveLeft( Single InAmount )
		{
			if ( InAmount != 0.0F )
				Movement?.AddInputVector( -Vector3.UnitX * InAmount );
		}
		
		protected virtual void MoveUp( Single InAmount )
		{
			// The raw vector is not touched by TransformInputVector, so vertical input stays
			// world-aligned.
			if ( InAmount != 0.0F )
				Movement?.AddRawInputVector( Vector3.UnitY * InAmount );
		}
		
		protected virtual void Crouch( Single InAmount )
		{
			// ConsumeMoveFlags clears the flags, so a held crouch, walk or haste axis has to add
			// them again each frame.
			if ( InAmount != 0.0F )
				Movement?.AddMoveFlags( (byte)EHumanMoveFlags.Crouch );
		}

		protected virtual void Walk( Single InAmount )
		{
			if ( InAmount != 0.0F )
				Movement?.AddMoveFlags( (byte)EHumanMoveFlags.Walk );
		}

		protected virtual void Haste( Single InAmount )
		{
			if ( InAmount != 0.0F )
				Movement?.AddMoveFlags( (byte)EHumanMoveFlags.Haste );
		}
		
		protected virtual void Jump()
			=> Movement?.AddMoveFlags( (byte)EHumanMoveFlags.Jump );
		
		[NetMethod( SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client )]
		public void ClientTeleport(Vector3 InPosition, Quaternion InRotation)
		{
			// Called on a non-client, it sends the call to the client. On the client, it teleports
			// locally once a root exists.
			if ( RepManager.NetMode != ENetMode.Client )
				NetCall( 0, InPosition, InRotation );
			else if ( RootComponent != null )
				Teleport( InPosition, InRotation );
		}
		
		#endregion
	}
