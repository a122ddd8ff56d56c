	/*
	 * Event data carrying the pawn an event concerns, set once at construction.
	 */
	using System;
	
	namespace Cuby;

	public class PawnEventArgs : EventArgs
	{
		public Pawn Pawn
		{
			get;
			private set;
		}
		
		public PawnEventArgs(Pawn InPawn)
			=> Pawn = InPawn;
	}
