/*
 * Server-side game rules that other game types extend through virtual members and type properties.
 * Setup must run first: it lists the map files, creates the admin manager, spawns the replicated
 * GameState and then the teams, and members such as TryChangeTeam and ResetScores read State
 * directly. Tick drives the time limit from a Stopwatch and runs a map-vote countdown. Joins,
 * leaves, team changes and spectator switches keep NumPlayers and NumSpectators in step and
 * re-check kick and map votes. Maps load into the shared SharedCore.World, transfer requests
 * return serialized server info or world bytes, and most events are forwarded to every mutator in
 * MutatorList.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Cuby
{
	public abstract class GameMode : CoreDisposable, ICubyConfigClass
	{
		public const string SERVERINFO_TRANSFER_NAME = "ServerInfo";
		public const string WORLD_TRANSFER_NAME = "World";

		[LocalizationVariable]
		protected string GameText;
		[LocalizationVariable]
		protected string MapText;
		[LocalizationVariable]
		protected string PlayersText;
		[LocalizationVariable]
		protected string RedText;
		[LocalizationVariable]
		protected string BlueText;
		[LocalizationVariable]
		protected string MutatorNotFoundText;
		[LocalizationVariable]
		protected string OptionNotFoundText;


		[ConfigVariable]
		public float FriendlyFireScale { get; protected set; }
		[ConfigVariable]
		public int GoalScore { get; protected set; }
		[ConfigVariable]
		public int TimeLimitSeconds { get; protected set; }
		[ConfigVariable]
		public byte MaxPlayers { get; protected set; }
		[ConfigVariable]
		public byte MaxSpectators { get; protected set; }
		[ConfigVariable]
		public bool AllowGuests { get; protected set; }

		/// <summary>
		/// Length of the map-vote countdown that CheckMapVotes starts; with a value of 0 the vote
		/// runs on the first tick after the countdown starts.
		/// </summary>
		public ushort MapVoteTime;


		/// <summary>
		/// Measures wall-clock game time; RestartTimer starts it, and TickRemainingSeconds derives
		/// the remaining time from it rather than from the summed tick deltas.
		/// </summary>
		private readonly Stopwatch _GameTimer;

		/// <summary>
		/// Countdown state: CheckMapVotes arms _MapVoteSetup once more than half of NumPlayers have
		/// voted, _MapVoteTimer sums tick deltas, and PerformMapVote clears both.
		/// </summary>
		private float _MapVoteTimer;
		private bool _MapVoteSetup;


		/// <summary>
		/// WorldClass, GameStateClass and the two default pawn types are read here when spawning;
		/// overriding them substitutes subclasses.
		/// </summary>
		public virtual Type WorldClass { get { return typeof(World); } }
		public virtual Type GameStateClass { get { return typeof(GameState); } }
		public virtual Type VoteManagerClass { get { return typeof(VoteManager); } }
		public virtual Type PlayerClass { get { return typeof(Player); } }
		public virtual Type DefaultSpectatorPawnClass { get { return typeof(SpectatorPawn); } }
		public virtual Type DefaultPawnClass { get { return typeof(Pawn); } }


		public List<Mutator> MutatorList { get; private set; }

		public AdminManager AdminManager { get; private set; }
		public GameState State { get; private set; }
		public string Name { get; protected set; }
		public byte NumPlayers { get; protected set; }
		public byte NumSpectators { get; protected set; }
		public bool TeamBasedSpawns { get; protected set; }

		protected GameMode()
		{
			MutatorList = new List<Mutator>();
			_GameTimer = new Stopwatch();
		}
		/// <summary>
		/// When InDisposing is false, nothing is released here; an explicit dispose tears down the
		/// shared world and every actor.
		/// </summary>
		protected override void Dispose(bool InDisposing)
		{
			if (InDisposing)
			{
				SharedCore.World?.Dispose();
				SharedCore.DestroyActors();
			}
		}
		/// <summary>
		/// Tallies each player's MapVote into InMapVotes by value, one count per vote.
		/// </summary>
		private static void CountMapVotes(List<MapVoteCounter> InMapVotes)
		{
			for (var i = 0; i < SharedCore.Players.Count; i++)
			{
				var tempMapVote = SharedCore.Players[i].MapVote;
				if (tempMapVote != null)
				{
					var tempHasVote = false;
					// Linear search with Equals, so two votes are grouped only if the vote's
					// Equals says they match; for example, votes A, B, A become A:2 and B:1.
					foreach (var tempMapVoteCounter in InMapVotes)
					{
						if (tempMapVoteCounter.Vote.Equals(tempMapVote))
						{
							tempMapVoteCounter.Counter++;
							tempHasVote = true;
							break;
						}
					}
					if (tempHasVote == false)
					{
						InMapVotes.Add(new MapVoteCounter { Vote = tempMapVote, Counter = 1 });
					}
				}
			}
		}
		/// <summary>
		/// Collects every counter tied for the highest count, in input order. Example: for A:2,
		/// B:3, C:3, A is added, then cleared when B beats 2, and C is added as a tie, giving B and
		/// C. Empty input leaves the output empty.
		/// </summary>
		private static void GetMostVoted(IList<MapVoteCounter> InMapVotes, IList<MapVoteCounter> InMostVoted)
		{
			foreach (var tempMapVoteCounter in InMapVotes)
			{
				if (InMostVoted.Count == 0 || tempMapVoteCounter.Counter >= InMostVoted[0].Counter)
				{
					if (InMostVoted.Count > 0 && tempMapVoteCounter.Counter > InMostVoted[0].Counter)
					{
						InMostVoted.Clear();
					}
					InMostVoted.Add(tempMapVoteCounter);
				}
			}
		}


		#region Config
		public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase { SharedCore.SetConfigDefaults(this, InManager); }
		/// <summary>
		/// GoalScore and TimeLimitSeconds keep their default of 0 here; with a limit of 0,
		/// RestartTimer sets RemainingSeconds to 0, so the time limit is never checked.
		/// </summary>
		public virtual void SetConfigDefaults()
		{
			FriendlyFireScale = 1.0f;
			MaxPlayers = 8;
			MaxSpectators = 32;
			AllowGuests = true;
		}
		public virtual void SetLanguageDefaults()
		{
			GameText = MapText = PlayersText = RedText = BlueText = MutatorNotFoundText = OptionNotFoundText = string.Empty;
		}
		#endregion


		#region Tick
		/// <summary>
		/// The time limit runs before map voting, so within one tick OnTimeLimitReached fires
		/// before a vote result loads a map.
		/// </summary>
		public virtual void Tick(float InDeltaTime)
		{
			TickRemainingSeconds(InDeltaTime);
			TickMapVoting(InDeltaTime);
		}
		/// <summary>
		/// Runs only while RemainingSeconds is positive, so OnTimeLimitReached fires once per
		/// RestartTimer. Example: with a limit of 300 and 299.7 s elapsed, the result is 300 - 299
		/// = 1; at 300.2 s it becomes 0 and the callback fires. Truncation keeps the display at 1
		/// for the whole last second.
		/// </summary>
		private void TickRemainingSeconds(float InDeltaTime)
		{
			if (State != null && State.RemainingSeconds > 0)
			{
				State.RemainingSeconds = Math.Max(TimeLimitSeconds - (int)_GameTimer.Elapsed.TotalSeconds, 0);

				if (State.RemainingSeconds <= 0)
				{
					OnTimeLimitReached();
				}
			}
		}
		private void TickMapVoting(float InDeltaTime)
		{
			if (_MapVoteSetup == false)
			{
				return;
			}
			_MapVoteTimer += InDeltaTime;

			// MapVoteTime is in the same units as the summed InDeltaTime. PerformMapVote clears the
			// countdown, so the vote is not run again on the next tick.
			if (_MapVoteTimer >= MapVoteTime)
			{
				PerformMapVote();
			}
		}
		#endregion


		#region Pawns
		/// <summary>
		/// Owners that are not connected get no pawn. The class is chosen by the player's current
		/// spectator flag. If Spawn returns something that is not a Pawn, nothing is possessed and
		/// no spawn callback runs. Possess happens before the callbacks, so mutators see a pawn
		/// that is already owned.
		/// </summary>
		public virtual void SpawnPawn(Player InPlayer, Vector3 InSpawnPosition, Quaternion InSpawnRotation)
		{
			if (InPlayer.NetOwner.Status != ENetStatus.Connected)
			{
				return;
			}
			var tempPawn = SharedCore.RepManager.Spawn(InPlayer.PlayerState.IsSpectator ? InPlayer.SpectatorPawnClass : InPlayer.PawnClass, InPlayer.NetOwner, InPlayer, InSpawnPosition, InSpawnRotation) as Pawn;

			if (tempPawn != null)
			{
				InPlayer.Possess(tempPawn);

				if (InPlayer.PlayerState.IsSpectator)
				{
					SpectatorPawnSpawned(tempPawn);
				}
				else
				{
					PawnSpawned(tempPawn);
				}
			}
		}
		/// <summary>
		/// Position and rotation come from the overridable SetSpawn.
		/// </summary>
		public virtual void SpawnPawn(Player InPlayer)
		{
			SetSpawn(InPlayer, out var tempPosition, out var tempRotation);
			SpawnPawn(InPlayer, tempPosition, tempRotation);
		}
		/// <summary>
		/// A null or empty name becomes "Default". The map is built from an empty stream with no
		/// hash text and goes through the same LoadMap path as a file.
		/// </summary>
		public virtual void NewMap(string InMapName, ushort InX, ushort InY, ushort InZ)
		{
			if (string.IsNullOrEmpty(InMapName))
			{
				InMapName = "Default";
			}
			ServerCore.ServerLog.WriteLine($"{SharedCore.Language.ServerNewMap} ({MapText}: {InMapName})");
			var tempMapBytes = Map.CreateEmptyStream();
			tempMapBytes.Position = 0;
			LoadMap(InMapName, string.Empty, tempMapBytes);
		}
		/// <summary>
		/// The map name is the file name without its last extension, so "maps/castle.v2.map" yields
		/// "castle.v2". A file named ".map" yields an empty name, which aborts the load. The
		/// SHA-512 hex hash is taken from the path, then the whole file is read into memory for
		/// loading.
		/// </summary>
		public virtual void LoadMap(string InMapFileName)
		{
			var tempMapName = new FileInfo(InMapFileName).Name;
			var tempDotIndex = tempMapName.LastIndexOf('.');

			if (tempDotIndex != -1)
			{
				tempMapName = tempMapName.Substring(0, tempDotIndex);
			}
			if (string.IsNullOrEmpty(tempMapName))
			{
				return;
			}
			var tempHashText = Hashing.SHA512_File(InMapFileName).ToHexText();
			using (var tempStream = new MemoryStream(File.ReadAllBytes(InMapFileName)))
			{
				LoadMap(tempMapName, tempHashText, tempStream);
			}
		}
		/// <summary>
		/// The previous world is disposed before the new one is spawned with the map name and hash
		/// as arguments; the new world is then loaded with the encrypted flag set.
		/// </summary>
		public virtual void LoadMap(string InMapName, string InHashText, MemoryStream InStream)
		{
			ServerCore.ServerLog.WriteLine($"{SharedCore.Language.ServerLoading} ({MapText}: {InMapName})");
			SharedCore.World?.Dispose();
			SharedCore.World = SharedCore.RepManager.Spawn(WorldClass, null, null, InMapName, InHashText) as CubyWorld;
			SharedCore.World?.Load(InStream, new CubyWorldLoadOptions { IsEncrypted = true });
			ServerCore.ServerLog.WriteLine($"{MapText}: {SharedCore.World.Name}");
		}
		#endregion


		#region Players
		/// <summary>
		/// The reason travels as a single byte in the disconnect payload, so EDisconnectReason
		/// values must fit in a byte.
		/// </summary>
		public virtual void DisconnectClient(NetConnection InConnection, EDisconnectReason InReason)
		{
			var tempBuffer = new NetBuffer();
			tempBuffer.AppendByte((byte)InReason);
			InConnection.Disconnect(tempBuffer);
		}
		/// <summary>
		/// Only a non-spectator can switch, and only while spectator slots remain. Its outgoing
		/// kick votes are then removed, and kick and map votes are re-checked, because NumPlayers
		/// has just dropped and a smaller majority may now be met.
		/// </summary>
		public virtual void TrySpectate(Player InPlayer)
		{
			if (InPlayer.PlayerState.IsSpectator || NumSpectators >= MaxSpectators)
			{
				return;
			}
			TryJoinSpectate(InPlayer, (int)GameMessage.ID.BecameSpectator);
			RemoveKickVotes(InPlayer);
			CheckKickVotes();
			CheckMapVotes();
		}
		/// <summary>
		/// Only a spectator can join, and only while player slots remain.
		/// </summary>
		public virtual void TryJoin(Player InPlayer)
		{
			if (InPlayer.PlayerState.IsSpectator == false || NumPlayers >= MaxPlayers)
			{
				return;
			}
			TryJoinSpectate(InPlayer, (int)GameMessage.ID.JoinedPlayer);
		}
		/// <summary>
		/// A request for the current team, or for an index past TeamList, is ignored. The current
		/// pawn is killed without damage, and the new index travels as one extra byte with the
		/// broadcast.
		/// </summary>
		public virtual void TryChangeTeam(Player InPlayer, byte InTeamIndex)
		{
			if (InPlayer.PlayerState.TeamIndex == InTeamIndex)
			{
				return;
			}
			if (InTeamIndex >= State.TeamList.Count)
			{
				return;
			}
			InPlayer.PlayerState.TeamIndex = InTeamIndex;
			InPlayer.Pawn?.Die<NoDamage>(InPlayer, false);
			var tempMessageBuffer = new NetBuffer();
			tempMessageBuffer.AppendByte(InTeamIndex);
			this.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.ChangedTeam, InPlayer.PlayerState, InExtraData: tempMessageBuffer);
		}
		/// <summary>
		/// The counters rise according to the player's role on arrival. Pawn classes already set on
		/// the player are kept; only null ones take the mode defaults. Mutators are told after the
		/// join broadcast and the spawn.
		/// </summary>
		public virtual void PlayerJoined(Player InPlayer)
		{
			if (InPlayer.PlayerState.IsSpectator)
			{
				NumSpectators++;
			}
			else
			{
				NumPlayers++;
			}
			if (InPlayer.SpectatorPawnClass == null)
			{
				InPlayer.SpectatorPawnClass = DefaultSpectatorPawnClass;
			}
			if (InPlayer.PawnClass == null)
			{
				InPlayer.PawnClass = DefaultPawnClass;
			}
			ServerCore.Game.BroadCastLocalizedMessage<GameMessage>(InPlayer.PlayerState.IsSpectator ? (int)GameMessage.ID.JoinedSpectator : (int)GameMessage.ID.JoinedPlayer, InPlayer.PlayerState);
			ServerCore.Game.SpawnPawn(InPlayer);

			foreach (var tempMutator in MutatorList)
			{
				tempMutator.PlayerJoined(InPlayer);
			}
		}
		/// <summary>
		/// Kills the pawn before the leave broadcast. Only a leaving non-spectator withdraws its
		/// kick votes and notifies mutators; a leaving spectator just lowers NumSpectators.
		/// </summary>
		public virtual void PlayerLeaving(Player InPlayer)
		{
			if (InPlayer.Pawn != null)
			{
				InPlayer.Pawn.Die<NoDamage>(InPlayer, false);
			}
			ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.Left, InPlayer.PlayerState);

			if (InPlayer.PlayerState.IsSpectator)
			{
				NumSpectators--;
			}
			else
			{
				RemoveKickVotes(InPlayer);
				NumPlayers--;
				foreach (var tempMutator in MutatorList)
				{
					tempMutator.PlayerLeaving(InPlayer);
				}
			}
		}


		/// <summary>
		/// Removes InPlayer from every player's received kick votes, which withdraws the votes
		/// InPlayer cast. Only the first match per target is removed, so each voter is expected at
		/// most once per list.
		/// </summary>
		private static void RemoveKickVotes(Player InPlayer)
		{
			foreach (var tempPlayer in SharedCore.Players)
			{
				for (var j = 0; j < tempPlayer.ReceivedKickVotes.Count; j++)
				{
					if (tempPlayer.ReceivedKickVotes[j] == InPlayer)
					{
						tempPlayer.ReceivedKickVotes.RemoveAt(j);
						break;
					}
				}
			}
		}
		#endregion


		#region Events
		/// <summary>
		/// A null victim is ignored. Scoring runs before the death broadcast; with no killer, or
		/// with the victim as the killer, the message is a suicide.
		/// </summary>
		public virtual void PawnDied(DamageType InDamageType, Player InKilled, Player InKiller)
		{
			if (InKilled == null)
			{
				return;
			}
			ScoreKill(InDamageType, InKilled, InKiller);
			this.BroadCastLocalizedMessage<DeathMessage>((InKiller != null && InKiller != InKilled) ? (int)DeathMessage.ID.Killed : (int)DeathMessage.ID.Suicide, InKilled.PlayerState, InKiller?.PlayerState, InDamageType.GetType());
		}

		public virtual void OnGoalScoreReached()
		{
			EndGame();
		}
		public virtual void OnTimeLimitReached()
		{
			EndGame();
		}


		/// <summary>
		/// Rewinds the buffer so the name is read from the start, whatever was read before.
		/// </summary>
		public virtual bool OnTransferRequest(TransferRequestEventArgs InArgs)
		{
			InArgs.RequestBuffer.Position = 0;
			var tempName = InArgs.RequestBuffer.ReadString();
			// Only Download requests for the two named transfers are accepted.
			return InArgs.Type == ERequestType.Download && (tempName == SERVERINFO_TRANSFER_NAME || tempName == WORLD_TRANSFER_NAME);
		}
		/// <summary>
		/// Returns the payload for the named transfer, or null for any other name.
		/// </summary>
		public virtual byte[] OnTransferStart(TransferSetupEventArgs InArgs)
		{
			InArgs.RequestBuffer.Position = 0;
			var tempName = InArgs.RequestBuffer.ReadString();
			if (tempName == SERVERINFO_TRANSFER_NAME)
			{
				return GetServerInfoData();
			}
			else if (tempName == WORLD_TRANSFER_NAME)
			{
				return GetServerWorldData();
			}
			return null;
		}
		#endregion


		#region Setup
		/// <summary>
		/// Order matters: the map directory must exist before it is listed, State must exist before
		/// CreateTeams spawns teams into it, and SetupGame runs last, with the teams in place.
		/// </summary>
		public void Setup()
		{
			ServerCore.ServerLog.WriteLine($"{GameText}: {this}");

			Directory.CreateDirectory(SharedCore.Config.MapDirectory);
			Directory.CreateDirectory(SharedCore.Config.DataDirectory);

			SharedCore.MapList = Directory.GetFiles(SharedCore.Config.MapDirectory, "*.map", SearchOption.AllDirectories);
			AdminManager = ObjectManager.CreateInstance<AdminManager>();
			State = SharedCore.RepManager.Spawn(GameStateClass, null, null) as GameState;

			CreateTeams();
			SetupGame();
		}
		/// <summary>
		/// Names are comma-separated type names resolved by Type.GetType, which needs
		/// assembly-qualified names for types outside the calling assembly and the core library.
		/// Unknown names are logged through MutatorNotFoundText as argument {0}; found ones go
		/// through AddMutator.
		/// </summary>
		public void SetupMutators(string InMutatorsText)
		{
			if (string.IsNullOrEmpty(InMutatorsText))
			{
				return;
			}
			foreach (var tempMutatorText in InMutatorsText.Split(','))
			{
				var tempType = Type.GetType(tempMutatorText);
				if (tempType != null)
				{
					AddMutator(tempType);
				}
				else
				{
					Log.Default.WriteLine(string.Format(MutatorNotFoundText, tempMutatorText), ELogType.Warning);
				}
			}
		}
		/// <summary>
		/// ApplyOptionsFor removes each option it matches, so the game mode claims a key before any
		/// mutator sees it. Whatever is left at the end matched nothing and is logged as not found.
		/// </summary>
		public void SetupOptions(List<GameOption> InOptionList)
		{
			if (InOptionList == null)
			{
				return;
			}
			ApplyOptionsFor(this, InOptionList);
			foreach (var tempMutator in MutatorList)
			{
				ApplyOptionsFor(tempMutator, InOptionList);
			}
			foreach (var tempOption in InOptionList)
			{
				ServerCore.ServerLog.WriteLine(string.Format(OptionNotFoundText, tempOption.Key), ELogType.Warning);
			}
		}
		/// <summary>
		/// Each config variable of the object's type takes the first option whose key matches its
		/// member name, ignoring case. The values are rejoined with commas before conversion. A
		/// matched option is removed even when conversion fails, so a bad value is dropped without
		/// being reported as not found.
		/// </summary>
		private void ApplyOptionsFor(object InObject, List<GameOption> InOptionList)
		{
			if (InOptionList.Count > 0)
			{
				var tempType = InObject.GetType();
				foreach (var ConfigVar in SharedCore.ConfigManager.GetConfigVariables(tempType))
				{
					var tempOption = InOptionList.Where(X => string.Compare(X.Key, ConfigVar.MI.Name, true) == 0).FirstOrDefault();

					if (tempOption != null)
					{
						if (ConfigVar.MI.GetVariableType().TryConvert(tempOption.GetValuesText(), out var tempValue))
						{
							ConfigVar.MI.SetVariableValue(InObject, tempValue);
						}
						InOptionList.Remove(tempOption);
					}
				}
			}
		}

		protected virtual void SetupGame()
		{
		}

		/// <summary>
		/// The base mode has one team, named by PlayersText and coloured white.
		/// </summary>
		protected virtual void CreateTeams()
		{
			this.CreateTeam<Team>(PlayersText, CubyColor.White);
		}
		/// <summary>
		/// Teams are spawned through State with State as the first argument; Team.Created casts its
		/// Owner to GameState to register itself in TeamList.
		/// </summary>
		protected void CreateTeam<T>(params object[] InParams) where T : Team
		{
			State.Spawn<T>(State, InParams);
		}
		#endregion


		#region Game
		/// <summary>
		/// Clears both per-player and per-team scores.
		/// </summary>
		protected void ResetScores()
		{
			foreach (var tempPlayerState in SharedCore.PlayerStates)
			{
				tempPlayerState.Score = 0;
			}
			foreach (var tempTeam in State.TeamList)
			{
				tempTeam.Score = 0;
			}
		}
		/// <summary>
		/// Setting RemainingSeconds to 0 stops TickRemainingSeconds, so a reset clock never reports
		/// the time limit.
		/// </summary>
		protected void ResetTimer()
		{
			State.RemainingSeconds = 0;
			_GameTimer.Reset();
		}
		/// <summary>
		/// Setting RemainingSeconds to the full limit re-arms TickRemainingSeconds for one more
		/// OnTimeLimitReached.
		/// </summary>
		protected void RestartTimer()
		{
			State.RemainingSeconds = TimeLimitSeconds;
			_GameTimer.Restart();
		}
		#endregion


		/// <summary>
		/// Flips the player's role and moves one count between the byte counters. The step is 1 or
		/// (byte)-1 = 255, and byte arithmetic wraps, so adding 255 subtracts 1. Example: with 3
		/// players and 2 spectators, when a player starts spectating, 3 + 255 = 258 wraps to 2 and
		/// 2 - 255 wraps to 3. The flag flips before any spawn, so SpawnPawn picks the class for
		/// the new role; an existing pawn is killed instead of spawning a new one.
		/// </summary>
		protected virtual void TryJoinSpectate(Player InPlayer, int InSwitch)
		{
			var tempValue = (byte)(InPlayer.PlayerState.IsSpectator ? 1 : -1);
			NumPlayers += tempValue;
			NumSpectators -= tempValue;
			InPlayer.PlayerState.SetSpectator(!InPlayer.PlayerState.IsSpectator);
			if (InPlayer.Pawn != null)
			{
				InPlayer.Pawn.Die<NoDamage>(InPlayer, false);
			}
			else
			{
				SpawnPawn(InPlayer);
			}
			this.BroadCastLocalizedMessage<GameMessage>(InSwitch, InPlayer.PlayerState);
		}
		/// <summary>
		/// With no world loaded, the spawn is the origin with no rotation.
		/// </summary>
		protected virtual void SetSpawn(Player InPlayer, out Vector3 OutPosition, out Quaternion OutRotation)
		{
			OutPosition = Vector3.Zero;
			OutRotation = Quaternion.Identity;
			SharedCore.World?.GetSpawnView(InPlayer.PlayerState, out OutPosition, out OutRotation);
		}
		/// <summary>
		/// Each spectator pawn gets a SpectatorWeapon before the mutators run.
		/// </summary>
		protected virtual void SpectatorPawnSpawned(Pawn InPawn)
		{
			InPawn.GiveItem<SpectatorWeapon>();

			foreach (var tempMutator in MutatorList)
			{
				tempMutator.SpectatorPawnSpawned(InPawn);
			}
		}
		protected virtual void PawnSpawned(Pawn InPawn)
		{
			foreach (var tempMutator in MutatorList)
			{
				tempMutator.PawnSpawned(InPawn);
			}
		}
		/// <summary>
		/// Only a distinct killer with a player state gains one point; team scores are not changed
		/// here. Mutators are called for every kill, suicides included.
		/// </summary>
		protected virtual void ScoreKill(DamageType InDamageType, Player InKilled, Player InKiller)
		{
			if (InKiller != null && InKiller != InKilled && InKiller.PlayerState != null)
			{
				InKiller.PlayerState.Score++;
			}
			foreach (var tempMutator in MutatorList)
			{
				tempMutator.ScoreKill(InDamageType, InKilled, InKiller);
			}
		}
		/// <summary>
		/// Fills the summary sent to clients: name, map and slot counts first, then name/value
		/// settings (one "Mutator" entry per mutator), then each player's name and ping; mutators
		/// append last.
		/// </summary>
		protected virtual void GetServerInfo(ref ServerInfo InServerInfo)
		{
			InServerInfo.Name = SharedCore.Config.ServerName;
			InServerInfo.MapName = SharedCore.World != null ? SharedCore.World.Name : string.Empty;
			InServerInfo.NumPlayers = NumPlayers;
			InServerInfo.MaxPlayers = MaxPlayers;
			InServerInfo.NumSpectators = NumSpectators;
			InServerInfo.MaxSpectators = MaxSpectators;
			InServerInfo.Settings.Add(new SettingInfo { Name = "Version", Value = SharedCore.VERSION });
			InServerInfo.Settings.Add(new SettingInfo { Name = "Platform", Value = Environment.OSVersion.Platform.ToString() });
			if (SharedCore.Config != null)
			{
				InServerInfo.Settings.Add(new SettingInfo { Name = "TickRate", Value = SharedCore.Config.TickRate.ToString() });
			}
			if (State != null)
			{
				InServerInfo.Settings.Add(new SettingInfo { Name = "Game", Value = State.GameName });
			}
			InServerInfo.Settings.Add(new SettingInfo { Name = "AllowGuests", Value = AllowGuests.ToString() });
			foreach (var tempMutator in MutatorList)
			{
				InServerInfo.Settings.Add(new SettingInfo("Mutator", tempMutator.ToString()));
			}

			foreach (var tempPlayer in SharedCore.Players)
			{
				InServerInfo.Players.Add(new PlayerInfo { Name = tempPlayer.PlayerState.PlayerName, Ping = tempPlayer.NetOwner.Ping });
			}
			foreach (var tempMutator in MutatorList)
			{
				tempMutator.GetServerInfo(ref InServerInfo);
			}
		}
		protected virtual void StartGame()
		{
			RestartTimer();
		}
		protected virtual void EndGame()
		{
		}


		public void AddMutator<T>() where T : Mutator
		{
			AddMutator(typeof(T));
		}
		/// <summary>
		/// A null type throws. A type already in the list, matched exactly, is ignored. A type
		/// whose instance is not a Mutator is dropped without a log. The mode itself is passed to
		/// the mutator's constructor.
		/// </summary>
		public void AddMutator(Type InMutatorType)
		{
			if (InMutatorType == null)
			{
				throw new ArgumentNullException(nameof(InMutatorType));
			}
			if (MutatorList.Any(X => X.GetType() == InMutatorType))
			{
				return;
			}
			if (!(ObjectManager.CreateInstance(InMutatorType, this) is Mutator tempMutator))
			{
				return;
			}
			MutatorList.Add(tempMutator);
			Log.Default.WriteLine($"Mutator: {tempMutator}");
		}
		/// <summary>
		/// Console command that sets one variable on every actor whose type is the named type or
		/// derives from it. Unknown types or variables, and values that fail conversion, are
		/// skipped silently; the command returns true in every case.
		/// </summary>
		[ExecMethod]
		public bool Set(string InTypeName, string InVarName, string InValueText)
		{
			var tempType = Type.GetType(InTypeName);
			if (tempType == null)
			{
				return true;
			}
			var tempMemberInfo = tempType.GetVariable(InVarName);
			if (tempMemberInfo == null)
			{
				return true;
			}
			foreach (var tempActor in SharedCore.Actors)
			{
				var tempActorType = tempActor.GetType();
				if (tempActorType == tempType || tempActorType.IsSubclassOf(tempType))
				{
					if (tempMemberInfo.GetVariableType().TryConvert(InValueText, out var tempValue))
					{
						tempMemberInfo.SetVariableValue(tempActor, tempValue);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Example: "Game=Deathmatch?Map=castle?Mutators=A,B?Foo=1" gives game "Deathmatch", map
		/// "castle" and mutators "A,B", and leaves only Foo as an option. Walking backwards keeps
		/// RemoveAt from shifting entries not yet visited. Because earlier entries are visited
		/// last, the first occurrence of a repeated key wins.
		/// </summary>
		[ExecMethod]
		public bool Travel(string InTravelText)
		{
			var tempOptions = GameOption.ListFromText(InTravelText);
			string tempGameName = null;
			string tempMapName = null;
			string tempMutators = null;

			for (var i = tempOptions.Count - 1; i >= 0; i--)
			{
				var tempOption = tempOptions[i];
				if (string.Compare(tempOption.Key, "Game", true) == 0 && tempOption.Values.Length > 0)
				{
					tempGameName = tempOption.Values[0];
				}
				else if (string.Compare(tempOption.Key, "Map", true) == 0 && tempOption.Values.Length > 0)
				{
					tempMapName = tempOption.Values[0];
				}
				else if (string.Compare(tempOption.Key, "Mutators", true) == 0 && tempOption.Values.Length > 0)
				{
					tempMutators = tempOption.GetValuesText();
				}
				else
				{
					continue;
				}
				tempOptions.RemoveAt(i);
			}
			ServerCore.Instance.Travel(tempGameName, tempMapName, tempMutators, tempOptions);
			return true;
		}
		[ExecMethod]
		public bool ChangeGame(string InGameType)
		{
			ServerCore.Instance.Travel(InGameType, null, null, null);
			return true;
		}
		[ExecMethod]
		public bool ChangeMap(string InMapName)
		{
			ServerCore.Instance.Travel(null, InMapName, null, null);
			return true;
		}
		[ExecMethod]
		public bool ChangeMutators(string InMutators)
		{
			ServerCore.Instance.Travel(null, null, InMutators, null);
			return true;
		}
		[ExecMethod]
		public bool ChangeBlockSize(uint InBlockSize)
		{
			return true;
		}
		/// <summary>
		/// The save task is not awaited, so the command returns before the save finishes.
		/// </summary>
		[ExecMethod]
		public bool SaveMap()
		{
			SharedCore.World?.SaveAsync();
			return true;
		}
		[ExecMethod]
		public bool SaveMap(bool InCrop)
		{
			SharedCore.World?.SaveAsync(new CubyWorldSaveOptions { Crop = InCrop });
			return true;
		}
		/// <summary>
		/// Sends one client message per player; the optional player states, type and extra data are
		/// passed along as given.
		/// </summary>
		public void BroadCastLocalizedMessage<T>(int InSwitch, PlayerState InPS1 = null, PlayerState InPS2 = null, Type InExtraType = null, NetBuffer InExtraData = null) where T : LocalizedMessage
		{
			foreach (var tempPlayer in SharedCore.Players)
			{
				tempPlayer.ClientLocalizedMessage(typeof(T), InSwitch, InPS1, InPS2, InExtraType, InExtraData);
			}
		}
		public void BroadCast(string InMessage)
		{
			foreach (var tempPlayer in SharedCore.Players)
			{
				tempPlayer.ClientChat(InMessage);
			}
		}
		/// <summary>
		/// Majority rule: with 4 players, 4 votes run the vote at once, 3 votes (more than 2) start
		/// the countdown, and 2 do nothing. With no players and no votes the counts are equal, so
		/// an empty vote runs and loads nothing. The countdown is armed only once until
		/// PerformMapVote clears it.
		/// </summary>
		public void CheckMapVotes()
		{
			var tempHasVoted = 0;
			foreach (var tempPlayer in SharedCore.Players)
			{
				if (tempPlayer.MapVote != null)
				{
					tempHasVoted++;
				}
			}
			if (tempHasVoted == NumPlayers)
			{
				PerformMapVote();
			}
			else if (_MapVoteSetup == false && tempHasVoted > NumPlayers * 0.5f)
			{
				_MapVoteSetup = true;
				_MapVoteTimer = 0.0f;
			}
		}
		public void CheckKickVotes()
		{
			for (var i = 0; i < SharedCore.Players.Count; i++)
			{
				CheckKickVotes(SharedCore.Players[i]);
			}
		}
		/// <summary>
		/// A kick needs strictly more than half the players. NumPlayers &gt;&gt; 1 is 2 for both 4
		/// and 5 players, so 3 votes are needed in each case. The broadcast carries the vote count
		/// and the player count as one byte each.
		/// </summary>
		public void CheckKickVotes(Player InPlayer)
		{
			if (InPlayer.ReceivedKickVotes.Count <= (NumPlayers >> 1))
			{
				return;
			}
			var tempMessageBuffer = new NetBuffer();
			tempMessageBuffer.AppendByte((byte)InPlayer.ReceivedKickVotes.Count);
			tempMessageBuffer.AppendByte(NumPlayers);
			this.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.Kicked, InPlayer.PlayerState, InExtraData: tempMessageBuffer);
			ServerCore.Game.DisconnectClient(InPlayer.NetOwner, EDisconnectReason.Kicked);
		}
		private byte[] GetServerInfoData()
		{
			var tempServerInfo = new ServerInfo();
			GetServerInfo(ref tempServerInfo);
			return tempServerInfo.ToBuffer().Data;
		}
		/// <summary>
		/// Blocks the calling thread until the world is serialized.
		/// </summary>
		private byte[] GetServerWorldData()
		{
			Task<byte[]> tempTask = SharedCore.World.GetBytesAsync();
			tempTask.Wait();
			return tempTask.Result;
		}
		/// <summary>
		/// Tallies the votes, clears them and the countdown, then picks uniformly among the tied
		/// leaders (the upper bound of Next is exclusive). A CreateMap vote builds a new map with
		/// 1024 per dimension. Otherwise MapID indexes the file list built in Setup, and an
		/// out-of-range ID loads nothing.
		/// </summary>
		private void PerformMapVote()
		{
			var tempMapVotes = new List<MapVoteCounter>();
			var tempMostVoted = new List<MapVoteCounter>();

			CountMapVotes(tempMapVotes);
			GetMostVoted(tempMapVotes, tempMostVoted);
			// The votes and the countdown are spent, so neither a later CheckMapVotes (a player
			// leaving) nor the countdown's end performs them again.
			_MapVoteSetup = false;
			_MapVoteTimer = 0.0f;
			foreach (var tempPlayer in SharedCore.Players)
				tempPlayer.MapVote = null;
			if (tempMostVoted.Count > 0)
			{
				var tempIndex = SharedCore.Random.Next(0, tempMostVoted.Count);
				var tempMapVote = tempMostVoted[tempIndex].Vote;

				if (tempMapVote.VoteType == EMapVoteType.CreateMap)
				{
					NewMap(string.Empty, 1024, 1024, 1024);
				}
				else if (tempMapVote.MapID >= 0 && tempMapVote.MapID < SharedCore.MapList.Count())
				{
					LoadMap(SharedCore.MapList[tempMapVote.MapID]);
				}
			}
		}
	}
}
