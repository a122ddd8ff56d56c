/*
 * Runs the game client. The constructor creates the window and graphics device and hooks its
 * events, and the Shown handler builds every subsystem (logs, input, renderers, content, audio,
 * network, forms) before opening the login form. Each window tick reads input, drains clients that
 * are shutting down, receives network data, ticks forms and game actors, then sends, timing each
 * stage. Each render clears to the sky colour and draws the world, the player overlay and the
 * forms. Stage times are summed per frame and turned into averages and percentage shares whenever
 * the window reports an averaging period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using dalbeVia;
using dalbeVia.Audio;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.OpenGL;

namespace Cuby
{
    #region GameCore class

    public class GameCore
    {
        #region paths

        /// <summary>
        /// Content paths are built by concatenation, so each folder constant ends with a slash; for
        /// example TEXTURES_PATH + SUB_FORMS + "Desktop" + TEX_EXTENSION gives
        /// "Content/Textures/Forms/Desktop.png".
        /// </summary>
        public const string MATERIALS_PATH = "Content/Materials/";
        public const string MESHES_PATH = "Content/Meshes/";
        public const string MODELS_PATH = "Content/Models/";
        public const string SOUNDS_PATH = "Content/Sounds/";
        public const string TEXTURES_PATH = "Content/Textures/";

        public const string SUB_BLOCKS = "Blocks/";
        public const string SUB_FORMS = "Forms/";
        public const string SUB_GAME = "Game/";
        public const string SUB_MESHES = "Meshes/";
        public const string SUB_CROSSHAIRS = "Crosshairs/";

        public const string MESH_EXTENSION = ".mesh";
        public const string MAT_EXTENSION = ".mat";
        public const string MODEL_EXTENSION = ".hWm";
        public const string SOUND_EXTENSION = ".ogg";
        public const string TEX_EXTENSION = ".png";

        const string CLIENT_LOG_FILE_NAME = "Client.log";
        const string CHAT_LOG_FILE_NAME = "Chat.log";

        #endregion paths

        /// <summary>
        /// Main server connection, shared statically. DisconnectClient and Manager_StatusChanged
        /// reassign it to a fresh NetClient on disconnect rather than clearing it.
        /// </summary>
        public static NetClient Client;
        public static string SessionName;
        public static byte[] SessionHash;
        public static bool IsGuest;

        /// <summary>
        /// Clients that have been told to disconnect but have not yet reached Disconnected.
        /// TickDisconnectingClients keeps ticking them each frame until they do, then drops them.
        /// </summary>
        List<NetClient> _DisconnectingClients;

        public static GameCore Instance { get; private set; }
        public static SpriteRenderer SpriteRenderer { get; private set; }
        public static PBR_ModelRenderer ModelRenderer { get; private set; }
        public static ContentManager Content { get; private set; }
        public static Desktop Desktop { get; private set; }
        public static AudioManager AudioManager { get; private set; }
        public static Player Player { get; set; }

        public static Log ClientLog { get; private set; }
        public static Log ChatLog { get; private set; }

        public Window Window { get; private set; }
        public GraphicsDevice Graphics { get; private set; }

        public Texture2D DesktopTex { get; private set; }
        public SpriteFont DesktopFont { get; private set; }
        public SpriteFont ChatFont { get; private set; }

        public float AvgTickTime { get; private set; }
        public float AvgRenderTime { get; private set; }
        public int FPS { get; private set; }

        public byte TickNetPrc { get; private set; }
        public byte TickFormsPrc { get; private set; }
        public byte TickGamePrc { get; private set; }

        public byte RenderWorldPrc { get; private set; }
        public byte RenderOverlayPrc { get; private set; }
        public byte RenderFormsPrc { get; private set; }

        /// <summary>
        /// With UseResolution3D set, the 3D view uses the configured size instead of the device
        /// size. Before the config exists, the device size is used.
        /// </summary>
        public int ScreenWidth { get { return SharedCore.Config != null && SharedCore.Config.UseResolution3D ? SharedCore.Config.ScreenWidth3D : Graphics.Width; } }
        public int ScreenHeight { get { return SharedCore.Config != null && SharedCore.Config.UseResolution3D ? SharedCore.Config.ScreenHeight3D : Graphics.Height; } }

        /// <summary>
        /// Sends the reason as a one-byte payload to a server that is still live and queues the old
        /// client to finish disconnecting. In every case it leaves the caller's variable holding a
        /// fresh NetClient. Passing ref Client makes InClient alias the static field, which is how
        /// the final check sees the new client as the main one and rebinds the replication manager
        /// to it.
        /// </summary>
        public static void DisconnectClient(ref NetClient InClient, EDisconnectReason InReason)
        {
            if (InClient != null)
            {
                NetConnection connection = InClient.ServerConnection;
                // Computed before the variable is reassigned, because afterwards InClient no
                // longer refers to the old client.
                bool isMainClient = InClient == Client;
                if (connection != null)
                {
                    // Going back to the login form happens only when the main client leaves a
                    // loaded world.
                    if (SharedCore.World != null && SharedCore.World.IsLoaded && isMainClient)
                        Instance.OpenLoginForm();

                    // Relies on the status enum order: values up to Connected are the live ones,
                    // so a client that is already disconnecting is not sent a second disconnect.
                    if (connection.Status <= ENetStatus.Connected)
                    {
                        NetBuffer buffer = new NetBuffer(Array.Empty<byte>());
                        buffer.AppendByte((byte)InReason);

                        InClient.Disconnect(buffer);
                        Instance._DisconnectingClients.Add(InClient);

                        // Losing the master server connection clears the session name, hash and
                        // guest flag.
                        if (InClient == SharedCore.MasterClient)
                            MasterDisconnected();

                        // User-requested disconnects are silent. Any other reason is shown to the
                        // player by its enum name.
                        if (InReason != EDisconnectReason.User && isMainClient)
                            ObjectManager.CreateInstance<MessageForm>(Desktop, InReason.ToString()).Show();
                    }
                }
            }

            InClient = new NetClient(NetPeerConfiguration.Default);
            InClient.NetLog = ClientLog;

            if (InClient == Client)
                SharedCore.RepManager.SetNetController(Client);
        }

        /// <summary>
        /// Resets the session identity. It is called both when the master client is disconnected
        /// here and from the master status event.
        /// </summary>
        static void MasterDisconnected()
        {
            SessionName = string.Empty;
            SessionHash = null;
            IsGuest = false;
        }

        #region initialization

        /// <summary>
        /// Instance is set first because static helpers such as DisconnectClient reach the game
        /// through it. Window and device sizes come from the config loaded here, and Setup waits
        /// for the Shown event.
        /// </summary>
        public GameCore()
        {
            Instance = this;

            SharedCore.SetupConfig();

            Window = NativeWindowFactory.Create(WindowOptions.Default);
            GraphicsDeviceOptions graphicsOptions = GraphicsDeviceOptions.Default;
            graphicsOptions.ClientWidth = SharedCore.Config.WindowedWidth;
            graphicsOptions.ClientHeight = SharedCore.Config.WindowedHeight;

            Graphics = GraphicsDeviceFactory.Create<OGLGraphicsDevice>(Window, graphicsOptions);

            Window.Shown += Shown;
            Window.Resize += Resize;
            Window.Closed += Closed;
            Window.AverageTimeElapsed += AverageTimeElapsed;
            Window.Tick += Tick;
            Window.Render += Render;

            Window.Run(Graphics);
        }

        public void Exit()
        {
            Window.Close();
        }

        /// <summary>
        /// Runs a stage and returns its wall time in milliseconds. One stopwatch is shared, so a
        /// measured method must not itself go through _Measure, or the outer time is lost.
        /// </summary>
        Func<Action<float>, float, float> _Measure;
        Stopwatch _Watch;

        /// <summary>
        /// The order matters. Logs come before the network client, which writes to ClientLog. The
        /// sprite renderer and content manager come before SetupForms, which loads textures and
        /// fonts and builds the Desktop. OpenLoginForm needs that Desktop.
        /// </summary>
        void Setup()
        {
            SetupMisc();
            SetupLogs();
            SetupInput();
            SetupRenderer();
            SetupContent();
            SetupAudio();
            SetupNet();
            SetupWindow();
            SetupForms();

            OpenLoginForm();
        }

        void SetupMisc()
        {
            _DisconnectingClients = new List<NetClient>();
            _Watch = new Stopwatch();
            _Measure = (InMethod, InDeltaTime) =>
            {
                _Watch.Restart();
                InMethod(InDeltaTime);
                _Watch.Stop();
                return (float)_Watch.Elapsed.TotalMilliseconds;
            };
        }

        void SetupLogs()
        {
            ClientLog = Log.Default;
            // FileMode.Create truncates the client log on each start, while the chat log below
            // uses Append and keeps its history across runs.
            ClientLog.LinkToFile(SharedCore.Config.LogDirectory + CLIENT_LOG_FILE_NAME, FileMode.Create);

            ChatLog = Log.Open("Chat");
            ChatLog.LinkToFile(SharedCore.Config.LogDirectory + CHAT_LOG_FILE_NAME, FileMode.Append);
            ChatLog.LogLineFormat = "{0:%te%}";
            ChatLog.TimeStampFormat = SharedCore.Config.TimeStampFormat;
        }

        void SetupInput()
        {
            GameConsole.RegisterAssembly(typeof(GameCore).Assembly);
            PlayerInput.Create(Window);
        }

        void SetupRenderer()
        {
            SpriteRenderer = new SpriteInstancer(Graphics);
            ModelRenderer = new PBR_ModelRenderer(Graphics);

            ModelRenderer.Camera.SetRange(1, SharedCore.Config.RenderDistance);
            ModelRenderer.Camera.SetFOV(SharedCore.Config.FOV);
        }

        void SetupContent()
        {
            Content = new ContentManager();
            Content.RegisterDevice(Graphics);
        }

        void SetupAudio()
        {
            AudioManager = new AudioManager(Window.Handle, -1, 48000, EInitFlags.StereoPan);
            AudioManager.Set3DFactors(0.015625f, 0.02f, 0f);
            AudioManager.MasterVolume = SharedCore.Config.MasterVolume;
            AudioManager.MusicVolume = SharedCore.Config.MusicVolume;
            AudioManager.SoundVolume = SharedCore.Config.SoundVolume;
        }

        void SetupNet()
        {
            Client = new NetClient(NetPeerConfiguration.Default);
            Client.NetLog = ClientLog;

            // Client exists before SharedCore.SetupNet runs. The two handlers subscribed
            // afterwards react to status changes on the master and replication connections.
            SharedCore.SetupNet();
            SharedCore.MasterStatusChanged += SharedCore_MasterStatusChanged;
            SharedCore.RepManager.StatusChanged += Manager_StatusChanged;
        }

        void SetupWindow()
        {
            Window.ActiveTargetFPS = SharedCore.Config.FPS;

            if (SharedCore.Config.VSync)
                Graphics.SetVSync(EVSyncType.On);

            if (!SharedCore.Config.Windowed)
                Window.WindowState = EWindowState.Fullscreen;
        }

        void SetupForms()
        {
            DesktopTex = Content.Load<Texture2D>(TEXTURES_PATH + SUB_FORMS + "Desktop" + TEX_EXTENSION, new TextureOptions(ETextureFlags.None));
            DesktopFont = Content.Load<SpriteFont>("Content/Fonts/Desktop.hWf");
            ChatFont = Content.Load<SpriteFont>("Content/Fonts/Chat.hWf");
            Desktop = new Desktop(Graphics, SpriteRenderer, DesktopFont, DesktopTex);
        }

        #endregion initialization

        #region events

        void Shown(object InSender, EventArgs InArgs)
        {
            Window.Text = AppManager.Instance.ProductName;
            Setup();
        }

        /// <summary>
        /// Only a normal windowed size is saved, so the configured windowed size survives going
        /// fullscreen or minimising.
        /// </summary>
        void Resize(object InSender, EventArgs InArgs)
        {
            if (Window.IsFullscreen || Window.WindowState == EWindowState.Minimized)
                return;

            SharedCore.Config.SetWindowedSize(Graphics.Size);
        }

        /// <summary>
        /// The config is written before the client disconnects. Client is passed by ref, so it is
        /// replaced with a fresh instance like any other disconnect.
        /// </summary>
        void Closed(object InSender, EventArgs InArgs)
        {
            SharedCore.MasterStatusChanged -= SharedCore_MasterStatusChanged;

            SharedCore.ConfigManager.WriteObject(SharedCore.Config);

            AudioManager.Dispose();

            DisconnectClient(ref Client, EDisconnectReason.User);
        }

        void AverageTimeElapsed(object InSender, AverageEventArgs InArgs)
        {
            SetTickTimes(InArgs.FrameCounter);
            SetRenderTimes(InArgs.FrameCounter);
        }

        #region tick

        float _LastTickNetTime,
            _LastTickFormsTime,
            _LastTickGameTime;

        /// <summary>
        /// Turns the sums collected by Tick into a per-frame average and each stage's share of the
        /// total, then clears the sums for the next period. Example: over 4 frames, 8 ms in total
        /// with 2 ms in network gives AvgTickTime 2 and TickNetPrc 25.
        /// </summary>
        void SetTickTimes(int InFrameCounter)
        {
            AvgTickTime = _TickTimer / InFrameCounter;

            TickNetPrc = (byte)(_TickNetTimer / _TickTimer * 100);
            TickFormsPrc = (byte)(_TickFormsTimer / _TickTimer * 100);
            TickGamePrc = (byte)(_TickGameTimer / _TickTimer * 100);

            _TickNetTimer = _TickFormsTimer = _TickGameTimer = _TickTimer = 0;
        }

        float _TickNetTimer,
            _TickFormsTimer,
            _TickGameTimer,

            _TickTimer;

        void Tick(float InDeltaTime)
        {
            // The stage timings logged here are from the previous frame, because this frame's
            // stages have not run yet.
            if (SharedCore.Config.StutterWarningsEnabled && Window.FrameTime >= SharedCore.Config.StutterWarningThreshold)
            {
                NoticeForm.Create<StutterForm>(Desktop);
                Log.Default.WriteLine("TickNet: " + _LastTickNetTime, ELogType.Warning);
                Log.Default.WriteLine("TickForms: " + _LastTickFormsTime, ELogType.Warning);
                Log.Default.WriteLine("TickGame: " + _LastTickGameTime, ELogType.Warning);

                Log.Default.WriteLine("RenderWorld: " + _LastRenderWorldTime, ELogType.Warning);
                Log.Default.WriteLine("RenderOverlay: " + _LastRenderOverlayTime, ELogType.Warning);
                Log.Default.WriteLine("RenderForms: " + _LastRenderFormsTime, ELogType.Warning);
            }

            // refresh current input
            PlayerInput.Instance.Tick(InDeltaTime);

            // Network receive runs before forms and game so they see this frame's messages. Send
            // runs last so the changes they make go out in the same tick.
            float tickNetTime = _Measure(TickDisconnectingClients, InDeltaTime);
            tickNetTime += _Measure(SharedCore.TickReceive, InDeltaTime);

            float tickFormsTime = _Measure(Desktop.Tick, InDeltaTime);

            float tickGameTime = _Measure(TickGame, InDeltaTime);

            tickNetTime += _Measure(SharedCore.TickSend, InDeltaTime);

            _LastTickNetTime = tickNetTime;
            _LastTickFormsTime = tickFormsTime;
            _LastTickGameTime = tickGameTime;

            _TickNetTimer += tickNetTime;
            _TickFormsTimer += tickFormsTime;
            _TickGameTimer += tickGameTime;

            _TickTimer += tickNetTime +
                          tickFormsTime +
                          tickGameTime;
        }

        void TickPhysics(float InDeltaTime) { }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited. Each client's
        /// messages are read until it reports Disconnected, and the break stops reading from a
        /// client that has just been removed.
        /// </summary>
        void TickDisconnectingClients(float InDeltaTime)
        {
            for (int i = _DisconnectingClients.Count - 1; i >= 0; i--)
            {
                NetClient client = _DisconnectingClients[i];
                client.Tick(InDeltaTime);

                NetMessage message;

                while ((message = client.ReadMessage()) != null)
                {
                    if (message.Type == ENetMessageType.StatusChanged)
                    {
                        StatusChangedEventArgs args = new StatusChangedEventArgs(message.Sender, message.Buffer);

                        if (args.NewStatus == ENetStatus.Disconnected)
                        {
                            _DisconnectingClients.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        void TickGame(float InDeltaTime)
        {
            SharedCore.TickActors(InDeltaTime);

            if (SharedCore.World != null && SharedCore.World.IsLoaded)
            {
                SharedCore.World.Root.Build(SharedCore.World.BuildVertices);
            }
        }

        #endregion tick

        #region render

        float _LastRenderWorldTime,
            _LastRenderOverlayTime,
            _LastRenderFormsTime;

        void Render(float InDeltaTime)
        {
            // With no world, the screen is cleared to black behind the forms.
            Color skyColor = SharedCore.World != null ? SharedCore.World.SkyColor : Color.Black;
            Graphics.Clear(skyColor, EClearFlags.Color | EClearFlags.Depth);

            float renderWorldTime = _Measure(RenderWorld, InDeltaTime);
            float renderOverlayTime = _Measure(RenderOverlay, InDeltaTime);

            float renderFormsTime = _Measure(Desktop.Render, InDeltaTime);

            _LastRenderWorldTime = renderWorldTime;
            _LastRenderOverlayTime = renderOverlayTime;
            _LastRenderFormsTime = renderFormsTime;

            _RenderWorldTimer += renderWorldTime;
            _RenderOverlayTimer += renderOverlayTime;
            _RenderFormsTimer += renderFormsTime;

            _RenderTimer += renderWorldTime +
                            renderOverlayTime +
                            renderFormsTime;
        }

        /// <summary>
        /// Same scheme as SetTickTimes, applied to the three render stages, with the sums cleared
        /// afterwards.
        /// </summary>
        void SetRenderTimes(int InFrameCounter)
        {
            AvgRenderTime = _RenderTimer / InFrameCounter;

            RenderWorldPrc = (byte)(_RenderWorldTimer / _RenderTimer * 100);
            RenderOverlayPrc = (byte)(_RenderOverlayTimer / _RenderTimer * 100);
            RenderFormsPrc = (byte)(_RenderFormsTimer / _RenderTimer * 100);

            _RenderWorldTimer = _RenderOverlayTimer = _RenderFormsTimer = _RenderTimer = 0;
        }

        float _RenderWorldTimer,
            _RenderOverlayTimer,
            _RenderFormsTimer,

            _RenderTimer;

        void RenderWorld(float InDeltaTime)
        {
            if (SharedCore.World == null || !SharedCore.World.IsLoaded)
                return;

            SharedCore.World.Render(InDeltaTime);
        }

        void RenderOverlay(float InDeltaTime)
        {
            if (Player == null)
                return;

            SpriteRenderer.Begin();
            Player.RenderOverlay(SpriteRenderer);
            SpriteRenderer.End();
        }

        /// <summary>
        /// At most one login form is opened through here. After showing it, every form except the
        /// last in Desktop.Forms is brought to the front in list order.
        /// </summary>
        void OpenLoginForm()
        {
            if (LoginForm.Instance != null)
                return;

            ObjectManager.CreateInstance<LoginForm>(Desktop).Show();

            for (int i = 0; i < Desktop.Forms.Count - 1; i++)
                Desktop.Forms[i].BringToFront();
        }

        #endregion render

        #endregion events

        #region helpers

        /// <summary>
        /// Handles the master connection leaving the live states, clearing the session fields the
        /// same way DisconnectClient does.
        /// </summary>
        void SharedCore_MasterStatusChanged(object InSender, StatusChangedEventArgs InArgs)
        {
            if (InArgs.LastStatus <= ENetStatus.Connected && InArgs.NewStatus >= ENetStatus.Disconnecting)
            {
                MasterDisconnected();
            }
        }

        /// <summary>
        /// Reacts to any replication connection leaving the live states. A client still
        /// Disconnecting is queued so it can finish. The main client is replaced and rebound so a
        /// new connection can be made. The login form opens only if the connection had been fully
        /// Connected, and a message form appears when SharedCore gives a non-empty reason.
        /// </summary>
        void Manager_StatusChanged(object InSender, StatusChangedEventArgs InArgs)
        {
            if (InArgs.LastStatus <= ENetStatus.Connected && InArgs.NewStatus >= ENetStatus.Disconnecting)
            {
                NetClient senderClient = InArgs.Connection.Owner as NetClient;

                if (InArgs.NewStatus == ENetStatus.Disconnecting)
                    _DisconnectingClients.Add(senderClient);

                if (senderClient == Client)
                {
                    Client = new NetClient(NetPeerConfiguration.Default);
                    Client.NetLog = ClientLog;
                    SharedCore.RepManager.SetNetController(Client);

                    JoinForm.Instance?.Close();
                }

                if (InArgs.LastStatus == ENetStatus.Connected)
                    OpenLoginForm();

                string disconnectReason = SharedCore.GetDisconnectReason(InArgs);

                if (!string.IsNullOrEmpty(disconnectReason))
                    ObjectManager.CreateInstance<MessageForm>(Desktop, disconnectReason).Show();
            }
        }

        #endregion helpers
    }

    #endregion GameCore class
}
