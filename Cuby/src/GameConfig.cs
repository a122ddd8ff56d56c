/*
 * Holds the game's persistent client and server settings as config properties, most tagged with
 * the settings tab they belong to. SetConfigDefaults fills in the values, but only when the shared
 * config manager calls it. It writes through the property setters, so engine objects that already
 * exist pick up the values at once. Each hand-written setter compares against its backing field
 * and returns on equality. Otherwise it pushes the new value into the live engine (window, camera,
 * audio, HUD, world autosave timer), skipping that step while the target is null. CheckSettings
 * writes backing fields directly to pull out-of-range values back in, without firing those side
 * effects.
 */
using System;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;

namespace Cuby
{
    public class GameConfig : IConfigClass
    {
        [ConfigVariable]
        [Setting(Tab = ESettingTab.General)]
        public string ScreenShotMask { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.General, Max = 32)]
        public string TimeStampFormat { get; private set; }

        /// <summary>
        /// Range checks run as soon as the object exists. At that point the fields still hold zero,
        /// so _FOV of 0 is raised to 60 and _AutoSaveWorldInterval of 0 to 5.
        /// </summary>
        public GameConfig()
        {
            CheckSettings();
        }

        public void SetConfigDefaults<T>(ConfigManager<T> InManager)
            where T : ConfigVariableBase
        {
            // The `as` cast yields null when InManager is not an XmlConfigManager<ConfigVariable>.
            // Any manager other than SharedCore.ConfigManager fails this identity check and leaves
            // the settings untouched.
            if (InManager as XmlConfigManager<ConfigVariable> != SharedCore.ConfigManager)
            {
                return;
            }
            
            // Defaults go through the property setters, so setters with side effects fire here. A
            // setter whose value already equals its field returns early: Windowed = false on a
            // fresh instance does nothing, because _Windowed is already false.
            ScreenShotMask = "Cuby_{0:dd.MM.yyyy_HH-mm-ss}";
            TimeStampFormat = "[{0:HH:mm}]";
            // Assigning 1000 here also sets Log.Default.HistoryCount to 1000 through the setter.
            LogHistoryCount = 1000;
            CommandHistoryCount = 10;

            Windowed = false;
            UseResolution3D = false;
            ScreenWidth3D = 640;
            ScreenHeight3D = 480;
            RenderDistance = 10000;
            WindowedWidth = 1024;
            WindowedHeight = 768;
            FPS = 120;
            MasterVolume = 0.1f;
            MusicVolume = 0.5f;
            SoundVolume = 0.5f;
            AnnouncerVolume = 1f;
            Sensitivity = 0.25f;
            ChatVisibleTime = 5f;
            NumChatLines = 4;
            CrossHairName = "Plus";
            CrossHairSize = 32;
            CrossHairRed = 255;
            CrossHairGreen = 255;
            CrossHairBlue = 255;
            // Seconds; the setter multiplies by 1000, so 300 becomes a 300000 ms timer interval
            // once a world exists.
            AutoSaveWorldInterval = 300;
            AutoSaveWorldEnabled = false;
            StutterWarningThreshold = 15;
            StutterWarningsEnabled = false;
            FOV = 80;
            DodgeDoubleClickTime = 0.25f;
            // The directory defaults are all relative paths ending in a slash.
            LanguageDirectory = "Content/Languages/en-US/";
            MapDirectory = "Maps/";
            ScreenShotDirectory = "ScreenShots/";
            LogDirectory = "Logs/";
            DataDirectory = "Data/";
            ServerName = "Cuby Server";
            StartGame = "Cuby.CreativeGame";
            Mutators = "";
            StartMap = "Default";
            ServerPort = SharedCore.DEFAULT_SERVER_PORT;
            TickRate = 60;

            // A new settings object replaces any earlier one. ClientBlockTypes gets one slot per
            // NUM_BLOCK_SELECTION, and the loop sets every slot to 2.
            BlockLauncherSettings = new BlockLauncherSettings();
            BlockLauncherSettings.ClientBlockTypes = new ushort[BlockLauncher.NUM_BLOCK_SELECTION];
            
            for (int i = 0; i < BlockLauncherSettings.ClientBlockTypes.Length; i++)
            {
                BlockLauncherSettings.ClientBlockTypes[i] = 2;
            }

            // The select distance starts at the top of the range that CheckSettings enforces.
            BlockLauncherSettings.SelectDistance = BlockLauncher.MAX_SELECT_DISTANCE;
        }

