using System.Collections.Generic;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using Point = dalbeVia.Core.Point;
using Size = dalbeVia.Core.Size;

namespace Cuby
{
	/// <summary>
	/// Basic scoreboard form that shows players by team.
	/// </summary>
	/// <remarks>
	/// Games include Free For All, Point of Contention, and Death Match.
	/// </remarks>
	public abstract class TeamScoreBoard : ListScoreBoard
	{
	    #region Constants
		/// <summary>
		/// Shared padding for every cell label in the team and spectator views.
		/// </summary>
		protected static readonly Padding SubItemPadding = new Padding(2);
		
		/// <summary>
		/// Height of the change team button.
		/// </summary>
        const int CHANGE_BUTTON_HEIGHT = 24;
        #endregion

        #region Localization

        [LocalizationVariable]
        protected string ChangeTeamText;
        
        [LocalizationVariable]
        protected string SpectatorsText;
        
        [LocalizationVariable]
        protected string ScoreText;
        
        [LocalizationVariable]
        protected string PingText;
        
        [LocalizationVariable]
        protected string ReadyText;
        
        [LocalizationVariable]
        protected string YesText;
        
        [LocalizationVariable]
        protected string NoText;

        #endregion

        #region Variables

        /// <summary>
        /// List of buttons to change teams or go into spect.
        /// </summary>
        List<Button> _ChangeButtonList;

        /// <summary>
        /// List of team views.
        /// </summary>
        List<ListView> _TeamViewList;

        /// <summary>
        /// The spectator player view.
        /// </summary>
        ListView _SpectatorView;
        
        #endregion

        #region Properties

		/// <summary>
		/// Reserves the row of change buttons above the views.
		/// </summary>
		protected override int ViewHeight => Height - HeaderHeight - CHANGE_BUTTON_HEIGHT - (BorderSpace * 3);
		
		protected override int ViewStartY => HeaderHeight + BorderSpace * 2 + CHANGE_BUTTON_HEIGHT;
        #endregion

        #region Methods
		/// <summary>
		/// Restores the language defaults.
		/// </summary>
		public override void SetLanguageDefaults()
		{
			base.SetLanguageDefaults();

			ChangeTeamText = SpectatorsText = ScoreText = PingText = ReadyText = YesText = NoText = string.Empty;
		}
        #endregion

        #region Initialization
        protected TeamScoreBoard(Desktop InDesktop) : base(InDesktop)
        {
        }

		protected override void SetupUI()
		{
			base.SetupUI();

            // Setup the teams
            List<Team> TeamList = SharedCore.GameState.TeamList;

            _ChangeButtonList = new List<Button>();
            _TeamViewList = new List<ListView>();

            // Each team gets its own button and view at the same index, so _TeamViewList[i]
            // matches team i.
            for(int i = 0; i < TeamList.Count; i++)
            {
                Team CurTeam = TeamList[i];
                ListView CurView = CreateTeamView();
                Button CurButton = CreateChangeTeamButton(i);

                _ChangeButtonList.Add(CurButton);
                Controls.Add(CurButton);

                _TeamViewList.Add(CurView);
                AddColumns(CurView, CurTeam.Name);
                AddPlayerView(CurView);
            }

            // Add a spectator view, last one to be added.
            {
                Button CurButton = CreateSpectateButton();
                _ChangeButtonList.Add(CurButton);
                Controls.Add(CurButton);

                _SpectatorView = CreateTeamView();
                AddColumns(_SpectatorView, SpectatorsText);
                AddPlayerView(_SpectatorView);
            }
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

		    if (_ChangeButtonList != null && _ChangeButtonList.Count > 0)
		    {
                int ViewWidth = this.ViewWidth;
                int ViewStartX = this.ViewStartX;
                int ViewStartY = this.ViewStartY;

                for(int i = 0; i < _ChangeButtonList.Count; i++)
                {
                    Control CurButton = _ChangeButtonList[i];

                    // Each button sits directly above its view, in the same column slot.
                    CurButton.Location = new Point((ViewStartX + (ViewWidth + BorderSpace) * i), (ViewStartY - CHANGE_BUTTON_HEIGHT));
                    CurButton.Size = new Size(ViewWidth, CHANGE_BUTTON_HEIGHT);
                }
		    }
		}

