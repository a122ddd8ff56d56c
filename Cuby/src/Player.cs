using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Numerics;
using dalbeVia;
using dalbeVia.Audio;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using Label = dalbeVia.Forms.Label;

namespace Cuby
{
    public abstract partial class Player : Actor
    {
        /// <summary>
        /// Axis name bound to UnlockCursor in CreateInputComponent; input mappings must use this
        /// exact name for the binding to fire.
        /// </summary>
        public const string UNLOCK_CURSOR_NAME = "UnlockCursor";

        /// <summary>
        /// Character limit applied by Say and TeamSay before encryption; longer messages are cut to
        /// this length, not rejected.
        /// </summary>
        public const ushort MAX_CHAT_LENGTH = 512;

        /// <summary>
        /// Shared key used by Encrypt in Say and TeamSay and by Decrypt in ClientChatEncrypted;
        /// both sides read this same constant.
        /// </summary>
        const string CHAT_PASSWORD = "CHAT_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Minimum seconds between accepted ServerSay and ServerTeamSay calls from one player; both
        /// share _LastSay, so a TeamSay 0.2 s after a Say is dropped.
        /// </summary>
        const float MIN_SAY_INTERVAL = 0.4f;

        /// <summary>
        /// Cap on the client Chat history; ClientChat removes the oldest entry once the count goes
        /// past it.
        /// </summary>
        const ushort MAX_CHAT_LINES = 1000;

        /// <summary>
        /// These three hold the open form or null; the closed handler passed to OpenFormType nulls
        /// the field, so the matching Show* exec opens a fresh form next time.
        /// </summary>
        MidGameForm _MidGameForm;

        VoteForm _VoteForm;

        ChatForm _ChatForm;

        /// <summary>
        /// Server-side UTC time of the last accepted chat message; it starts at DateTime's default
        /// minimum, so the first message always passes the interval check.
        /// </summary>
        DateTime _LastSay;

        #region Networked

        /// <summary>
        /// Assigned by SpawnPlayerState and replicated reliably and in order; many server methods
        /// dereference it without a null check, so it must exist before they run.
        /// </summary>
        [NetVariable(SendType = ENetSendType.ReliableSequenced)]
        public PlayerState PlayerState { get; private set; }

        public override bool IsOnlyOwnerReplicated => true;

        #endregion

        /// <summary>
        /// Server-side list of players who voted to kick this player; ServerKickVote adds or
        /// removes entries and CheckKickVotes reads it.
        /// </summary>
        public List<Player> ReceivedKickVotes { get; private set; }

        /// <summary>
        /// Created in Created only when IsClient, so it stays null on a side where IsClient is
        /// false.
        /// </summary>
        public List<Chat> Chat { get; private set; }

        public string ChatSoundName { get; protected set; }

        /// <summary>
        /// Type spawned by SpawnPlayerState; SetDefaultProperties sets it to PlayerState.
        /// </summary>
        public Type PlayerStateClass { get; set; }

        public Type SpectatorPawnClass { get; set; }

        public Type PawnClass { get; set; }

        public ScoreBoard ScoreBoard { get; private set; }

        public HUD HUD { get; private set; }

        public Actor ViewTarget { get; private set; }

        /// <summary>
        /// Changed only through Possess, which calls UnPossessed on the old pawn before PossessedBy
        /// on the new one.
        /// </summary>
        public Pawn Pawn { get; private set; }

        public int NumMovementCorrections { get; set; }

        public int RenderMode { get; private set; }

        public int DebugLevel { get; private set; }

        public bool ShowDebugInfo { get; private set; }

        public bool HideOverlays { get; private set; }

        /// <summary>
        /// This player's latest map vote; ServerMapVote replaces it rather than adding another.
        /// </summary>
        public MapVote MapVote { get; internal set; }

        /// <summary>
        /// If the spawned object isn't a PlayerState, the as cast leaves PlayerState null.
        /// </summary>
        public void SpawnPlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator)
        {
            PlayerState = Spawn(PlayerStateClass, this, InPlayerName, InIsGuest, InIsSpectator) as PlayerState;
        }

