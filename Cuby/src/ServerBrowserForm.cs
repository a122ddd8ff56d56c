/*
 * Queries a master server for a list of game server addresses, then asks each listed server for
 * its info and fills a browser window. RefreshButton_Click cancels any pending requests and sends
 * the master request. MasterTransfer_Completed parses the reply and starts one query per server.
 * ServerTransfer_Completed turns each reply into a list row. Selecting a row shows that server's
 * settings and players and puts its address in the text box, which the Join and Spectate buttons
 * pass to a new JoinForm.
 */
using System;
using System.Collections.Generic;
using System.Net;

using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Net;
using dalbeVia.Net.Transfer;

namespace Cuby
{
	public class ServerBrowserForm : CubyForm
	{
        /// <summary>
        /// Set by the constructor and cleared when the form closes, so it is non-null only while a
        /// browser window is open.
        /// </summary>
        public static ServerBrowserForm Instance;

		[LocalizationVariable]
		protected string TitleText;
		[LocalizationVariable]
		protected string JoinText;
		[LocalizationVariable]
		protected string SpectateText;
		[LocalizationVariable]
		protected string RefreshText;
		[LocalizationVariable]
		protected string ServersQueriedText;
        
		private ListView _ServerView = null;
		private ListView _SettingsView = null;
		private ListView _PlayersView = null;
		private ProgressBar _ServerProgressBar = null;
		private TextBox _ServerBox = null;
		private Button _JoinButton = null;
		private Button _SpectateButton = null;
		private Button _RefreshButton = null;

		/// <summary>
		/// Keyed by the handle that DownloadDataAsync returns for each server query. Each value
		/// keeps that server's endpoint and the timer used for its ping. Entries leave the map when
		/// their reply arrives or when a refresh cancels them.
		/// </summary>
		private Dictionary<TransferObject, ServerInfoTransfer> _ServerTransfers = null;
		/// <summary>
		/// Links each row of the server list to its parsed ServerInfo, so a selected row can show
		/// its settings and players.
		/// </summary>
		private Dictionary<ListView.Item, ServerInfo> _QueriedServers = null;
		private TransferHelper _MasterTransferHelper = null;
		private TransferHelper _ServerTransferHelper = null;
		/// <summary>
		/// The master-list request that is still pending, or null when none is in flight.
		/// </summary>
		private TransferObject _MasterTransfer = null;

		/// <summary>
		/// These sizes are kept in fields because UpdateContent reuses them to lay out the three
		/// list views.
		/// </summary>
		private Size _ProgressSize;
		private Size _ButtonSize;

		public ServerBrowserForm(Desktop InDesktop)
			: base(InDesktop)
		{
            Instance = this;
		}

		public override void SetLanguageDefaults()
		{
			base.SetLanguageDefaults();

			// All localized strings start out empty here. Controls created in SetupUI copy
			// whatever value these fields hold at that time.
			TitleText =
			JoinText =
			SpectateText =
			RefreshText =
			ServersQueriedText = string.Empty;
		}

		protected override void Setup()
		{
			// Both helpers get their Completed handlers here, before Load can start the first
			// request, so no reply can arrive unhandled.
			base.Setup();

			_ServerTransfers = new Dictionary<TransferObject, ServerInfoTransfer>();
			_QueriedServers = new Dictionary<ListView.Item, ServerInfo>();
			_MasterTransferHelper = new TransferHelper();
			_ServerTransferHelper = new TransferHelper();
			_MasterTransferHelper.Completed += MasterTransfer_Completed;
			_ServerTransferHelper.Completed += ServerTransfer_Completed;

			Load += ServerBrowserForm_Load;
			FormClosed += ServerBrowserForm_FormClosed;
		}

