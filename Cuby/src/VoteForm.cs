/*
 * A tabbed window with a map vote page and a kick vote page. Switching tabs clears the content
 * panel and adds that page's controls, which are built on first show and kept in fields for reuse.
 * The kick page lists the connected players, tracks each player's row in Players, and follows
 * connect and disconnect events until the form closes. The vote button or a row double-click sends
 * a kick vote for the selection, and double-clicking a map in the pool sends a map vote.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Net.Http;

namespace Cuby
{
	public class VoteForm : TabsForm
	{
		/// <summary>
		/// Filled from localization; SetLanguageDefaults resets all three to empty.
		/// </summary>
		[LocalizationVariable]
		protected string TitleText;
		[LocalizationVariable]
		protected string MapText;
		[LocalizationVariable]
		protected string VoteText;

		protected Button MapVoteTab;
		protected Button KickVoteTab;
		protected ListView KickView;
		protected Button KickButton;

		/// <summary>
		/// Maps each listed player to its row index in KickView; rows after a removed one shift
		/// down by one.
		/// </summary>
		protected Dictionary<PlayerState, int> Players;

		protected ComboBox GameTypeBox;
		protected ListView ActiveMapVotesView;
		protected ListView MapPoolView;

		protected const int ComboBoxHeight = 24;
		
		public VoteForm(Desktop Desktop) : base(Desktop)
		{
		}

		public override void SetLanguageDefaults()
		{
			base.SetLanguageDefaults();

			TitleText = MapText = VoteText = string.Empty;
		}

		protected override void SetupUI()
		{
			base.SetupUI();

			// The current size becomes the minimum, so the window cannot shrink below its initial
			// layout.
			MinimumSize = Size;

			FormBorderStyle = EFormBorderStyle.Fixed;
			Text = TitleText;

			MaximizeBox = true;

			TopMost = true;
		}

		protected override void OnFormClosed(FormClosedEventArgs InArgs)
		{
			base.OnFormClosed(InArgs);

			UnLoadMapUI();
			UnLoadKickUI();
		}

		protected override void CreateTabs()
		{
			base.CreateTabs();

			MapVoteTab = GetTab(Lang.MapVote);
			AddTab(MapVoteTab);

			KickVoteTab = GetTab(Lang.KickVote);
			AddTab(KickVoteTab);
		}

		protected override void OnLoadTab(Button InTab)
		{
			// Only the chosen page's controls stay on the panel; the other page's controls remain
			// in their fields.
			ContentPanel.Controls.Clear();

			if(InTab == MapVoteTab)
				LoadMapUI();
			else if(InTab == KickVoteTab)
				LoadKickUI();
		}

		public virtual void PlayerConnected(object InSender, EventArgs InArgs)
		{
			if(KickView == null)
				return;

			var ps = InSender as PlayerState;
			// The new row's index equals the current row count, because the row is appended at the
			// end.
			Players.Add(ps, KickView.Items.Count);
			KickView.Items.Add(new ListView.Item(new string[] { ps.PlayerName }));
		}

		public virtual void PlayerDisconnected(object InSender, EventArgs InArgs)
		{
			if(KickView == null)
				return;

			var ps = InSender as PlayerState;
			// For example, with rows 0, 1 and 2, removing row 1 drops that item and renumbers the
			// player at row 2 to row 1, keeping Players in step with KickView.
			var index = Players[ps];
			KickView.Items.RemoveAt(index);
			Players.Remove(ps);
			// The keys are copied first so that the loop can change entries while it iterates.
			foreach(var other in Players.Keys.ToList())
			{
				if(Players[other] > index)
					Players[other]--;
			}
		}

		protected virtual void LoadKickUI()
		{
			if(KickView == null)
			{
				// The height leaves 32 pixels for the button plus 12 pixels of margins below the
				// list.
				KickView = new ListView
				{
					BorderStyle = EBorderStyle.Sunken,
					Anchor = EAnchorStyles.Top | EAnchorStyles.Left | EAnchorStyles.Right | EAnchorStyles.Bottom,
					Location = new Point(4, 4),
					Size = new Size(ContentPanel.Width - 8, ContentPanel.Height - 32 - 12),
					Border = new Padding(1),
					ItemHeight = 16,
					MultiSelect = false,
				};
				KickView.Columns.Add(new ListView.Column(Lang.Player, 384, InAlign: EContentAlignment.MiddleLeft));
				KickView.Columns.Add(new ListView.Column(VoteText, 96, InAlign: EContentAlignment.MiddleLeft));
				// Double-clicking a row does the same as pressing the vote button.
				KickView.ItemMouseDoubleClick += KickButton_Click;

				Players = new Dictionary<PlayerState, int>();
				// Existing players go through the same handler as later arrivals, so rows and
				// indices start out consistent.
				foreach(var ps in SharedCore.PlayerStates)
				{
					PlayerConnected(ps, EventArgs.Empty);
				}

				// These static events stay subscribed until UnLoadKickUI runs when the form
				// closes.
				PlayerState.PlayerConnected += PlayerConnected;
				PlayerState.PlayerDisconnected += PlayerDisconnected;
			}

			if(KickButton == null)
			{
				// The button sits at the panel's bottom-right corner with a 4-pixel margin.
				KickButton = new Button
				{
					Location = new Point(ContentPanel.ClientSize.Width - 128 - 4, ContentPanel.ClientSize.Height - 32 - 4),
					Size = new Size(128, 32),
					Text = VoteText,
				};
				KickButton.Click += KickButton_Click;
			}

			ContentPanel.Controls.Add(KickView);
			ContentPanel.Controls.Add(KickButton);
		}

		protected virtual void UnLoadKickUI()
		{
			if(KickView == null)
				return;

			PlayerState.PlayerConnected -= PlayerConnected;
			PlayerState.PlayerDisconnected -= PlayerDisconnected;
		}

		protected virtual void KickButton_Click(object InSender, EventArgs InArgs)
		{
			// If SelectedIndices is not an ICollection<int>, the click does nothing.
			var items = KickView.SelectedIndices as ICollection<int>;
			if(items == null)
				return;

			foreach(var item in items)
			{
				// Selected rows are mapped to players by position in SharedCore.PlayerStates; rows
				// past its end are ignored.
				if(item >= SharedCore.PlayerStates.Count)
					continue;

				GameCore.Player.ServerKickVote(SharedCore.PlayerStates[item]);
			}
		}

		protected virtual void LoadMapUI()
		{
			if(ActiveMapVotesView == null)
			{
				// This list takes half of the height left after the combo box and 16 pixels of
				// margins; with a 424-pixel panel, (424 − 24 − 16) / 2 = 192.
				ActiveMapVotesView = new ListView
				{
					BorderStyle = EBorderStyle.Sunken,
					Anchor = EAnchorStyles.Top | EAnchorStyles.Left | EAnchorStyles.Right,
					Location = new Point(4, 4),
					Size = new Size(ContentPanel.Width - 8, (ContentPanel.Height - ComboBoxHeight - 16) / 2),
					Border = new Padding(1),
					ItemHeight = 16,
					MultiSelect = false,
				};
				ActiveMapVotesView.Columns.Add(new AutoSizeColumn(MapText, 384));
				ActiveMapVotesView.Columns.Add(new AutoSizeColumn(VoteText, 96));
				ActiveMapVotesView.DoubleClick += ActiveMapVotesView_DoubleClick;
			}

			// The box is placed below the active votes list, so that list must exist first; the
			// map pool list is then placed below the box.
			if(GameTypeBox == null)
				GameTypeBox = new ComboBox
				{
					Anchor = EAnchorStyles.Top | EAnchorStyles.Left | EAnchorStyles.Right,
					Location = new Point(4, ActiveMapVotesView.Bottom + 4),
					Size = new Size(ContentPanel.Width - 8, ComboBoxHeight),
				};

			if(MapPoolView == null)
			{
				// This list fills the rest of the panel: its height minus the two controls above
				// and 16 pixels of margins.
				MapPoolView = new ListView
				{
					BorderStyle = EBorderStyle.Sunken,
					Anchor = EAnchorStyles.Top | EAnchorStyles.Left | EAnchorStyles.Right | EAnchorStyles.Bottom,
					Location = new Point(4, GameTypeBox.Bottom + 4),
					Size = new Size(ContentPanel.Width - 8, ContentPanel.Height - ActiveMapVotesView.Height - GameTypeBox.Height - 16),
					Border = new Padding(1),
					ItemHeight = 16,
					MultiSelect = false,
				};
				MapPoolView.Columns.Add(new AutoSizeColumn(MapText, 384));
				MapPoolView.ItemMouseDoubleClick += MapPoolView_DoubleClick;
				// Map names arrive as one newline-separated string. Without a game state the pool
				// is empty, and blank lines are dropped.
				foreach(var name in (SharedCore.GameState?.MapNames ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
					MapPoolView.Items.Add(new ListView.Item(new string[] { name }));
			}

			ContentPanel.Controls.Add(GameTypeBox);
			ContentPanel.Controls.Add(ActiveMapVotesView);
			ContentPanel.Controls.Add(MapPoolView);
		}

		protected virtual void UnLoadMapUI()
		{
		}

		private void ActiveMapVotesView_DoubleClick(object Sender, EventArgs Args)
		{

		}

		private void MapPoolView_DoubleClick(object Sender, EventArgs Args)
		{
			// The selected row index is sent as the map id, with 0 as the first argument; if there
			// is no local player, nothing is sent.
			if(MapPoolView.SelectedIndices.Count > 0)
				GameCore.Player?.ServerMapVote(0, (ushort)MapPoolView.SelectedIndices[0]);
		}
	}
}