        public void CheckSettings()
        {
            // Writes fields, not properties, so no camera or timer update fires. A loaded FOV of
            // 150 becomes 120 and an interval of 2 becomes 5, matching the Min and Max in their
            // Setting attributes.
            _FOV = MathHelper.Clamp(_FOV, (byte)60, (byte)120);
            _AutoSaveWorldInterval = Math.Max(_AutoSaveWorldInterval, (ushort)5);

            // Array.Resize keeps entries up to the new length, drops extras and pads new slots
            // with 0. A saved list of the wrong size is fitted to NUM_BLOCK_SELECTION; a null
            // array is created at that length.
            Array.Resize(ref BlockLauncherSettings.ClientBlockTypes, BlockLauncher.NUM_BLOCK_SELECTION);
            // ClientSelection is held to the index range of the resized array, 0 to
            // NUM_BLOCK_SELECTION - 1.
            BlockLauncherSettings.ClientSelection = MathHelper.Clamp(BlockLauncherSettings.ClientSelection, 0, BlockLauncher.NUM_BLOCK_SELECTION - 1);
            BlockLauncherSettings.SelectDistance = MathHelper.Clamp(BlockLauncherSettings.SelectDistance, BlockLauncher.MIN_SELECT_DISTANCE, BlockLauncher.MAX_SELECT_DISTANCE);
        }

