using System;

namespace Cuby
{
	/// <summary>
	/// GameState for creative mode.
	/// </summary>
	public class CreativeGameState : GameState
	{
		/// <summary>
		/// Creative mode uses its own scoreboard and HUD in place of the defaults.
		/// </summary>
		public override Type ScoreBoardClass { get { return typeof(CreativeScoreBoard); } }

		/// <summary>
		/// The HUD type is created with a Desktop argument, as CreativeHUD's constructor shows.
		/// </summary>
		public override Type HUDClass { get { return typeof(CreativeHUD); } }
	}
}
