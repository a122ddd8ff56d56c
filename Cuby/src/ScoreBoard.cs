using System.Collections.Generic;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    /// <summary>
    /// Basic scoreboard base class that provides the basics that all scoreboards would work with.
    /// </summary>
    /// <remarks>
    /// All scoreboards actually work by registering the periodic updates to the PlayerStates of
    /// the server and drawing them consequently.
    /// 
    /// Players and spectators are sorted in separate lists, so you can treat them as such.
    /// </remarks>
    public abstract class ScoreBoard : CubyForm
    {
        #region Variables
        /// <summary>
        /// Time before updating again.
        /// </summary>
        float _UpdateTimer;
        #endregion

        #region Properties

		public override bool CanTab => false;

		/// <summary>
		/// The time in seconds between updating the player information.
		/// </summary>
		protected virtual float UpdateTime => 1.0f;

        /// <summary>
        /// The list of connected players, sorted.
        /// </summary>
        protected List<PlayerState> PlayerList { get; private set; }

        /// <summary>
        /// The list of connected spectators, sorted.
        /// </summary>
        protected List<PlayerState> SpectatorList { get; private set; }
        #endregion

        #region Initialization
        /// <summary>
        /// Fills and sorts the lists in the constructor so the first draw already shows everyone.
        /// It then calls the virtual UpdatePlayerData before subclass fields are set.
        /// </summary>
        protected ScoreBoard(Desktop InDesktop) : base(InDesktop)
        {
            // Fill our lists so the form is filled in immediately.
            PlayerList = new List<PlayerState>();
            SpectatorList = new List<PlayerState>();
            foreach(PlayerState PS in SharedCore.PlayerStates)
            {
                if(PS.IsSpectator)
                    SpectatorList.Add(PS);
				else
                    PlayerList.Add(PS);
            }
            PlayerList.Sort();
            SpectatorList.Sort();

            UpdatePlayerData();
        }
        
        protected override void Setup()
        {
            Lang = SharedCore.Language;
            EscapeClose = true;
            
            // Static events hold this form alive until OnFormClosed unsubscribes. These two
            // methods must stay paired.
            PlayerState.PlayerConnected += ScoreBoard_PlayerConnected;
            PlayerState.PlayerDisconnected += ScoreBoard_PlayerDisconnected;
            PlayerState.SpectatorChanged += ScoreBoard_SpectatorChanged;
        }
        
        protected override void SetupUI()
        {
            base.SetupUI();

		    FormBorderStyle = EFormBorderStyle.None;
		    FormState = EFormState.Maximized;
            BackColor = Color.Transparent;
            NoDisabledTransparency = true;
        }

        protected override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            // The board only takes input while the cursor is forcibly unlocked.
            Enabled = PlayerInput.Instance.IsCursorForceUnlocked;

            _UpdateTimer += InDeltaTime;
            if (_UpdateTimer >= UpdateTime)
            {
                // Subtracts the interval instead of resetting, so refreshes keep their cadence
                // after a long frame.
                _UpdateTimer -= UpdateTime;

                UpdatePlayerData();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            PlayerState.PlayerConnected -= ScoreBoard_PlayerConnected;
            PlayerState.PlayerDisconnected -= ScoreBoard_PlayerDisconnected;
            PlayerState.SpectatorChanged -= ScoreBoard_SpectatorChanged;
        }

        /// <summary>
        /// Called periodically to update the player information.
        /// </summary>
        protected virtual void UpdatePlayerData() {}
        #endregion

        #region Events
        private void ScoreBoard_PlayerConnected(object InSender, System.EventArgs InArgs)
        {
            PlayerState PS = InSender as PlayerState;
            // PlayerConnected can repeat for states already listed at construction, so duplicates
            // are ignored.
            if(PS == null || PlayerList.Contains(PS) || SpectatorList.Contains(PS))
                return;

            if (PS.IsSpectator)
            {
                AddPlayerToList(SpectatorList, PS);
            }
            else
            {
                AddPlayerToList(PlayerList, PS);
            }

            UpdatePlayerData();
        }

        private void ScoreBoard_PlayerDisconnected(object InSender, System.EventArgs InArgs)
        {
            PlayerState PS = InSender as PlayerState;
            if(PS == null)
                return;

            // Removal relies on the current spectator flag matching the list the state sits in.
            if (PS.IsSpectator)
            {
                SpectatorList.Remove(PS);
            }
            else
            {
                PlayerList.Remove(PS);
            }

            UpdatePlayerData();
        }
		
		private void ScoreBoard_SpectatorChanged(object InSender, System.EventArgs InArgs)
		{
            PlayerState PS = InSender as PlayerState;
            if(PS == null)
                return;

			// Moves the state between lists according to its new flag and re-sorts the target list
			// by score.
			if(PS.IsSpectator)
			{
				PlayerList.Remove(PS);
				AddPlayerToList(SpectatorList, PS);
			}
			else
			{
				SpectatorList.Remove(PS);
				AddPlayerToList(PlayerList, PS);
			}

			UpdatePlayerData();
		}

		private void AddPlayerToList(List<PlayerState> InList, PlayerState InPS)
		{
			InList.Add(InPS);
			InList.Sort();
		}
        #endregion
    }
}