        protected override void UpdatePlayerData()
        {
            PlayerList.Sort();
            SpectatorList.Sort();

            // Lists are rebuilt from scratch on every refresh. Players whose TeamIndex has no team
            // are left off the board.
            List<PlayerState>[] teams = new List<PlayerState>[SharedCore.GameState.TeamList.Count];
            for (int i = 0; i < teams.Length; i++)
            {
                teams[i] = new List<PlayerState>();
            }

            foreach (PlayerState ps in PlayerList)
            {
                // TeamIndex is a byte, so the >= 0 test always holds; the upper bound is the real
                // check.
                if (ps.TeamIndex >= 0 && ps.TeamIndex < teams.Length)
                {
                    teams[ps.TeamIndex].Add(ps);
                }
            }

            for (int i = 0; i < teams.Length; i++)
            {
                UpdateData(_TeamViewList[i], teams[i]);
            }

            UpdateData(_SpectatorView, SpectatorList);
        }

        /// <summary>
        /// Called so that non-generic subclasses can update the list in their own way.
        /// </summary>
        protected virtual void UpdateData(ListView InView, List<PlayerState> InPlayerStates)
        {
            // Trims surplus rows from the end so existing rows are reused in order instead of
            // being recreated.
            while (InView.Items.Count > InPlayerStates.Count)
            {
                InView.Items.RemoveAt(InPlayerStates.Count);
            }

            for (int i = 0; i < InPlayerStates.Count; i++)
            {
                PlayerState ps = InPlayerStates[i];
                ListView.Item item;

                if (InView.Items.Count > i)
                {
                    item = InView.Items[i];
                    UpdateSubItems(item, i, ps);
                }
                else
                {
                    // Sub-item controls must line up with the columns added in AddColumns: name
                    // first, then ping.
                    item = new ListView.Item(CreateSubItems(ps).ToArray());
                    UpdateSubItems(item, i, ps);

                    InView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Creates new items to append to this list.
        /// </summary>
        protected virtual List<Control> CreateSubItems(PlayerState InPS)
        {
            return new List<Control>
            {
                new Label() { Padding = SubItemPadding, TextWordBreak = false },
                new Label() { Padding = SubItemPadding, TextAlign = EContentAlignment.MiddleCenter, TextWordBreak = false }
            };
        }

        /// <summary>
        /// Except in custom implementations, InTeamIndex is guaranteed to be valid.
        /// </summary>
        protected virtual Button CreateChangeTeamButton(int InTeamIndex)
        {
            Button button = CreateChangeButton();
            button.Click += (InSender, InArgs) =>
            {
                // The team change is sent first. A spectator additionally rejoins play.
                GameConsole.Execute($"ChangeTeam {InTeamIndex}");

                if (GameCore.Player.PlayerState.IsSpectator)
                    GameConsole.Execute("Join");
            };

            return button;
        }
        
        /// <summary>
        /// This is the last button created.
        /// </summary>
        protected virtual Button CreateSpectateButton()
        {
            Button button = CreateChangeButton();
            button.Click += (InSender, InArgs) =>
            {
                // Clicking while already spectating does nothing.
                if (!GameCore.Player.PlayerState.IsSpectator)
                    GameConsole.Execute("Spectate");
            };

            return button;
        }

        /// <summary>
        /// Creates and prepares a toggle button to change teams or become a spectator.
        /// The script side will be in charge of adding drawing functions.
        /// </summary>
        protected virtual Button CreateChangeButton()
        {
            return new Button()
            {
                BorderStyle = EBorderStyle.None,
                Text = ChangeTeamText,
                TabStop = false,
                CanFocus = false,
                NoFocusReorder = true
            };
        }
        
        /// <summary>
        /// Changes the text of this item to the given PlayerState's information.
        /// </summary>
        /// <remarks>Called when an entry in the player list changes.</remarks>
        protected virtual void UpdateSubItems(ListView.Item InItem, int InIndex, PlayerState InPS)
        {
            InItem.SubItems[0].Text = InPS.PlayerName;
            // Ping is truncated to whole milliseconds.
            InItem.SubItems[1].Text = $"{(int)InPS.Ping} ms";
        }
        
		/// <summary>
		/// Add the columns to this view.
		/// </summary>
		protected virtual void AddColumns(ListView InView, string InNameText)
		{
			// Width 0 makes the name column auto-size to fill the space left by the fixed 48-wide
			// ping column.
			InView.Columns.Add(new AutoSizeColumn(InNameText, 0));
			InView.Columns.Add(new AutoSizeColumn(PingText, 48, EContentAlignment.MiddleCenter));
		}
        #endregion
    }
}
