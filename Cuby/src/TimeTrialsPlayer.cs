/*
 * Makes the engine create TimeTrialsPlayerState and accepts any render mode without acting on it.
 */
using dalbeVia.Config;
using dalbeVia.Core;

namespace Cuby
{
    public class TimeTrialsPlayer : Player
    {
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            PlayerStateClass = typeof(TimeTrialsPlayerState);
        }

        public override bool SetRenderMode(byte InRenderMode)
        {
            return true;
        }
    }
}