		protected override void SetupUI()
		{
			StartPosition = EFormStartPosition.CenterScreen;
			FormBorderStyle = EFormBorderStyle.FixedSingle;
			Size = new Size(640, 480);
			MinimumSize = Size;
			Text = TitleText;
			TopMost = true;

			_ProgressSize = new Size(ClientSize.Width - (4 * 2), 20);
			_ButtonSize = new Size(128, 32);

			// The top edge of the bottom row, which holds the address box and the three buttons.
			// It sits one button height plus a 4-pixel margin above the client bottom.
			int bottom = ClientSize.Height - _ButtonSize.Height - (4 * 1);

			_ServerView = new ListView();
			_SettingsView = new ListView();
			_PlayersView = new ListView();
			_ServerProgressBar = new ProgressBar();
			_ServerBox = new TextBox();
			_JoinButton = new Button();
			_SpectateButton = new Button();
			_RefreshButton = new Button();

			_ServerView.ItemHeight = 16;
			_ServerView.MultiSelect = false;
			_ServerView.CanFocus = false;
			_ServerView.Columns.Add(new ListView.Column("ServerName", 256, EContentAlignment.MiddleLeft));
			_ServerView.Columns.Add(new ListView.Column("Map", 128, EContentAlignment.MiddleLeft));
			_ServerView.Columns.Add(new ListView.Column("Players", 64, EContentAlignment.MiddleLeft));
			_ServerView.Columns.Add(new ListView.Column("Spectators", 64, EContentAlignment.MiddleLeft));
			_ServerView.Columns.Add(new ListView.Column("Ping", 64, EContentAlignment.MiddleLeft));
			_ServerView.SelectedIndexChanged += ServerView_SelectedIndexChanged;
			_ServerView.ItemMouseDoubleClick += ServerView_ItemMouseDoubleClick;

			_SettingsView.ItemHeight = 16;
			_SettingsView.CanSelectItems = false;
			_SettingsView.CanFocus = false;
			_SettingsView.Columns.Add(new ListView.Column("Setting", 128, EContentAlignment.MiddleLeft));
			_SettingsView.Columns.Add(new ListView.Column("Value", 128, EContentAlignment.MiddleLeft));

			_PlayersView.ItemHeight = 16;
			_PlayersView.CanSelectItems = false;
			_PlayersView.CanFocus = false;
			_PlayersView.Columns.Add(new ListView.Column("Name", 192, EContentAlignment.MiddleLeft));
			_PlayersView.Columns.Add(new ListView.Column("Ping", 64, EContentAlignment.MiddleLeft));

			_ServerProgressBar.Anchor = EAnchorStyles.Left | EAnchorStyles.Right | EAnchorStyles.Bottom;
			// The progress bar sits one 4-pixel gap above the button row.
			_ServerProgressBar.Location = new Point(4, bottom - _ProgressSize.Height - (4 * 1));

			_ServerProgressBar.Size = _ProgressSize;

			_ServerBox.Anchor = EAnchorStyles.Left | EAnchorStyles.Right | EAnchorStyles.Bottom;
			_ServerBox.Location = new Point(4, bottom);
			// The box fills the space left of the three buttons. With client width W it is W - 404
			// wide: W minus 3 × 128 for the buttons minus 5 × 4 for the gaps. It ends at W - 400,
			// which leaves a 4-pixel gap before the Join button at W - 396.
			_ServerBox.Size = new Size(ClientSize.Width - _ButtonSize.Width * 3 - (4 * 5), _ButtonSize.Height);
			_ServerBox.Padding = new Padding(4);
			_ServerBox.NoFocusReorder = true;

			_JoinButton.Anchor = EAnchorStyles.Right | EAnchorStyles.Bottom;
			// Each button steps 132 pixels (128 plus a 4-pixel gap) in from the right edge. Join
			// sits at W - 396, Spectate at W - 264 and Refresh at W - 132.
			_JoinButton.Location = new Point(ClientSize.Width - (_ButtonSize.Width + 4) * 3, bottom);
			_JoinButton.Size = _ButtonSize;
			_JoinButton.Text = JoinText;
			_JoinButton.NoFocusReorder = true;
            _JoinButton.Click += JoinButton_Click;

            _SpectateButton.Anchor = EAnchorStyles.Right | EAnchorStyles.Bottom;
            _SpectateButton.Location = new Point(ClientSize.Width - (_ButtonSize.Width + 4) * 2, bottom);
            _SpectateButton.Size = _ButtonSize;
            _SpectateButton.Text = SpectateText;
            _SpectateButton.NoFocusReorder = true;
            _SpectateButton.Click += SpectateButton_Click;

            _RefreshButton.Anchor = EAnchorStyles.Right | EAnchorStyles.Bottom;
            _RefreshButton.Location = new Point(ClientSize.Width - (_ButtonSize.Width + 4) * 1, bottom);
            _RefreshButton.Size = _ButtonSize;
            _RefreshButton.Text = RefreshText;
            _RefreshButton.NoFocusReorder = true;
            _RefreshButton.Click += RefreshButton_Click;

			Controls.Add(_ServerView);
			Controls.Add(_SettingsView);
			Controls.Add(_PlayersView);
			Controls.Add(_ServerProgressBar);
			Controls.Add(_ServerBox);
			Controls.Add(_JoinButton);
			Controls.Add(_SpectateButton);
			Controls.Add(_RefreshButton);

			UpdateContent();
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

			// SetupUI calls this method only after all three views exist. The guard returns early
			// if it runs any sooner.
			if (_ServerView == null || _SettingsView == null || _PlayersView == null)
				return;

			// The info panes take half of what remains, up to 240 pixels. With Height 480: (480 -
			// 32 - 20 - 20) / 2 = 204, which is below the cap, so infoheight is 204.
			int infoheight = Math.Min((Height - _ButtonSize.Height - _ProgressSize.Height - 20) / 2, 240);
			int infobottom = ClientSize.Height - _ButtonSize.Height - _ProgressSize.Height - infoheight - (4 * 3);

			_SettingsView.Location = new Point(4, infobottom);
			_SettingsView.Size = new Size((ClientSize.Width - 4 * 3) / 2, infoheight);

			// Players starts right after Settings plus an 8-pixel gap and takes the rest of the
			// width, minus 12 pixels of margins.
			_PlayersView.Location = new Point(_SettingsView.Width + 8, infobottom);
			_PlayersView.Size = new Size(ClientSize.Width - _SettingsView.Width - (4 * 3), infoheight);

			_ServerView.Location = new Point(4, 4);
			// The server list fills everything above the info panes, progress bar and button row.
			_ServerView.Size = new Size(ClientSize.Width - (4 * 2), ClientSize.Height - infoheight - _ButtonSize.Height - _ProgressSize.Height - (4 * 5));
		}

