/*
 * Points the capture-the-flag game state at the mode's own scoreboard and HUD types.
 */
using System;

namespace Cuby
{
    public class CTF_GameState : WarmupGameState
    {
        public override Type ScoreBoardClass
        {
            get { return typeof(CTF_ScoreBoard); }
        }

        public override Type HUDClass
        {
            get { return typeof(CTF_HUD); }
        }
    }
}
