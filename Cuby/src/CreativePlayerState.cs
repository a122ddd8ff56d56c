/*
 * Gives a PlayerState subtype whose two constructors only pass through to the matching PlayerState
 * constructors.
 */
namespace Cuby
{
    public class CreativePlayerState : PlayerState
    {
        public CreativePlayerState()
        {
        }

        public CreativePlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator) : base(InPlayerName, InIsGuest, InIsSpectator)
        {
        }
    }
}