		private void ServerBrowserForm_Load(object InSender, EventArgs InArgs)
		{
			// Opening the form runs the same path as the Refresh button, so servers are queried
			// right away.
			RefreshButton_Click(this, EventArgs.Empty);
		}

        private void ServerBrowserForm_FormClosed(object InSender, EventArgs InArgs)
        {
            Instance = null;
        }

		private void ServerView_SelectedIndexChanged(object InSender, EventArgs InArgs)
		{
			// The detail panes are cleared on every selection change. They are refilled only when
			// exactly one row is selected.
			bool selected = _ServerView.SelectedIndices.Count == 1;
			_SettingsView.Items.Clear();
			_PlayersView.Items.Clear();

			if (!selected)
				return;

			ListView.Item item = _ServerView.Items[_ServerView.SelectedIndices[0]];
			// Each row in _ServerView was added together with an entry in _QueriedServers, so this
			// lookup finds it.
			ServerInfo info = _QueriedServers[item];

			foreach (SettingInfo setting in info.Settings)
				_SettingsView.Items.Add(new ListView.Item(new[] { setting.Name, setting.Value }));
			foreach (PlayerInfo player in info.Players)
				_PlayersView.Items.Add(new ListView.Item(new[] { player.Name, ((int)player.Ping).ToString() + "ms" }));

			// The Join and Spectate buttons read this text, so selecting a server picks it as
			// their target.
			_ServerBox.Text = info.RemoteEP.Address + ":" + info.RemoteEP.Port;
		}

		private void ServerView_ItemMouseDoubleClick(object InSender, MouseEventArgs InArgs)
		{
			// A double-click works like pressing Join, but only when a row is selected.
			if (_ServerView.SelectedIndices.Count > 0)
            {
				JoinButton_Click(this, EventArgs.Empty);
            }
		}

		/// <summary>
		/// Opens a JoinForm for the address in the text box, with false as the third argument.
		/// Spectate passes true instead.
		/// </summary>
		private void JoinButton_Click(object InSender, EventArgs InArgs)
		{
            (ObjectManager.CreateInstance<JoinForm>(Desktop, _ServerBox.Text, false)).Show();
		}

		/// <summary>
		/// Same as Join, except true is passed as the third argument.
		/// </summary>
		private void SpectateButton_Click(object InSender, EventArgs InArgs)
		{
            (ObjectManager.CreateInstance<JoinForm>(Desktop, _ServerBox.Text, true)).Show();
		}

