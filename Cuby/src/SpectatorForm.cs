/*
 * Builds a borderless strip across the bottom of the screen for spectators, with a panel centred
 * in it holding a player picker, a speed slider and an on/off ghost picker. Picking a player asks
 * the local pawn's spectator weapon to spectate the matching PlayerState; the slider and ghost
 * picker start disabled and their handlers do nothing. UpdateContent keeps the strip at full
 * screen width and the panel centred.
 */
using dalbeVia;
using Core = dalbeVia.Core;
using Forms = dalbeVia.Forms;

using System;

namespace Cuby
{
    /// <summary>
    /// This < see cref="CubyForm"/> resembles a spectator menu.
    /// </summary>
    public class SpectatorForm : CubyForm
    {
        /// <summary>
        /// Height in pixels of the strip; UpdateContent places its top edge this far above the
        /// bottom of the screen.
        /// </summary>
        private const int FORM_HEIGHT = 96;

        #region Properties
        #endregion

        #region Fields
        private Forms.Panel _MainPanel;
        private Forms.ComboBox _PlayersBox;
        private Forms.ComboBox _GhostBox;
        private Forms.Slider _SpeedSlider;
        #endregion

        #region ConstructorsAndDestructors
        public SpectatorForm(Forms.Desktop InDesktop) :
            base(InDesktop)
        {
        }
        #endregion

        #region Methods
        protected override void Setup()
        {
            base.Setup();
        }
        protected override void SetupUI()
        {
            base.SetupUI();

            this.FormBorderStyle = Forms.EFormBorderStyle.None;
            this.BackColor = CubyColor.BlackTrans;

            _MainPanel = new Forms.Panel();

            _PlayersBox = new Forms.ComboBox();
            _SpeedSlider = new Forms.Slider();
            _GhostBox = new Forms.ComboBox();

            // 584 is the three 192-wide controls plus two 4-pixel gaps, matching their x positions
            // 0, 196 and 392.
            _MainPanel.Size = new Core.Size(584, 24);
            _MainPanel.BackColor = Core.Color.Transparent;

            _PlayersBox.Location = new Core.Point(0, 0);
            _PlayersBox.Size = new Core.Size(192, 24);
            _PlayersBox.SelectedIndexChanged += this.PlayersBox_SelectedIndexChanged;
            // The player list is filled only here, so states added to SharedCore.PlayerStates
            // afterwards are not offered by this form.
            foreach (PlayerState state in SharedCore.PlayerStates)
                _PlayersBox.Items.Add(state.PlayerName);

            _SpeedSlider.Location = new Core.Point(196, 0);
            _SpeedSlider.Size = new Core.Size(192, 24);
            _SpeedSlider.Value = 0;
            _SpeedSlider.Minimum = 100;
            _SpeedSlider.Maximum = 10000;
            _SpeedSlider.Enabled = false;
            _SpeedSlider.ValueChanged += this.SpeedSlider_ValueChanged;

            _GhostBox.Location = new Core.Point(392, 0);
            _GhostBox.Size = new Core.Size(192, 24);
            _GhostBox.Items.Add("On");
            _GhostBox.Items.Add("Off");
            _GhostBox.SelectedIndex = 0;
            _GhostBox.Enabled = false;
            _GhostBox.SelectedIndexChanged += this.GhostBox_SelectedIndexChanged;

            this.Controls.Add(_MainPanel);
            _MainPanel.Controls.Add(_PlayersBox);
            _MainPanel.Controls.Add(_SpeedSlider);
            _MainPanel.Controls.Add(_GhostBox);
            UpdateContent();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            // The null check covers calls made before SetupUI has created the panel. With a 1920
            // by 96 client area the panel lands at 1920/2 - 584/2 = 668 and 96/2 - 24/2 = 36.
            if (_MainPanel != null)
            {
                _MainPanel.Location = new Core.Point(ClientSize.Width / 2 - _MainPanel.Width / 2, ClientSize.Height / 2 - _MainPanel.Height / 2);
            }

            Location = new Core.Point(0, GameCore.Instance.Graphics.Height - FORM_HEIGHT);
            Size = new Core.Size(GameCore.Instance.Graphics.Width, FORM_HEIGHT);
        }

        /// <summary>
        /// Each cast uses as with ?., so nothing happens when the local pawn is not a HumanPawn or
        /// its weapon is not a SpectatorWeapon; the target is looked up by the selected name.
        /// </summary>
        private void PlayersBox_SelectedIndexChanged(object InSender, EventArgs InArgs)
        {
            // The server moves the view to the chosen player, as the spectator's fire mode 0 does.
            ((GameCore.Player.Pawn as HumanPawn)?.Weapon as SpectatorWeapon)?.ServerSpectatePlayer(SharedCore.PlayerStates.Find(X => X.PlayerName == (string)_PlayersBox.SelectedItem));
        }
        private void SpeedSlider_ValueChanged(object InSender, EventArgs InArgs)
        {
        }
        private void GhostBox_SelectedIndexChanged(object InSender, EventArgs InArgs)
        {
        }
        #endregion
    }
}
