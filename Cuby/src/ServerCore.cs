/*
 * Runs a dedicated game server on its own thread. Start loads config and language, opens the
 * transfer listener and network server, builds the game mode, loads the start map and registers
 * with the master server, then Run ticks at a fixed rate until Exiting is set and Stop tears
 * everything down. A joining player is held in _ConnectingPlayers while its hash and name go to
 * the master server, and the master's reply, matched by hash, decides acceptance against the guest
 * and slot rules. Later status changes either spawn a Player from the pending entry or log the
 * failure.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;

#endregion

namespace Cuby
{
public sealed class ServerCore : ICubyConfigClass
{
	public static ServerCore Instance{ get; private set; }
	public static Log ServerLog{ get; private set; }
	public static NetServer Server{ get; private set; }
	public static GameMode Game{ get; private set; }

	private const string SERVER_LOG_FILE = "Server.log";
	/// <summary>
	/// Seconds of accumulated tick time without a master connection before ConnectToMasterServer is
	/// tried again.
	/// </summary>
	private const float MASTER_CONNECTION_RETRY = 10.0f;

	/// <summary>
	/// Read from the language files by SharedCore.LanguageManager.ReadObject in Start.
	/// SetLanguageDefaults sets it to empty, which leaves failure log lines ending in an empty
	/// text.
	/// </summary>
	[LocalizationVariable] private string ConnectionFailedText;

	/// <summary>
	/// Checked once per loop in Run; setting it ends the loop after the current tick, and Stop then
	/// runs on the server thread.
	/// </summary>
	public bool Exiting;

	/// <summary>
	/// Players between their approval request and their final status, keyed by connection: added in
	/// PlayerConnecting, removed in PlayerConnected or PlayerConnectionFailed.
	/// </summary>
	private Dictionary<NetConnection, ConnectingPlayer> _ConnectingPlayers;
	private TransferHelper _TransferHelper;
	private Stopwatch _DeltaTimer;
	private float _MasterTimer;

	public ServerCore()
	{
		Instance = this;
		// Start runs on a separate thread named "Server", so setup and the tick loop never block
		// the constructing thread.
		AppManager.Instance.CreateSecureThread(Start, "Server");
	}

	public void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase { SharedCore.SetConfigDefaults(this, InManager); }
	public void SetConfigDefaults() { }

	public void SetLanguageDefaults()
	{
		ConnectionFailedText = string.Empty;
	}

	public void Start()
	{
		Stopwatch timer = new Stopwatch();
		timer.Start();

		// Config has to be loaded first, because the log path, port, start game and map below all
		// come from SharedCore.Config.
		SharedCore.SetupConfig();
		// The language manager exists only from here on, after ObjectManager made this object.
		SharedCore.LanguageManager.ReadObject(this);

		ServerLog = Log.Default;
		// FileMode.Create overwrites the log left by any previous run.
		ServerLog.LinkToFile($"{SharedCore.Config.LogDirectory}{SERVER_LOG_FILE}", System.IO.FileMode.Create);

		StartServer();

		// Game stays null when Travel could not resolve Config.StartGame to a GameMode subclass;
		// the thread then ends here without loading a map or ticking.
		if (Game != null)
		{
			LoadWorld();
			ServerLog.WriteLine($"{SharedCore.Language.Started} ({timer.Elapsed.TotalSeconds.ToString("0.00s")})");
			timer.Stop();

			ConnectToMasterServer();

			// _DeltaTimer was created in StartServer, so the first tick's delta is measured from
			// this point.
			_DeltaTimer.Start();
			Run();
		}
	}

	public void Stop()
	{
		ServerLog.WriteLine(SharedCore.Language.Stopping);

		SharedCore.MasterClient.Disconnect();
		SharedCore.MasterClient = null;

		// Each shared static is set to null after being shut down, so later reads through
		// ServerCore or SharedCore see null rather than a stopped object.
		Server.Stop();
		Server = null;

		Game.Dispose();
		Game = null;

		SharedCore.World = null;

		SharedCore.MasterStatusChanged -= SharedCore_MasterStatusChanged;
		SharedCore.MasterConnectionApproved -= SharedCore_MasterConnectionApproved;

		if (_TransferHelper.IsListening)
			_TransferHelper.StopListen();

		_TransferHelper.Request -= TransferHelper_TransferRequest;
		_TransferHelper.Setup -= TransferHelper_TransferSetup;

		_ConnectingPlayers.Clear();
		_ConnectingPlayers = null;

		_DeltaTimer.Stop();
		_DeltaTimer = null;

		ServerLog.WriteLine(SharedCore.Language.Stopped);
		ServerLog.Dispose();
		ServerLog = null;
	}

	public void Travel(string InGameType, string InMapName, string InMutatorsText, List<GameOption> InOptionList)
	{
		// All three null means only the options change: the current game is kept and reconfigured
		// in place, so Game must already exist.
		if (InGameType == null && InMapName == null && InMutatorsText == null)
		{
			Game.SetupOptions(InOptionList);
			return;
		}

		if (string.IsNullOrEmpty(InGameType))
			InGameType = Game.GetType().ToString();

		if (string.IsNullOrEmpty(InMapName))
			InMapName = SharedCore.World?.Name;

		if (InMutatorsText == null)
		{
			// Rebuilds the current mutators as comma-separated full type names, e.g. mutators A
			// and B give "A,B"; an empty list gives an empty string.
			InMutatorsText = Game.MutatorList.Count > 0 ? Game.MutatorList[0].GetType().ToString() : string.Empty;

			for (int i = 1; i < Game.MutatorList.Count; i++)
				InMutatorsText += $",{Game.MutatorList[i].GetType()}";
		}

		// Type.GetType resolves a name with no assembly qualifier only in the calling assembly and
		// the core library.
		Type type = Type.GetType(InGameType);
		// On failure the running game is left untouched and only an error is logged.
		if (type == null || !type.IsSubclassOf(typeof(GameMode)))
		{
			ServerLog.WriteLine($"{SharedCore.Language.GameTypeNotFound}: {InGameType}", ELogType.Error);
			return;
		}

		// Null-conditional because the first call, from StartServer, comes while Game is still
		// null.
		Game?.Dispose();
		Game = ObjectManager.CreateInstance(type) as GameMode;
		Game.Setup();
		Game.SetupMutators(InMutatorsText);
		Game.SetupOptions(InOptionList);

		// The startup call passes no map and stops here; Start loads the map afterwards through
		// LoadWorld.
		if (string.IsNullOrEmpty(InMapName))
			return;

		ChangeMap(InMapName);
	}

	public void ChangeMap(string InMapName)
	{
		// Plain concatenation, so MapDirectory must end with a separator: "Maps/" and "Arena" give
		// "Maps/Arena.map".
		string mapPath = $"{SharedCore.Config.MapDirectory}{InMapName}.map";

		if (System.IO.File.Exists(mapPath))
			Game.LoadMap(mapPath);
		else
			Game.NewMap(InMapName, 1024, 1024, 1024);
	}

	private void Run()
	{
		while (!Exiting)
		{
			// Keeps a fixed tick rate. With TickRate 20 the interval is 0.05 s, so after 0.03 s
			// the thread sleeps 0.02 s and then measures delta again, which includes any
			// oversleep. A tick slower than the interval gets no sleep and a larger delta.
			float delta = (float) _DeltaTimer.Elapsed.TotalSeconds;
			float deltaDiff = 1.0f / SharedCore.Config.TickRate - delta;

			if (deltaDiff > 0.0f)
			{
				Thread.Sleep(TimeSpan.FromSeconds(deltaDiff));
				delta = (float) _DeltaTimer.Elapsed.TotalSeconds;
			}

			// Restarting before Tick makes the next delta include this tick's own run time.
			_DeltaTimer.Restart();
			Tick(delta);
		}

		Stop();
	}

	private void StartServer()
	{
		ServerLog.WriteLine($"{SharedCore.Language.Starting} (Port: {SharedCore.Config.ServerPort})");

		_TransferHelper = new TransferHelper();
		_TransferHelper.StartListen(SharedCore.Config.ServerPort);
		_TransferHelper.Request += TransferHelper_TransferRequest;
		_TransferHelper.Setup += TransferHelper_TransferSetup;

		Server = new NetServer(NetPeerConfiguration.Default);
		Server.NetLog = ServerLog;
		Server.Start(SharedCore.Config.ServerPort);

		GameConsole.RegisterAssembly(typeof(ServerCore).Assembly);

		// Has to follow the creation of Server: SetupNet uses it as the replication peer when
		// GameCore.Client is null, and it creates the MasterClient used by the handlers below.
		SharedCore.SetupNet();

		SharedCore.MasterStatusChanged += SharedCore_MasterStatusChanged;
		SharedCore.MasterConnectionApproved += SharedCore_MasterConnectionApproved;

		SharedCore.RepManager.ConnectionApproval += Manager_ConnectionApproval;
		SharedCore.RepManager.StatusChanged += Manager_StatusChanged;

		// A null map name makes Travel build the game mode and mutators without loading a map.
		Travel(SharedCore.Config.StartGame, null, SharedCore.Config.Mutators, null);

		// Created after Travel. The events that use these fire only from ticks inside Run, which
		// starts later.
		_ConnectingPlayers = new Dictionary<NetConnection, ConnectingPlayer>();
		_DeltaTimer = new Stopwatch();
	}

	private void LoadWorld()
	{
		ChangeMap(SharedCore.Config.StartMap);
	}

	private void Tick(float InDeltaTime)
	{
		// Input and master messages are read first and replication is sent last, so changes made
		// by actors and the game in this tick go out in the same tick.
		SharedCore.TickReceive(InDeltaTime);
		UpdateMasterConnection(InDeltaTime);
		SharedCore.TickActors(InDeltaTime);
		Game?.Tick(InDeltaTime);
		SharedCore.TickSend(InDeltaTime);
	}

	private void ConnectToMasterServer()
	{
		NetBuffer writeBuffer = new NetBuffer();
		// Registration payload: one client-type byte, then the server port as UInt16.
		writeBuffer.AppendByte((byte) EMasterClientType.GameServer);
		writeBuffer.AppendUInt16(SharedCore.Config.ServerPort);

		ServerLog.WriteLine(SharedCore.Language.ConnectingMaster);
		SharedCore.MasterClient.Disconnect();
		SharedCore.MasterClient.Connect(SharedCore.MASTER_HOST, SharedCore.DEFAULT_MASTER_PORT, writeBuffer);

		_MasterTimer = 0.0f;
	}

	private void UpdateMasterConnection(float InDeltaTime)
	{
		if (SharedCore.MasterClient.ServerConnection == null)
		{
			// Counts only while there is no master connection, and ConnectToMasterServer resets
			// it. At 20 ticks/s a retry comes after about 200 ticks.
			_MasterTimer += InDeltaTime;

			if (_MasterTimer >= MASTER_CONNECTION_RETRY)
				ConnectToMasterServer();
		}
	}

	private void PlayerConnecting(NetConnection InConnection, NetBuffer InData)
	{
		// A repeated approval request for a connection that is already pending is ignored.
		if (_ConnectingPlayers.ContainsKey(InConnection))
			return;

		ConnectingPlayer cPlayer = new ConnectingPlayer();
		// Read order must match the client's approval payload: version string, HASH_SIZE hash
		// bytes, name, spectator flag.
		cPlayer.Version = InData.ReadString();
		cPlayer.Hash = InData.ReadBytes(SharedCore.HASH_SIZE);
		cPlayer.Name = InData.ReadString();
		cPlayer.IsSpectator = InData.ReadBoolean();

		ServerLog.WriteLine($"[{InConnection.RemoteEP.Address}] {SharedCore.Language.Player}({cPlayer.Name}) {SharedCore.Language.PlayerConnecting}");
		// Recorded before the checks below, so a failure status for a rejected player still finds
		// its name in PlayerConnectionFailed.
		_ConnectingPlayers.Add(InConnection, cPlayer);

		if (cPlayer.Version != SharedCore.VERSION)
		{
			Game.DisconnectClient(InConnection, EDisconnectReason.WrongVersion);
			return;
		}

		if (!SharedCore.MasterClient.IsConnected || string.IsNullOrEmpty(cPlayer.Name) || cPlayer.Hash == null)
		{
			Game.DisconnectClient(InConnection, EDisconnectReason.MasterConnection);
			return;
		}

		// The decision is deferred: the master server answers in
		// SharedCore_MasterConnectionApproved, which matches the reply to this entry by hash.
		NetBuffer writeBuffer = new NetBuffer();
		writeBuffer.AppendBytes(cPlayer.Hash);
		writeBuffer.AppendString(cPlayer.Name);

		SharedCore.MasterClient.Send(NetConnection.ConnectionChannelHandle, writeBuffer, ENetSendType.ReliableSequenced);
	}

	private void PlayerConnectionFailed(NetConnection InConnection, string InReason)
	{
		// Connections with no pending entry are ignored, e.g. a second failure status for the same
		// connection.
		if (!_ConnectingPlayers.TryGetValue(InConnection, out ConnectingPlayer cPlayer))
			return;

		_ConnectingPlayers.Remove(InConnection);

		string reasonText = $"[{InConnection.RemoteEP.Address}] {SharedCore.Language.Player}({cPlayer.Name}) {ConnectionFailedText}";
		// An empty reason, such as a User disconnect, adds no parenthesised suffix.
		if (InReason.Length > 0)
			reasonText += $" ({InReason})";

		ServerLog.WriteLine(reasonText);
	}

	private void PlayerConnected(NetConnection InConnection)
	{
		// Requires a pending entry from PlayerConnecting; the dictionary indexer throws
		// KeyNotFoundException otherwise.
		ConnectingPlayer cPlayer = _ConnectingPlayers[InConnection];
		_ConnectingPlayers.Remove(InConnection);
		ServerLog.WriteLine($"[{InConnection.RemoteEP.Address}] {SharedCore.Language.Player}({cPlayer.Name}) {SharedCore.Language.PlayerConnected}");

		Player player = SharedCore.RepManager.Spawn(Game.PlayerClass, InConnection, null) as Player;
		player.SpawnPlayerState(cPlayer.Name, cPlayer.IsGuest, cPlayer.IsSpectator);

		Game.PlayerJoined(player);
	}

	private void PlayerDisconnected(NetConnection InConnection, string InReason)
	{
		// Connections that never reached Connected have no Player and are skipped.
		Player player = SharedCore.GetPlayer(InConnection);

		if (player == null)
			return;

		// Read before Dispose, because it is still needed for the log line after the player is
		// gone.
		string playerName = player.PlayerState.PlayerName;

		Game.PlayerLeaving(player);
		player.Dispose();

		string disconnectText = $"[{InConnection.RemoteEP.Address}] {SharedCore.Language.Player}({playerName}) {SharedCore.Language.PlayerDisconnected}";
		if (InReason.Length > 0)
			disconnectText += $" ({InReason})";

		ServerLog.WriteLine(disconnectText);

		Game.CheckKickVotes();
		Game.CheckMapVotes();
	}

	private void SharedCore_MasterStatusChanged(object InSender, StatusChangedEventArgs InArgs)
	{
		// Losing an established master connection ends the whole process with exit code 0. A
		// failed attempt that never connected only lets the retry timer run on.
		if (InArgs.NewStatus == ENetStatus.Connected)
			ServerLog.WriteLine(SharedCore.Language.ConnectedMaster);
		else if (InArgs.LastStatus == ENetStatus.Connected && InArgs.NewStatus == ENetStatus.Disconnected)
		{
			ServerLog.WriteLine(SharedCore.Language.ServerLostMaster);
			Environment.Exit(0);
		}
	}

	private void SharedCore_MasterConnectionApproved(object InSender, ConnectionApprovalEventArgs InArgs)
	{
		// Master reply layout: HASH_SIZE hash bytes, an approval flag and, only when approved, a
		// guest flag.
		byte[] hash = InArgs.Data.ReadBytes(SharedCore.HASH_SIZE);
		bool isApproved = InArgs.Data.ReadBoolean();

		foreach (KeyValuePair<NetConnection, ConnectingPlayer> player in _ConnectingPlayers)
		{
			// Only the first pending player with that hash is handled. A reply that matches no one
			// is dropped without reading its guest flag.
			if (player.Value.Hash.ElementsEquals(hash))
			{
				ConnectingPlayer cPlayer = player.Value;

				if (isApproved)
					cPlayer.IsGuest = InArgs.Data.ReadBoolean();

				// The first failing check picks the reason: denial, then guests not allowed, then
				// full player slots, then full spectator slots. An approved guest spectator on a
				// game without guests gets NoGuests even if spectator slots are full.
				if (!isApproved)
					Game.DisconnectClient(player.Key, EDisconnectReason.MasterDenied);
				else if (!Game.AllowGuests && cPlayer.IsGuest)
					Game.DisconnectClient(player.Key, EDisconnectReason.NoGuests);
				else if (!cPlayer.IsSpectator && Game.NumPlayers >= Game.MaxPlayers)
					Game.DisconnectClient(player.Key, EDisconnectReason.NoPlayerSlot);
				else if (cPlayer.IsSpectator && Game.NumSpectators >= Game.MaxSpectators)
					Game.DisconnectClient(player.Key, EDisconnectReason.NoSpectatorSlot);
				else
					player.Key.Accept();

				// The entry is not removed here; it leaves _ConnectingPlayers only when the
				// resulting status change arrives.
				break;
			}
		}
	}

	private void Manager_ConnectionApproval(object InSender, ConnectionApprovalEventArgs InArgs) { PlayerConnecting(InArgs.Connection, InArgs.Data); }

	private void Manager_StatusChanged(object InSender, StatusChangedEventArgs InArgs)
	{
		if (InArgs.NewStatus == ENetStatus.Connected)
			PlayerConnected(InArgs.Connection);
		else if (InArgs.LastStatus <= ENetStatus.Connected && InArgs.NewStatus >= ENetStatus.Disconnecting)
		{
			string disconnectReason = SharedCore.GetDisconnectReason(InArgs);

			if (InArgs.LastStatus == ENetStatus.Connected)
				PlayerDisconnected(InArgs.Connection, disconnectReason);
			else
				PlayerConnectionFailed(InArgs.Connection, disconnectReason);
		}
	}

	private void TransferHelper_TransferRequest(object InSender, TransferRequestEventArgs InArgs)
	{
		if (Game.OnTransferRequest(InArgs))
			_TransferHelper.AcceptTransfer(InArgs.Object);
		else
			_TransferHelper.DenyTransfer(InArgs.Object);
	}

	private void TransferHelper_TransferSetup(object InSender, TransferSetupEventArgs InArgs)
	{
		byte[] data = Game.OnTransferStart(InArgs);

		// Null or empty data from the game cancels the transfer instead of starting it.
		if (data != null && data.Length > 0)
			_TransferHelper.StartTransfer(InArgs.Object, data);
		else
			_TransferHelper.CancelAsync(InArgs.Object);
	}
}
}
