/*
 * Provides the mode's player state, which adds nothing to the warmup player state beyond
 * pass-through constructors.
 */
namespace Cuby
{
    public class CTF_PlayerState : WarmupPlayerState
    {
        public CTF_PlayerState()
        {
        }

        public CTF_PlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator) : base(InPlayerName, InIsGuest, InIsSpectator)
        {
        }
    }
}
