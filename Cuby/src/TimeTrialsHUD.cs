/*
 * Adds a race clock to the standard HUD. SetupUI creates the label, UpdateContent pins it to the
 * top-right corner, and each Tick refreshes its text and visibility from the viewed pawn's player
 * state.
 */
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;

namespace Cuby
{
    public class TimeTrialsHUD : HUD
    {
        private Label TimeLabel;

        public TimeTrialsHUD(Desktop InDesktop)
            : base(InDesktop)
        {
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            TimeLabel = new Label
            {
                TextAlign = EContentAlignment.MiddleRight,
                Size = new Size(256, 24),
                Font = GameCore.Instance.ChatFont
            };
            Controls.Add(TimeLabel);
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            if (TimeLabel != null)
            {
                // Places the label 4 px in from the right and top edges; a HUD 1280 wide puts it
                // at x = 1280 - 256 - 4 = 1020.
                TimeLabel.Location = new Point(Width - TimeLabel.Width - 4, 4);
            }
        }

        protected virtual void UpdateTimeLabel()
        {
            // The label is hidden when the view target is not a pawn, or when a spectator views a
            // pawn that has a network owner. A pawn whose state is not a time-trial state keeps
            // the old text.
            Pawn Pawn = Owner.ViewTarget as Pawn;
            if (Pawn == null
             || (Owner.PlayerState.IsSpectator && Pawn.NetOwner != null))
            {
                TimeLabel.Visible = false;
                return;
            }

            if (Pawn.PlayerState is TimeTrialsPlayerState PS)
            {
                TimeLabel.Text = string.Format(TimeTrialsGame.TimeFormat, PS.GetTrialTime());
            }
            TimeLabel.Visible = true;
        }

        protected override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            UpdateTimeLabel();
        }
    }
}
