/*
 * Tells the engine which scoreboard and HUD types the time-trial mode uses.
 */
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class TimeTrialsGameState : GameState
    {
        public override System.Type ScoreBoardClass
        {
            get
            {
                return typeof(TimeTrialsScoreBoard);
            }
        }

        public override System.Type HUDClass
        {
            get
            {
                return typeof(TimeTrialsHUD);
            }
        }
    }
}
