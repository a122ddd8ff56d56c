/*
 * Runs the updater window in its own process. It stores the program path and response text it
 * receives, and sets up logging under the name "Updater" with a fresh log file. It then creates a
 * fixed-border 640x320 OpenGL window; on Shown it loads the desktop texture and font, builds a
 * Desktop and opens an UpdaterForm. Tick and Render forward each frame to that Desktop. The static
 * Instance exposes ProgramPath and Response to the rest of the updater.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.OpenGL;

namespace dalbeVia.Extra;

// ********************************************************************************
public sealed class UpdaterCore
{
    public const string UPDATER_ARG = "updater";

    // ********************************************************************************
    public static UpdaterCore Instance { get; private set; }

    // ********************************************************************************
    public Window Window { get; private set; }

    public string ProgramPath { get; private set; }
    public string Response { get; private set; }

    private GraphicsDevice _Graphics;

    private ContentManager _Content;

    private SpriteRenderer _SpriteRenderer;
    private Desktop        _Desktop;
    private Texture2D      _DesktopTex;
    private SpriteFont     _DesktopFont;

    // ********************************************************************************
    [STAThread]
    public static void Main(string[] InArgs)
    {
        // Expects executable path, program path and response; with fewer arguments nothing is
        // shown.
        if (InArgs.Length < 3)
        {
            return;
        }

        // Receives no leading keyword, unlike UseAppUpdater, so the values start at index 0.
        new UpdaterCore(InArgs[0], InArgs[1], InArgs[2]);
    }

    // ********************************************************************************
    public UpdaterCore(string InMainAssemblyFileName, string InProgramPath, string InResponse)
    {
        // Set before the window exists so the UpdaterForm created on Shown can reach this object.
        Instance = this;

        ProgramPath = InProgramPath;
        Response = InResponse;

        AppManager.Instance.Setup(EAppFlags.AppendErrorsToLog);
        AppManager.Instance.ProductName = "Updater";

        // FileMode.Create truncates Updater.log, so each run keeps only its own log.
        Log.Default.LinkToFile(AppManager.Instance.ProductName + ".log", System.IO.FileMode.Create);

        WindowOptions WindowOptions = WindowOptions.Default;
        WindowOptions.BorderStyle = EWindowBorderStyle.Fixed3D;
        WindowOptions.MaximizeBox = false;

        Window = NativeWindowFactory.Create(WindowOptions);

        GraphicsDeviceOptions GraphicsOptions = GraphicsDeviceOptions.Default;
        GraphicsOptions.ClientWidth = 640;
        GraphicsOptions.ClientHeight = 320;

        _Graphics = GraphicsDeviceFactory.Create<OGLGraphicsDevice>(Window, GraphicsOptions);

        // The Desktop is only built in this handler, and Tick and Render dereference it, so they
        // rely on Shown firing before the first frame.
        Window.Shown += (_InSender, _InArgs) =>
        {
            Window.Text = "Updater";

            _Content = new ContentManager();
            _Content.RegisterDevice(_Graphics);

            _DesktopTex = _Content.Load<Texture2D>(Resources.Get("DesktopTex.png"), new TextureOptions(ETextureFlags.None));
            _DesktopFont = _Content.Load<SpriteFont>(Resources.Get("DesktopFont.hWf"));
            _SpriteRenderer = new SpriteInstancer(_Graphics);
            _Desktop = new Desktop(_Graphics, _SpriteRenderer, _DesktopFont, _DesktopTex);
            new UpdaterForm(_Desktop).Show();
        };

        Window.Tick += (InDeltaTime) =>
        {
            _Desktop.Tick(InDeltaTime);
        };
        Window.Render += (InDeltaTime) =>
        {
            _Graphics.Clear(Color.FromArgb(20, 20, 20));

            _Desktop.Render(InDeltaTime);
        };

        // Called last, after every handler is attached.
        Window.Run(_Graphics);
    }
}
