/*
 * Player state adding the replicated IsCatcher flag that CatchGame sets and CatchScoreBoard uses
 * to tint rows.
 */
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
    public class CatchPlayerState : WarmupPlayerState
    {
        /// <summary>
        /// Sent reliably so every client's scoreboard receives role changes.
        /// </summary>
        [NetVariable(SendType = ENetSendType.Reliable)]
        public bool IsCatcher { get; set; }

        public CatchPlayerState() : base()
        {}

        public CatchPlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator) : base(InPlayerName, InIsGuest, InIsSpectator)
        {}

        public override void SetSpectator(bool InIsSpectator)
        {
            // Becoming a spectator clears the catcher flag before the base change, so no spectator
            // is shown as catcher.
            if (InIsSpectator)
            {
                IsCatcher = false;
            }

            base.SetSpectator(InIsSpectator);
        }
    }
}
