/*
 * Game state that selects CatchScoreBoard and CatchHUD as the scoreboard and HUD classes for this
 * mode.
 */
using System;

namespace Cuby
{
    public class CatchGameState : WarmupGameState
    {
        public override Type ScoreBoardClass { get { return typeof(CatchScoreBoard); } }
        public override Type HUDClass { get { return typeof(CatchHUD); } }
    }
}
