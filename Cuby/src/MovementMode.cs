	/*
	 * One movement state of a MovementComponent: it supplies the rotation for input, moves and
	 * adjusts velocity while active, with Begin and End on the owner's side and ReplicatedBegin
	 * and ReplicatedEnd for copies that mirror another pawn.
	 */
	using System;
	using System.Numerics;
	
	namespace Cuby;
	
	public abstract class MovementMode
	{
		protected MovementComponent Component
		{
			get;
		}
		
		public abstract Quaternion GetInputTransformRotation();
		
		public abstract void Begin();
		public abstract void End();
		
		public abstract void ReplicatedBegin( Pawn InOwnerPawn );
		public abstract void ReplicatedEnd( Pawn InOwnerPawn );
		
		public abstract void Move( Single InDeltaTime, EHumanMoveFlags InMoveFlags, ref Vector3 InAccelDir );
		
		public abstract void ModifyVelocity( Single InDeltaTime, ref Vector3 InOutVelocity );
		
		public MovementMode( MovementComponent InComponent ) => Component = InComponent;
	}