		private void RefreshButton_Click(object InSender, EventArgs InArgs)
		{
			// A refresh wipes every list, the link table and the progress bar before any new
			// request starts.
			_QueriedServers.Clear();
			_ServerView.Items.Clear();
			_SettingsView.Items.Clear();
			_PlayersView.Items.Clear();
			_ServerProgressBar.Value = 0;
			_ServerProgressBar.Text = string.Empty;

			// Any master request and any server queries still in flight are cancelled before the
			// new round begins.
			if (_MasterTransfer != null)
				_MasterTransferHelper.CancelAsync(_MasterTransfer);

			foreach (KeyValuePair<TransferObject, ServerInfoTransfer> kv in _ServerTransfers)
				_ServerTransferHelper.CancelAsync(kv.Key);

			// After clearing, late replies from cancelled queries fail the lookup in
			// ServerTransfer_Completed and are dropped.
			_ServerTransfers.Clear();

			NetBuffer request = new NetBuffer(new byte[0]);
			// The master server is asked for its "ServerList" on SharedCore.DEFAULT_MASTER_PORT.
			request.AppendString("ServerList");
			_MasterTransfer = _MasterTransferHelper.DownloadDataAsync(request, "masterserver.example", SharedCore.DEFAULT_MASTER_PORT);
		}

		// IP4 + Port
		private void MasterTransfer_Completed(object InSender, TransferCompletedEventArgs InArgs)
		{
			// Cleared first, so a later refresh does not try to cancel a request that has already
			// finished.
			_MasterTransfer = null;

			if (InArgs.Cancelled || InArgs.Data == null)
				return;

			NetBuffer buffer = new NetBuffer(InArgs.Data);

			// Records are read 6 bytes at a time (4 address bytes, then a UInt16 port) until the
			// buffer is used up. Each record starts one "ServerInfo" query.
			while (buffer.BytesToRead > 0)
			{
				IPAddress address =  new IPAddress(buffer.ReadBytes(4));
				ushort port = buffer.ReadUInt16();

				if (address == null)
					continue;

				IPEndPoint ep = new IPEndPoint(address, port);

				NetBuffer request = new NetBuffer(new byte[0]);
				request.AppendString("ServerInfo");
				_ServerTransfers.Add(_ServerTransferHelper.DownloadDataAsync(request, ep), new ServerInfoTransfer(ep));
			}

			// The maximum is the number of queries started. Value was set to 0 by the refresh and
			// counts up as replies come in.
			_ServerProgressBar.Maximum = _ServerTransfers.Count;
			_ServerProgressBar.Text = $"{_ServerProgressBar.Value} / {_ServerProgressBar.Maximum} {ServersQueriedText}";
		}

		private void ServerTransfer_Completed(object InSender, TransferCompletedEventArgs InArgs)
		{
			ServerInfoTransfer transfer;
			// Replies whose handle is not in the map are ignored, for example those cancelled by a
			// refresh.
			if (!_ServerTransfers.TryGetValue(InArgs.Object, out transfer))
				return;
			_ServerTransfers.Remove(InArgs.Object);

			// Failed or cancelled queries do not advance the progress bar, so it may never reach
			// its maximum.
			if (InArgs.Cancelled || InArgs.Data == null)
				return;

			_ServerProgressBar.Value = Math.Min(_ServerProgressBar.Value + 1, _ServerProgressBar.Maximum);
			_ServerProgressBar.Text = $"{_ServerProgressBar.Value} / {_ServerProgressBar.Maximum} {ServersQueriedText}";

			ServerInfo serverInfo = new ServerInfo(new NetBuffer(InArgs.Data));
			serverInfo.RemoteEP = transfer.EP;
			// The elapsed round-trip time is halved to estimate a one-way ping. For example, 80 ms
			// elapsed gives a ping of 40.
			serverInfo.Ping = (int)transfer.PingTimer.Elapsed.TotalMilliseconds / 2;
			ListView.Item item = new ListView.Item(new[] { serverInfo.Name, serverInfo.MapName, $"{serverInfo.NumPlayers}/{serverInfo.MaxPlayers}", $"{serverInfo.NumSpectators}/{serverInfo.MaxSpectators}", $"{(int)serverInfo.Ping}ms" });
			// The row is linked to its info before it appears in the list, so selecting it can
			// always find its data.
			_QueriedServers.Add(item, serverInfo);
            
			_ServerView.Items.Add(item);
		}
	}
}
