/*
 * Makes the mode's player use CTF_PlayerState and return true from SetRenderMode without acting on
 * the requested mode.
 */
using dalbeVia.Forms;

namespace Cuby
{
    public class CTF_Player : WarmupPlayer
    {
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            PlayerStateClass = typeof(CTF_PlayerState);
        }

        public override bool SetRenderMode(byte InRenderMode)
        {
            return true;
        }
    }
}
