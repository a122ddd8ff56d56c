/*
 * Holds process-wide state shared by client and server: config and language managers, the
 * replication manager, the master-server client, the world and the actor, player and player-state
 * lists. SetupConfig must run first, because the language path comes from Config. SetupNet runs
 * after the network peer exists and registers wire formats for color, vectors and quaternions.
 * Each frame calls TickReceive, TickActors and TickSend in that order. TickReceive turns
 * master-client messages into the MasterStatusChanged and MasterConnectionApproved events, and
 * TickActors adds fixed 60 Hz physics steps to each actor's variable tick.
 */
#region

using System;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using ColorObj = dalbeVia.Core.Color;

#endregion

namespace Cuby
{
public static class SharedCore
{
	public static event EventHandler<StatusChangedEventArgs> MasterStatusChanged;
	public static event EventHandler<ConnectionApprovalEventArgs> MasterConnectionApproved;

	public static readonly Random Random = new Random();
	public static List<Actor> Actors{ get; private set; } = new List<Actor>();
	public static List<Player> Players{ get; private set; } = new List<Player>();
	public static List<PlayerState> PlayerStates{ get; private set; } = new List<PlayerState>();

	public const string CONFIGS_PATH = "Configs/";

	public const string SERVERLIST_TRANSFER_NAME = "ServerList";
	public const string WEB_HOST = "https://gamehost.example/";

	/// <summary>
	/// Length in bytes of the player hash read from and written to approval messages.
	/// </summary>
	public const byte HASH_SIZE = 64;
	/// <summary>
	/// Clients sending any other version string are disconnected with WrongVersion by ServerCore.
	/// </summary>
	public const string VERSION = "R24";

	public const string MASTER_HOST = "gamehost.example";
	/// <summary>
	/// Assigned in SetupNet; ServerCore.Stop sets it back to null.
	/// </summary>
	public static NetClient MasterClient;
	public const ushort DEFAULT_SERVER_PORT = 24250;
	public const ushort DEFAULT_MASTER_PORT = 24251;

	public static XmlConfigManager<ConfigVariable> ConfigManager{ get; private set; }
	public static XmlConfigManager<LocalizationVariable> LanguageManager{ get; private set; }

	public static GameConfig Config{ get; private set; }
	public static Language Language{ get; private set; }

	public static ReplicationManager RepManager{ get; private set; }

	public static GameState GameState{ get; set; }
	public static CubyWorld World{ get; set; }

	public static string[] MapList;

	private const float PHYSICS_TIMESTEP = 1.0f / 60.0f;

	/// <summary>
	/// Leftover time carried between ticks; after TickActors it is always below one step.
	/// </summary>
	private static float _PhysicsTimer;

	public static Player GetPlayer(NetConnection InConnection)
	{
		// Linear search by NetOwner; a null connection or no match returns null.
		if (InConnection != null)
			foreach (Player player in Players)
				if (player.NetOwner == InConnection)
					return player;

		return null;
	}

	/// <summary>
	/// A full disconnect reports the transport's disconnect type. Otherwise, an optional leading
	/// byte is read as an EDisconnectReason, and User or no data yields an empty string.
	/// </summary>
	public static string GetDisconnectReason(StatusChangedEventArgs InArgs)
	{
		string disconnectReason = string.Empty;

		if (InArgs.NewStatus == ENetStatus.Disconnected)
			disconnectReason = InArgs.DisconnectType.ToString();
		else if (InArgs.Data.BytesToRead >= 1)
		{
			// A byte outside the defined enum values still casts, and ToString then yields its
			// number.
			EDisconnectReason value = (EDisconnectReason) InArgs.Data.ReadByte();

			if (value != EDisconnectReason.User)
				disconnectReason = value.ToString();
		}

		return disconnectReason;
	}

	public static void DestroyActors()
	{
		// Walks from the end, so an actor that removes itself from Actors on Dispose does not
		// shift entries not yet visited.
		for (int i = Actors.Count - 1; i >= 0; i--)
			Actors[i].Dispose();
	}

	public static void SetConfigDefaults<T>(ICubyConfigClass InObject, ConfigManager<T> InManager) where T : ConfigVariableBase
	{
		// The as cast gives null for the other manager type, so only the defaults for the calling
		// manager are applied.
		if (InManager as XmlConfigManager<ConfigVariable> == ConfigManager)
			InObject.SetConfigDefaults();

		if (InManager as XmlConfigManager<LocalizationVariable> == LanguageManager)
			InObject.SetLanguageDefaults();
	}

	public static void SetupConfig()
	{
		Assembly assembly = Assembly.GetExecutingAssembly();

		ConfigManager = new XmlConfigManager<ConfigVariable>(CONFIGS_PATH);
		ConfigManager.RegisterAssembly(assembly);
		Config = ObjectManager.CreateInstance<GameConfig>();

		// The language directory comes from Config, so this manager can only be built after
		// GameConfig is loaded.
		LanguageManager = new XmlConfigManager<LocalizationVariable>(Config.LanguageDirectory);
		LanguageManager.RegisterAssembly(assembly);
		LanguageManager.NoGeneration = true;
		Language = ObjectManager.CreateInstance<Language>();

		AppManager.Instance.LogDirectory = Config.LogDirectory;
	}

	public static void SetupNet()
	{
		Assembly assembly = Assembly.GetExecutingAssembly();

		MasterClient = new NetClient(NetPeerConfiguration.Default);

		// A client process uses GameCore.Client; on the server that is null and ServerCore.Server
		// is used, so the peer must exist before this call.
		NetPeer peer = (NetPeer) GameCore.Client ?? ServerCore.Server;
		RepManager = new ReplicationManager(peer);
		RepManager.RegisterNetAssembly(assembly);
		RegisterNetTypes();
	}

