/*
 * Adds a ToggleReady exec that flips the ready flag of a non-spectator WarmupPlayerState.
 */
namespace Cuby
{
    public abstract class WarmupPlayer : Player
    {
        [ExecMethod]
        protected bool ToggleReady()
        {
            if (PlayerState is WarmupPlayerState ps && !ps.IsSpectator)
            {
                ps.SetReady(!ps.IsReady);
            }
            return true;
        }
    }
}