        private int _LogHistoryCount;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.General, Max = int.MaxValue)]
        public int LogHistoryCount
        {
            get
            {
                return _LogHistoryCount;
            }
            set
            {
                // The equality guard stops repeated assignment of the same value from being pushed
                // again. The same guard opens every hand-written setter below.
                if(_LogHistoryCount == value)
                {
                    return;
                }
                _LogHistoryCount = value;
                // The log's history size follows this value on each real change.
                Log.Default.HistoryCount = value;
            }
        }
        private int _CommandHistoryCount;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.General, Max = int.MaxValue)]
        public int CommandHistoryCount
        {
            get
            {
                return _CommandHistoryCount;
            }
            set
            {
                if(_CommandHistoryCount == value)
                {
                    return;
                }
                _CommandHistoryCount = value;
                // The null-conditional skips the refresh when no PlayerInput instance exists; the
                // field is updated either way.
                PlayerInput.Instance?.UpdateCommandHistory();
            }
        }
        private bool _VSync;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics)]
        public bool VSync
        {
            get
            {
                return _VSync;
            }
            set
            {
                if(_VSync == value)
                {
                    return;
                }
                _VSync = value;
                // True maps to EVSyncType.On and false to Off. Without a game core or graphics
                // object nothing is applied, but the stored flag is still what the getter returns.
                GameCore.Instance?.Graphics?.SetVSync(value ? EVSyncType.On : EVSyncType.Off);
            }
        }
        private bool _Windowed;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics)]
        public bool Windowed
        {
            get
            {
                return _Windowed;
            }
            set
            {
                if(_Windowed == value)
                {
                    return;
                }
                _Windowed = value;
                // The window state changes only when both the game core and the shared config
                // exist; otherwise only the flag is stored.
                if(GameCore.Instance == null || SharedCore.Config == null)
                {
                    return;
                }
                // Windowed true gives a Normal window state; false gives Fullscreen.
                GameCore.Instance.Window.WindowState = _Windowed ? EWindowState.Normal : EWindowState.Fullscreen;
            }
        }
        private bool _UseResolution3D;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics)]
        public bool UseResolution3D
        {
            get
            {
                return _UseResolution3D;
            }
            set
            {
                if(_UseResolution3D == value)
                {
                    return;
                }
                _UseResolution3D = value;
                // UseResolution3D, ScreenWidth3D and ScreenHeight3D each call UpdateTarget3D on
                // the world after a change, when a world exists.
                SharedCore.World?.UpdateTarget3D();
            }
        }
        private ushort _ScreenWidth3D;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics, Min = 1, Max = ushort.MaxValue)]
        public ushort ScreenWidth3D
        {
            get
            {
                return _ScreenWidth3D;
            }
            set
            {
                if(_ScreenWidth3D == value)
                {
                    return;
                }
                _ScreenWidth3D = value;
                SharedCore.World?.UpdateTarget3D();
            }
        }
        private ushort _ScreenHeight3D;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics, Min = 1, Max = ushort.MaxValue)]
        public ushort ScreenHeight3D
        {
            get
            {
                return _ScreenHeight3D;
            }
            set
            {
                if(_ScreenHeight3D == value)
                {
                    return;
                }
                _ScreenHeight3D = value;
                SharedCore.World?.UpdateTarget3D();
            }
        }
        private ushort _RenderDistance;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics, Min = 10, Max = 10000)]
        public ushort RenderDistance
        {
            get
            {
                return _RenderDistance;
            }
            set
            {
                if(_RenderDistance == value)
                {
                    return;
                }
                _RenderDistance = value;
                // The near plane is fixed at 1 and the far plane at the render distance, so the
                // default 10000 gives a camera range of 1 to 10000.
                GameCore.ModelRenderer?.Camera.SetRange(1f, _RenderDistance);
            }
        }

        /// <summary>
        /// These two are written here by the defaults and by SetWindowedSize. Unlike the settings
        /// around them, they carry no Setting attribute, so no tab is given.
        /// </summary>
        [ConfigVariable]
        public ushort WindowedWidth { get; private set; }

        [ConfigVariable]
        public ushort WindowedHeight { get; private set; }
        private ushort _FPS;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Graphics, Max = ushort.MaxValue)]
        public ushort FPS
        {
            get
            {
                return _FPS;
            }
            set
            {
                if(_FPS == value)
                {
                    return;
                }
                _FPS = value;
                // The target FPS reaches the window only when a game core and window exist; the
                // field keeps the value either way.
                if(GameCore.Instance?.Window == null)
                {
                    return;
                }
                GameCore.Instance.Window.ActiveTargetFPS = _FPS;
            }
        }
        private float _MasterVolume;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Sound, Max = 100)]
        public float MasterVolume
        {
            get
            {
                return _MasterVolume;
            }
            set
            {
                if(_MasterVolume == value)
                {
                    return;
                }
                _MasterVolume = value;
                // The volume is stored even without an AudioManager; only the push to it is
                // skipped. Music and sound volume follow the same pattern.
                if(GameCore.AudioManager != null)
                {
                    GameCore.AudioManager.MasterVolume = value;
                }
            }
        }
        private float _MusicVolume;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Sound, Max = 100)]
        public float MusicVolume
        {
            get
            {
                return _MusicVolume;
            }
            set
            {
                if(_MusicVolume == value)
                {
                    return;
                }
                _MusicVolume = value;
                if(GameCore.AudioManager != null)
                {
                    GameCore.AudioManager.MusicVolume = value;
                }
            }
        }
        private float _SoundVolume;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Sound, Max = 100)]
        public float SoundVolume
        {
            get
            {
                return _SoundVolume;
            }
            set
            {
                if(_SoundVolume == value)
                {
                    return;
                }
                _SoundVolume = value;
                if(GameCore.AudioManager != null)
                {
                    GameCore.AudioManager.SoundVolume = value;
                }
            }
        }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Sound, Max = 100)]
        public float AnnouncerVolume { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Input, Min = 10, Max = 1000)]
        public float Sensitivity { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 0, Max = 1000)]
        public float ChatVisibleTime { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 1, Max = 64)]
        public byte NumChatLines { get; private set; }
        private string _CrossHairName;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game)]
        public string CrossHairName
        {
            get
            {
                return _CrossHairName;
            }
            set
            {
                if(_CrossHairName == value)
                {
                    return;
                }
                _CrossHairName = value;
                // All five crosshair settings (name, size and the red, green and blue bytes) call
                // UpdateCrossHair on the player's HUD after a change. The call is skipped while
                // there is no player or HUD.
                GameCore.Player?.HUD?.UpdateCrossHair();
            }
        }
        private byte _CrossHairSize;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 1, Max = 128)]
        public byte CrossHairSize
        {
            get
            {
                return _CrossHairSize;
            }
            set
            {
                if(_CrossHairSize == value)
                {
                    return;
                }
                _CrossHairSize = value;
                GameCore.Player?.HUD?.UpdateCrossHair();
            }
        }
        private byte _CrossHairRed;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 0, Max = 255)]
        public byte CrossHairRed
        {
            get
            {
                return _CrossHairRed;
            }
            set
            {
                if(_CrossHairRed == value)
                {
                    return;
                }
                _CrossHairRed = value;
                GameCore.Player?.HUD?.UpdateCrossHair();
            }
        }
        private byte _CrossHairGreen;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 0, Max = 255)]
        public byte CrossHairGreen
        {
            get
            {
                return _CrossHairGreen;
            }
            set
            {
                if(_CrossHairGreen == value)
                {
                    return;
                }
                _CrossHairGreen = value;
                GameCore.Player?.HUD?.UpdateCrossHair();
            }
        }
        private byte _CrossHairBlue;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 0, Max = 255)]
        public byte CrossHairBlue
        {
            get
            {
                return _CrossHairBlue;
            }
            set
            {
                if(_CrossHairBlue == value)
                {
                    return;
                }
                _CrossHairBlue = value;
                GameCore.Player?.HUD?.UpdateCrossHair();
            }
        }
        private ushort _AutoSaveWorldInterval;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 5, Max = ushort.MaxValue)]
        public ushort AutoSaveWorldInterval
        {
            get
            {
                return _AutoSaveWorldInterval;
            }
            set
            {
                if(_AutoSaveWorldInterval == value)
                {
                    return;
                }
                _AutoSaveWorldInterval = value;
                if(SharedCore.World == null)
                {
                    return;
                }
                // Seconds become milliseconds. Even the ushort maximum 65535 gives 65535000, which
                // fits the int product.
                SharedCore.World.AutoSaveTimer.Interval = value * 1000;
                // The timer is always stopped, then started again only when the world should
                // auto-save and auto-save is enabled. With auto-save disabled it stays stopped.
                SharedCore.World.AutoSaveTimer.Stop();
                if(SharedCore.World.ShouldAutoSave && _AutoSaveWorldEnabled)
                {
                    SharedCore.World.AutoSaveTimer.Start();
                }
            }
        }
        private bool _AutoSaveWorldEnabled;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game)]
        public bool AutoSaveWorldEnabled
        {
            get
            {
                return _AutoSaveWorldEnabled;
            }
            set
            {
                if(_AutoSaveWorldEnabled == value)
                {
                    return;
                }
                _AutoSaveWorldEnabled = value;
                if(SharedCore.World == null)
                {
                    return;
                }
                // A running timer is stopped here. A stopped one is started only when the world
                // reports that it should auto-save.
                if(SharedCore.World.AutoSaveTimer.Enabled)
                {
                    SharedCore.World.AutoSaveTimer.Stop();
                    return;
                }
                if(SharedCore.World.ShouldAutoSave)
                {
                    SharedCore.World.AutoSaveTimer.Start();
                }
            }
        }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 1, Max = byte.MaxValue)]
        public byte StutterWarningThreshold { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game)]
        public bool StutterWarningsEnabled { get; private set; }
        private byte _FOV;

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 60, Max = 120)]
        public byte FOV
        {
            get
            {
                return _FOV;
            }
            set
            {
                if(_FOV == value)
                {
                    return;
                }
                _FOV = value;
                // Sends the new field of view to the camera when a model renderer exists.
                // CheckSettings clamps _FOV to 60–120 without reaching this call.
                GameCore.ModelRenderer?.Camera.SetFOV(_FOV);
            }
        }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Game, Min = 0, Max = 1000)]
        public float DodgeDoubleClickTime { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Files)]
        public string LanguageDirectory { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Files)]
        public string MapDirectory { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Files)]
        public string ScreenShotDirectory { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Files)]
        public string LogDirectory { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Files)]
        public string DataDirectory { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server)]
        public string ServerName { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server)]
        public string StartGame { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server)]
        public string Mutators { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server)]
        public string StartMap { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server, Max = ushort.MaxValue)]
        public ushort ServerPort { get; private set; }

        [ConfigVariable]
        [Setting(Tab = ESettingTab.Server, Min = 5, Max = byte.MaxValue)]
        public byte TickRate { get; private set; }

        [ConfigVariable]
        public BlockLauncherSettings BlockLauncherSettings { get; private set; }

        /// <summary>
        /// Stores the window's size. In an unchecked context the int-to-ushort casts keep only the
        /// low 16 bits, so a width of 70000 would become 4464.
        /// </summary>
        public void SetWindowedSize(dalbeVia.Core.Size InSize)
        {
            WindowedWidth = (ushort)InSize.Width;
            WindowedHeight = (ushort)InSize.Height;
        }
    }
}