	public static void TickReceive(float InDeltaTime)
	{
		RepManager.TickReceive(InDeltaTime);

		// Drains every queued master message. StatusChanged raises MasterStatusChanged, Data
		// raises MasterConnectionApproved, and other types are dropped; both events have a null
		// sender.
		MasterClient.Tick(InDeltaTime);

		NetMessage message;
		while ((message = MasterClient.ReadMessage()) != null)
			if (message.Type == ENetMessageType.StatusChanged)
				MasterStatusChanged?.Invoke(null, new StatusChangedEventArgs(message.Sender, message.Buffer));
			else if (message.Type == ENetMessageType.Data)
				MasterConnectionApproved?.Invoke(null, new ConnectionApprovalEventArgs(message.Sender, message.Buffer));
	}

	public static void TickSend(float InDeltaTime) { RepManager.TickSend(InDeltaTime); }

	public static void TickActors(float InDeltaTime)
	{
		_PhysicsTimer += InDeltaTime;
		// Example: leftover 0.01 plus delta 0.03 gives 0.04, which is 2 steps of 1/60 with about
		// 0.0067 carried over. A short delta can give 0 steps, and then only Tick runs.
		int physicsLoops = (int) (_PhysicsTimer / PHYSICS_TIMESTEP);

		if (physicsLoops > 0)
			_PhysicsTimer -= physicsLoops * PHYSICS_TIMESTEP;

		// Reverse order keeps the remaining indices valid when an actor removes itself from Actors
		// while ticking.
		for (int i = Actors.Count - 1; i >= 0; i--)
		{
			Actor actor = Actors[i];

			if (actor.IsDisposed || actor.NoTick || !actor.IsNetSetup)
				continue;

			actor.Tick(InDeltaTime);

			if (physicsLoops > 0)
			{
				// PreTickPhysics and PostTickPhysics run once per tick around all steps of that
				// actor.
				actor.PreTickPhysics();

				for (int j = 0; j < physicsLoops; j++)
				{
					// The first step is flagged First and the last Last; with a single step, both
					// flags are set.
					actor.TickPhysics(PHYSICS_TIMESTEP, (j == 0 ? EStepFlags.First : EStepFlags.None) | (j == physicsLoops - 1 ? EStepFlags.Last : EStepFlags.None));

					// A disposed actor takes no further steps but still gets PostTickPhysics.
					if (actor.IsDisposed)
						break;
				}

				actor.PostTickPhysics();
			}
		}
	}

	#region Net

	private static object ReadColor(NetBuffer InBuffer)
	{
		// Wire order is R, G, B, A to match AppendColor; FromArgb takes alpha first, hence the
		// reordering.
		byte r = InBuffer.ReadByte(), g = InBuffer.ReadByte(), b = InBuffer.ReadByte(), a = InBuffer.ReadByte();
		return ColorObj.FromArgb(a, r, g, b);
	}

	private static object ReadVector2(NetBuffer InBuffer)
	{
		Vector2 value;
		// Two singles, X then Y, matching AppendVector2.
		value.X = InBuffer.ReadSingle();
		value.Y = InBuffer.ReadSingle();
		return value;
	}

	private static object ReadVector3(NetBuffer InBuffer)
	{
		Vector3 value;
		// Three singles in X, Y, Z order, matching AppendVector3.
		value.X = InBuffer.ReadSingle();
		value.Y = InBuffer.ReadSingle();
		value.Z = InBuffer.ReadSingle();
		return value;
	}

	private static object ReadQuaternion(NetBuffer InBuffer)
	{
		Quaternion value;
		// Four singles in X, Y, Z, W order, matching AppendQuaternion.
		value.X = InBuffer.ReadSingle();
		value.Y = InBuffer.ReadSingle();
		value.Z = InBuffer.ReadSingle();
		value.W = InBuffer.ReadSingle();
		return value;
	}

	private static void AppendColor(NetBuffer InBuffer, object InValue)
	{
		ColorObj value = (ColorObj) InValue;
		InBuffer.AppendByte(value.R);
		InBuffer.AppendByte(value.G);
		InBuffer.AppendByte(value.B);
		InBuffer.AppendByte(value.A);
	}

	private static void AppendVector2(NetBuffer InBuffer, object InValue)
	{
		Vector2 value = (Vector2) InValue;
		InBuffer.AppendSingle(value.X);
		InBuffer.AppendSingle(value.Y);
	}

	private static void AppendVector3(NetBuffer InBuffer, object InValue)
	{
		Vector3 value = (Vector3) InValue;
		InBuffer.AppendSingle(value.X);
		InBuffer.AppendSingle(value.Y);
		InBuffer.AppendSingle(value.Z);
	}

	private static void AppendQuaternion(NetBuffer InBuffer, object InValue)
	{
		Quaternion value = (Quaternion) InValue;
		InBuffer.AppendSingle(value.X);
		InBuffer.AppendSingle(value.Y);
		InBuffer.AppendSingle(value.Z);
		InBuffer.AppendSingle(value.W);
	}

	private static void RegisterNetTypes()
	{
		// Each reader and writer pair must agree on field order and size, or every later value in
		// the buffer is read misaligned.
		RepManager.RegisterNetType<ColorObj>(ReadColor, AppendColor);
		RepManager.RegisterNetType<Vector2>(ReadVector2, AppendVector2);
		RepManager.RegisterNetType<Vector3>(ReadVector3, AppendVector3);
		RepManager.RegisterNetType<Quaternion>(ReadQuaternion, AppendQuaternion);
	}

	#endregion
}
}