        public override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);
            PlayerState?.Tick(InDeltaTime);
            // The camera is updated every frame, after the base actor and PlayerState have ticked.
            UpdateCam(InDeltaTime);
        }

        #region Graphics

        public virtual void RenderOverlay(SpriteRenderer InCanvas)
        {
            // When ToggleHUD has hidden overlays, pawn overlay drawing is skipped too, matching
            // the hidden overlay forms.
            if (HideOverlays)
            {
                return;
            }

            (ViewTarget as Pawn)?.RenderOverlay(InCanvas);
        }

        #endregion

        #region Game

        public override void OnWorldLoaded(World InWorld)
        {
            base.OnWorldLoaded(InWorld);
            if (IsClient)
            {
                // The HUD type comes from GameState.HUDClass; if GameState or HUDClass is null,
                // OpenFormType returns null, and ClientChat then drops every line because it needs
                // a HUD. The closed handler clears HUD.
                HUD = OpenFormType<HUD>(SharedCore.GameState?.HUDClass, (InSender, InArgs) => HUD = null);
                // Sets up movement on the client at world load for a pawn that is already
                // possessed.
                Pawn?.Movement?.SetupMovement();
            }
        }

        /// <summary>
        /// Empty override: the controller itself does not move.
        /// </summary>
        public override void PerformMove(float InDeltaTime)
        {
        }

        /// <summary>
        /// On the server, ClientChat forwards the raw text to the owning client. On a client the
        /// text is prefixed with the white color code, which comes after the HUD's system color and
        /// so overrides it.
        /// </summary>
        public void ClientMessage(string InMessage)
        {
            if (IsServer)
            {
                ClientChat(InMessage, null, false);
            }
            else
            {
                ClientChat(CubyColor.White.ToString("C") + InMessage, null, false);
            }
        }

        public void PawnDied(Pawn InPawn)
        {
            // Only the current pawn's death unpossesses; the death of any other pawn is ignored.
            if (InPawn == Pawn)
            {
                Possess(null);
            }
        }

        public void Possess(Pawn InPawn)
        {
            // Same pawn: returns early, so UnPossessed and PossessedBy aren't repeated and no
            // network calls are sent again.
            if (Pawn == InPawn)
            {
                return;
            }

            Pawn?.UnPossessed();
            Pawn = InPawn;
            Pawn?.PossessedBy(this);

            // The server mirrors the change to the owning client through ClientPossess, which runs
            // Possess there, and points the view at the new pawn, or at null after a death.
            if (IsServer)
            {
                ClientPossess(InPawn);
                SetViewTarget(InPawn);
            }
        }

        public void SetViewTarget(Actor InActor)
        {
            // With a null target, the camera is updated once from the previous target before it is
            // cleared, because UpdateCam returns early once ViewTarget is null.
            if (InActor == null)
            {
                UpdateCam(0.0f);
            }
            ViewTarget = InActor;

            // A client refreshes its camera at once; the server tells the owning client through
            // ClientSetViewTarget.
            if (IsClient)
            {
                UpdateCam(0.0f);
            }
            else if (IsServer)
            {
                ClientSetViewTarget(ViewTarget);
            }
        }

        public void UpdateCam(float InDeltaTime)
        {
            // Also skipped when the target has no RootComponent, which leaves the camera where it
            // was.
            if (ViewTarget == null || ViewTarget.RootComponent == null)
            {
                return;
            }

            if (IsClient)
            {
                var camera = GameCore.ModelRenderer.Camera;
                ViewTarget.GetView(out Vector3 pos, out Quaternion rot);
                camera.Position = pos;
                camera.Rotation = rot;
                camera.Tick(InDeltaTime);
                // The listener gets the view position, zero velocity, the negated camera forward
                // and world up.
                GameCore.AudioManager.Listener.Set(pos, Vector3.Zero, -camera.Forward, Vector3.UnitY);
            }
        }

        #endregion

        #region CodeOnly

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            // Subclasses can replace this type after calling base.
            PlayerStateClass = typeof(PlayerState);
        }

        protected override void Created()
        {
            // GameCore.Player and Chat are assigned before base.Created runs, so they are already
            // set during it.
            if (IsClient)
            {
                GameCore.Player = this;
                Chat = new List<Chat>();
            }

            base.Created();

            // Registered on both sides; ServerSay and ServerTeamSay iterate SharedCore.Players to
            // deliver chat.
            SharedCore.Players.Add(this);

            ReceivedKickVotes = new List<Player>();
            ChatSoundName = "Content/Sounds/Game/Chat.ogg";
        }

        protected override void Destroyed()
        {
            base.Destroyed();

            SharedCore.Players.Remove(this);

            // The server disconnects the owner's connection and disposes the owned state and pawn;
            // a client clears the global player and closes each form it tracks.
            if (IsServer)
            {
                ServerCore.Game.DisconnectClient(NetOwner, EDisconnectReason.User);
                PlayerState?.Dispose();
                Pawn?.Dispose();
            }
            else if (IsClient)
            {
                GameCore.Player = null;
                HUD?.Close();
                ScoreBoard?.Close();
                _MidGameForm?.Close();
                _ChatForm?.Close();
                _VoteForm?.Close();
            }
        }

        protected override InputComponent CreateInputComponent(object[] InParams)
        {
            var inputComp = CreateComponent<InputComponent>();
            // UnlockCursor receives the axis amount every time the binding fires.
            inputComp.BindAxis(UNLOCK_CURSOR_NAME, UnlockCursor);
            return inputComp;
        }

        protected virtual void UnlockCursor(float InAmount)
        {
            // Any positive amount forces the cursor unlocked; zero or below releases the force.
            PlayerInput.Instance.SetForceUnlockCursor(InAmount > 0.0f);
        }

        protected virtual T OpenFormType<T>(EventHandler<FormClosedEventArgs> InFormClosed) where T : CubyForm
        {
            // Uses T itself as the concrete type to create.
            return OpenFormType<T>(typeof(T), InFormClosed);
        }

        protected virtual T OpenFormType<T>(Type InFormType, EventHandler<FormClosedEventArgs> InFormClosed) where T : CubyForm
        {
            if (IsServer)
            {
                return null;
            }

            // The type must be T or derive from it; for example, a null ScoreBoardClass yields
            // null and no form opens.
            if (InFormType == null || (InFormType != typeof(T) && !InFormType.IsSubclassOf(typeof(T))))
            {
                return null;
            }

            // Created on GameCore.Desktop; the as cast yields null if creation does not produce a
            // T.
            var picker = ObjectManager.CreateInstance(InFormType, GameCore.Desktop) as T;
            if (picker != null)
            {
                picker.Show();
                // The handler is attached after Show; callers use it to clear their tracking field
                // when the form closes.
                picker.FormClosed += InFormClosed;
            }
            return picker;
        }

        #endregion

        #region Execs

        [ExecMethod]
        public virtual bool SetRenderMode(byte InRenderMode)
        {
            // Stored one lower: input 1 gives RenderMode 0, and 0 gives -1.
            RenderMode = InRenderMode - 1;
            return true;
        }

        [ExecMethod]
        public virtual bool SetDebugLevel(byte InDebugLevel)
        {
            DebugLevel = InDebugLevel;
            return true;
        }

        [ExecMethod]
        public virtual bool ToggleDebugInfo()
        {
            ShowDebugInfo = !ShowDebugInfo;
            return true;
        }

        [ExecMethod]
        protected bool AdminLogin(string InName, string InPassword)
        {
            // Success is reported by a server broadcast, not by the return value.
            ServerAdminLogin(InName, InPassword);
            return true;
        }

        [ExecMethod]
        protected bool AdminLogout()
        {
            ServerAdminLogout();
            return true;
        }

        /// <summary>
        /// Executes the command provided
        /// </summary>
        [ExecMethod]
        protected bool Admin(string InCommand)
        {
            // Runs on the server only if PlayerState.IsAdmin is set there.
            ServerExecute(InCommand);
            return true;
        }

        [ExecMethod]
        protected bool Say(string InMessage)
        {
            // Empty input is ignored but still reported as handled.
            if (string.IsNullOrEmpty(InMessage))
            {
                return true;
            }

            if (InMessage.Length > MAX_CHAT_LENGTH)
            {
                // Example: a 600-character message sends only its first 512 characters.
                InMessage = InMessage.Substring(0, MAX_CHAT_LENGTH);
            }

            // Encrypted with CHAT_PASSWORD before sending; ClientChatEncrypted decrypts it on each
            // receiver.
            ServerSay(InMessage.Encrypt(CHAT_PASSWORD));

            return true;
        }

        [ExecMethod]
        protected bool TeamSay(string InMessage)
        {
            if (string.IsNullOrEmpty(InMessage))
            {
                return true;
            }

            if (InMessage.Length > MAX_CHAT_LENGTH)
            {
                InMessage = InMessage.Substring(0, MAX_CHAT_LENGTH);
            }

            // Same flow as Say, but the server delivers only to players on the sender's team.
            ServerTeamSay(InMessage.Encrypt(CHAT_PASSWORD));

            return true;
        }

        [ExecMethod]
        protected bool Talk()
        {
            // Opens the command box prefilled with "Say ", so the typed line runs the Say exec;
            // skipped with no HUD or while already typing.
            if (HUD != null && !HUD.IsTyping)
            {
                HUD.ShowCommandBox("Say ");
            }
            return true;
        }

        [ExecMethod]
        protected bool TeamTalk()
        {
            if (HUD != null && !HUD.IsTyping)
            {
                HUD.ShowCommandBox("TeamSay ");
            }
            return true;
        }

        [ExecMethod]
        protected bool ShowMidGameForm()
        {
            // An open form is brought to the front instead of opening a second one.
            if (_MidGameForm != null)
            {
                _MidGameForm.BringToFront();
                return true;
            }

            _MidGameForm = OpenFormType<MidGameForm>((InSender, InArgs) => _MidGameForm = null);

            return true;
        }

        [ExecMethod]
        protected bool ShowChatForm()
        {
            if (_ChatForm != null)
            {
                _ChatForm.BringToFront();
            }
            else
            {
                _ChatForm = OpenFormType<ChatForm>((InSender, InArgs) => _ChatForm = null);
            }
            return true;
        }

        [ExecMethod]
        protected bool ShowVoteForm()
        {
            if (_VoteForm != null)
            {
                _VoteForm.BringToFront();
            }
            else
            {
                _VoteForm = OpenFormType<VoteForm>((InSender, InArgs) => _VoteForm = null);
            }
            return true;
        }

        [ExecMethod]
        protected bool ToggleScoreBoard()
        {
            if (ScoreBoard != null)
            {
                // Close does not clear ScoreBoard directly; the FormClosed handler set at opening
                // does, so the next toggle opens the board again.
                ScoreBoard.Close();
            }
            else
            {
                // The board type comes from GameState.ScoreBoardClass and may resolve to null.
                ScoreBoard = OpenFormType<ScoreBoard>(SharedCore.GameState?.ScoreBoardClass, (InSender, InArgs) => ScoreBoard = null);
            }

            return true;
        }

        [ExecMethod]
        protected bool ToggleHUD()
        {
            // Flips the flag read by RenderOverlay and sets visibility only on forms marked
            // IsOverlay; other forms are left as they are.
            HideOverlays = !HideOverlays;
            foreach (CubyForm overlay in GameCore.Desktop.Forms)
            {
                if (overlay.IsOverlay)
                {
                    overlay.Visible = !HideOverlays;
                }
            }

            return true;
        }

        [ExecMethod]
        protected bool Suicide()
        {
            ServerSuicide();
            return true;
        }

        [ExecMethod]
        protected bool Spectate()
        {
            ServerSpectate();
            return true;
        }

        [ExecMethod]
        protected bool Join()
        {
            ServerJoin();
            return true;
        }

        [ExecMethod]
        protected bool ChangeTeam(byte InTeamIndex)
        {
            ServerChangeTeam(InTeamIndex);
            return true;
        }

        [ExecMethod]
        protected bool Disconnect()
        {
            // GameCore.Client is passed by ref, so the call can update that field itself.
            GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.User);
            return true;
        }

        [ExecMethod]
        protected bool Reconnect()
        {
            // Without a PlayerState nothing happens, not even actor teardown.
            if (PlayerState == null)
            {
                return true;
            }

            // The connection list and spectator flag are read first, so they are kept across
            // SharedCore.DestroyActors.
            var connections = SharedCore.RepManager.NetController.Connections;
            bool isSpectator = PlayerState.IsSpectator;

            SharedCore.DestroyActors();

            // With no connection, the actors are already destroyed and no join form opens.
            if (connections.Count <= 0)
            {
                return true;
            }

            Disconnect();
            // Rejoins the first connection's remote endpoint with the same spectator choice.
            ObjectManager.CreateInstance<JoinForm>(GameCore.Desktop, connections[0].RemoteEP, isSpectator).Show();

            return true;
        }

        [ExecMethod]
        protected bool QuickSave()
        {
            // Does nothing when no world is loaded.
            SharedCore.World?.SaveAsync(null);
            return true;
        }

        [ExecMethod]
        protected bool SaveWorld()
        {
            ObjectManager.CreateInstance<SaveWorldForm>(GameCore.Desktop).Show();
            return true;
        }

        #endregion

        #region Networking

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientSetViewTarget(Actor InActor)
        {
            // Off the client, forwards to the owning client via NetCall and stops; on the client,
            // applies the change locally.
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientSetViewTarget, InActor);
                return;
            }

            SetViewTarget(InActor);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientPossess(Pawn InPawn)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientPossess, InPawn);
                return;
            }

            Possess(InPawn);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientLocalizedMessage(Type InMessageType, int InSwitch, PlayerState InPS1 = null, PlayerState InPS2 = null, Type InExtraType = null, NetBuffer InExtraData = null)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientLocalizedMessage, InMessageType, InSwitch, InPS1, InPS2, InExtraType, InExtraData);
                return;
            }

            // IsSubclassOf rejects LocalizedMessage itself, so the type must derive from it
            // strictly.
            if (InMessageType == null || !InMessageType.IsSubclassOf(typeof(LocalizedMessage)))
            {
                return;
            }

            if (!(ObjectManager.CreateInstance(InMessageType) is LocalizedMessage message))
            {
                return;
            }

            // Text and sound come from the same switch and arguments. The text goes to chat as a
            // system line with no PlayerState, and the sound plays at AnnouncerVolume.
            string parsed = message.GetParsedText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
            ClientChat(parsed, null, false);
            string snd = message.GetSound(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
            PlaySound(snd, SharedCore.Config.AnnouncerVolume, true);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientChatEncrypted(string InText, PlayerState InPS = null, bool InIsTeamSay = false)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientChatEncrypted, InText, InPS, InIsTeamSay);
                return;
            }

            // Dropped when no HUD exists, the same condition ClientChat checks.
            if (HUD == null || string.IsNullOrEmpty(InText))
            {
                return;
            }

            ClientChat(InText.Decrypt(CHAT_PASSWORD), InPS, InIsTeamSay);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientChat(string InText, PlayerState InPS = null, bool InIsTeamSay = false)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientChat, InText, InPS, InIsTeamSay);
                return;
            }

            if (HUD == null || string.IsNullOrEmpty(InText))
            {
                return;
            }
            Chat chat = new Chat();
            // 0 is a system line with no PlayerState, 1 is this player's own line and 2 is another
            // player's; it picks the HUD color and is stored on the entry.
            byte chatType = (byte)(InPS == null ? 0 : InPS == PlayerState ? 1 : 2);
            
            string chatColor = HUD.GetChatColor(chatType);
            string teamsay = InIsTeamSay ? "(TeamSay)" : string.Empty;
            // Example: for player P with team say, the result is "P", the yellow code, "(TeamSay):
            // ", then the chat color and the text. System lines get no prefix.
            string prefix = InPS == null ? string.Empty : $"{InPS.PlayerName}{CubyColor.Yellow.ToString("C")}{teamsay}: {chatColor}";
            InText = prefix + InText;
            // Local time formatted by Config.TimeStampFormat, then a space and the color code.
            chat.Text = string.Format(SharedCore.Config.TimeStampFormat, DateTime.Now) + " " + chatColor + InText;
            chat.Type = chatType;
            Chat.Add(chat);

            // Adding the 1001st line removes the oldest, so the history holds at 1000.
            if (Chat.Count > MAX_CHAT_LINES)
            {
                Chat.RemoveAt(0);
            }

            _ChatForm?.OnChat();
            HUD.AddChatLine(chat);

            // Only player lines are written to ChatLog and play the chat sound; system and
            // localized lines don't.
            if (InPS != null)
            {
                GameCore.ChatLog.WriteLine(chat.Text, ELogType.Info, ELogFlags.Remote);
                PlaySound(ChatSoundName, 1.0f, true);
            }
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
        public void ClientActorPlaySound(Actor InActor, string InSoundName, float InVolume, bool InPlay2D)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(ERepCommands.ClientActorPlaySound, InActor, InSoundName, InVolume, InPlay2D);
                return;
            }

            // The actor may not exist on this client; then nothing plays.
            InActor?.PlaySound(InSoundName, InVolume, InPlay2D);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerAdminLogin(string InName, string InPassword)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerAdminLogin, InName, InPassword);
                return;
            }

            // Rejects empty credentials and players who are already admins; PlayerState must be
            // set.
            if (string.IsNullOrEmpty(InName) || string.IsNullOrEmpty(InPassword) || PlayerState.IsAdmin)
            {
                return;
            }

            // Takes the first admin entry with exactly this name; its password must equal the one
            // given.
            var adminUser = ServerCore.Game.AdminManager.AdminUsers.Where(X => X.Name == InName).FirstOrDefault();
            if (adminUser == null || adminUser.Password != InPassword)
            {
                return;
            }

            PlayerState.SetAdmin(true);

            // Broadcast to all players.
            ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.AdminLogin, PlayerState, null, null, null);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerAdminLogout()
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerAdminLogout);
                return;
            }

            // For a non-admin, logout changes nothing and nothing is broadcast.
            if (!PlayerState.IsAdmin)
            {
                return;
            }

            PlayerState.SetAdmin(false);

            ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.AdminLogout, PlayerState, null, null, null);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerExecute(string InCommand)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerExecute, InCommand);
                return;
            }

            // The admin check is done on the server, and the command runs in the server's console.
            if (string.IsNullOrEmpty(InCommand) || !PlayerState.IsAdmin)
            {
                return;
            }

            GameConsole.Execute(InCommand, false);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerSay(string InMessage)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerSay, InMessage);
                return;
            }

            if (ServerCore.Game == null || string.IsNullOrEmpty(InMessage))
            {
                return;
            }

            // Example: with the last message accepted at 10.0 s, one at 10.3 s is silently dropped
            // and one at 10.4 s passes; dropped messages don't move _LastSay.
            if ((DateTime.UtcNow - _LastSay).TotalSeconds < MIN_SAY_INTERVAL)
            {
                return;
            }

            foreach (Player player in SharedCore.Players)
            {
                // Sent still encrypted to every player, the sender included; each receiver
                // decrypts it.
                player.ClientChatEncrypted(InMessage, PlayerState, false);
            }

            _LastSay = DateTime.UtcNow;
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerTeamSay(string InMessage)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerTeamSay, InMessage);
                return;
            }

            if (ServerCore.Game == null || string.IsNullOrEmpty(InMessage))
            {
                return;
            }

            if ((DateTime.UtcNow - _LastSay).TotalSeconds < MIN_SAY_INTERVAL)
            {
                return;
            }

            foreach (Player player in SharedCore.Players)
            {
                // Includes the sender; every listed player's PlayerState must exist here.
                if (player.PlayerState.TeamIndex == PlayerState.TeamIndex)
                {
                    player.ClientChatEncrypted(InMessage, PlayerState, true);
                }
            }

            _LastSay = DateTime.UtcNow;
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerSpectate()
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerSpectate);
                return;
            }

            // The game decides whether the switch is allowed; nothing happens without a game.
            ServerCore.Game?.TrySpectate(this);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerJoin()
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerJoin);
                return;
            }

            ServerCore.Game?.TryJoin(this);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerChangeTeam(byte InTeamIndex)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerChangeTeam, InTeamIndex);
                return;
            }

            ServerCore.Game?.TryChangeTeam(this, InTeamIndex);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerSuicide()
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerSuicide);
                return;
            }

            // Only a possessed pawn can suicide; otherwise nothing happens.
            Pawn?.Suicide();
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerKickVote(PlayerState InPS)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerKickVote, InPS);
                return;
            }

            // Spectators can neither vote nor be voted against, and the target must have an owner.
            if (InPS == null || InPS.Owner == null || InPS.IsSpectator || PlayerState.IsSpectator)
            {
                return;
            }

            var on = InPS.Owner as Player;

            // Voting again for the same player withdraws the vote and broadcasts NoKick; a first
            // vote is added below.
            for (int i = 0; i < on.ReceivedKickVotes.Count; i++)
            {
                if (on.ReceivedKickVotes[i] == this)
                {
                    ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.NoKick, PlayerState, on.PlayerState, null, null);
                    on.ReceivedKickVotes.RemoveAt(i);
                    return;
                }
            }

            on.ReceivedKickVotes.Add(this);
            ServerCore.Game.BroadCastLocalizedMessage<GameMessage>((int)GameMessage.ID.Kick, PlayerState, on.PlayerState, null, null);

            // Only new votes trigger the check; withdrawals do not.
            ServerCore.Game.CheckKickVotes(on);
        }

        [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
        public void ServerMapVote(byte InVoteType, ushort InMapID)
        {
            if (RepManager.NetMode != ENetMode.Server)
            {
                NetCall(ERepCommands.ServerMapVote, InVoteType, InMapID);
                return;
            }

            // Replaces any earlier vote; the second argument is always 0 here.
            MapVote = new MapVote(InVoteType, 0, InMapID);
            // The game re-checks all map votes after each change.
            ServerCore.Game?.CheckMapVotes();
        }

        #endregion
    }
}
