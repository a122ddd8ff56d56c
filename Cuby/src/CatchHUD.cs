/*
 * HUD for the catch mode that turns on the base HUD's timer display.
 */
using dalbeVia.Forms;

namespace Cuby
{
    public class CatchHUD : HUD
    {
        protected override bool ShowTimer { get { return true; } }

        public CatchHUD(Desktop InDesktop) : base (InDesktop)
        {}
    }
}
