	/*
	 * A flying observer pawn that takes no damage, has no fall-out death, does not crouch and
	 * views from its own position. It can die only with NoDamage, which Suicide also uses, and its
	 * death sound name is empty. Its movement component starts in fly mode and never walks, and
	 * ToggleSpectatorForm opens or closes a single spectator window.
	 */
	using System;
	using dalbeVia.Net;
	using System.Numerics;
	
	namespace Cuby;
	
	public class SpectatorPawn : HumanPawn
	{
		public override Boolean IsOnlyOwnerReplicated
			=> true;
		
		public override Boolean CanUseJumpPad
			=> false;

		/// <summary>
		/// Replicated only to its owner, and its health goes to no connection at all.
		/// </summary>
		public override Boolean IsValidPawnInfoReceiver( NetConnection InReceiver )
			=> false;
		
		private SpectatorForm _SpectatorForm;

		public SpectatorPawn() {}
		
		public SpectatorPawn( Vector3 InPosition, Quaternion InRotation ) : base( InPosition, InRotation ) {}
		
		public override void TickEye( Single InDeltaTime ) {}
		
		public override void GetView( out Vector3 OutPosition, out Quaternion OutRotation )
		{
			OutPosition = Position;
			OutRotation = Rotation;
		}

		public override void Die<T>( Player InKiller = null, Boolean InNoRespawn = false )
		{
			// Every damage type other than NoDamage is ignored, so only Suicide's path can remove
			// the pawn.
			if ( typeof( T ) == typeof( NoDamage ) )
				base.Die<T>( InKiller, InNoRespawn );
		}

		public override void TakeDamage<T>( Int32 InDamage, Pawn InInstigatedBy, Vector3 InHitLocation, Vector3 InMomentum ) {}
		
		public override void Suicide() => Die<NoDamage>( Owner as Player );
		
		public override void TakeFallDamage() {}
		
		public override void StartCrouch() {}
		
		public override void StopCrouch() {}
		
		protected override MovementComponent CreateMovementComponent( Object[] InParams )
			=> CreateComponent< SpectatorPawnMovementComponent >();
		
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			
			DeathSoundName = String.Empty;
		}
		
		protected override void RootComponentCreated()
		{
			base.RootComponentCreated();
			
			// Overrides the NormalScale set by HumanPawn's RootComponentCreated, which runs first
			// in base.
			RootComponent.SetScale( new Vector3(25.0F, 25.0F, 25.0F) );
		}
		
		protected override void CheckSpace() {}

		protected override void Destroyed()
		{
			base.Destroyed();
			
			_SpectatorForm?.Close();
		}

		[ExecMethod]
		protected Boolean ToggleSpectatorForm()
		{
			if ( _SpectatorForm != null )
				_SpectatorForm.Close();
			else
			{
				_SpectatorForm = dalbeVia.Core.ObjectManager.CreateInstance< SpectatorForm >( GameCore.Desktop );
				// Clearing the field on close lets the next toggle open a new form, and it is what
				// the close branch relies on.
				_SpectatorForm.FormClosed += ( InSender, InArgs ) => _SpectatorForm = null;
				_SpectatorForm.Show();
			}
			return true;
		}
	}
	
	public class SpectatorPawnMovementComponent : HumanPawnMovementComponent
	{
		public override Boolean Walk()
			=> false;

		protected override void OnMovementSetup()
		{
			base.OnMovementSetup();
			
			// Set after the base setup, so fly mode is the starting mode.
			Mode = FlyMode;
		}

		/// <summary>
		/// Creates only the fly and ghost modes, without calling the base.
		/// </summary>
		protected override void CreateMovementModes()
		{
			FlyMode = new FlyMovement( this );
			GhostMode = new GhostMovement( this );
		}
	}
