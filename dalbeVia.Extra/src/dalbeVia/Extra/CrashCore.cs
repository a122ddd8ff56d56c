/*
 * Runs the crash-report window in its own process. It stores the crashed product's name and log,
 * sets up logging under the name "Crash", and creates a fixed-border 640x320 OpenGL window. On
 * Shown it loads the desktop texture and font, builds a Desktop and opens a CrashForm. Tick and
 * Render then forward each frame to that Desktop. CrashForm reads ProductName and CrashLog through
 * the static Instance.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.OpenGL;

namespace dalbeVia.Extra;

// ********************************************************************************
public sealed class CrashCore
{
    public const string CRASH_ARG = "crash";

    // ********************************************************************************
    public static CrashCore Instance { get; private set; }

    // ********************************************************************************
    public Window Window { get; private set; }

    public string ProductName { get; private set; }
    public string CrashLog { get; private set; }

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
        // Expects executable path, product name and log; with fewer arguments nothing is shown.
        if (InArgs.Length < 3)
        {
            return;
        }

        // Unlike UseAppCrash, Main receives no leading keyword, so the values start at index 0.
        new CrashCore(InArgs[0], InArgs[1], InArgs[2]);
    }

    // ********************************************************************************
    public CrashCore(string InMainAssemblyFileName, string InProductName, string InCrashLog)
    {
        // Set first so the CrashForm built later can reach this object.
        Instance = this;

        ProductName = InProductName;
        CrashLog = InCrashLog;

        AppManager.Instance.Setup(EAppFlags.AppendErrorsToLog);
        // Only the reporter's own app name changes; the crashed product's name stays in
        // ProductName for the title and report.
        AppManager.Instance.ProductName = "Crash";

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
            Window.Text = "Oops, " + InProductName + " Crashed!";

            _Content = new ContentManager();
            _Content.RegisterDevice(_Graphics);

            _DesktopTex = _Content.Load<Texture2D>(Resources.Get("DesktopTex.png"), new TextureOptions(ETextureFlags.None));
            _DesktopFont = _Content.Load<SpriteFont>(Resources.Get("DesktopFont.hWf"));
            _SpriteRenderer = new SpriteInstancer(_Graphics);
            _Desktop = new Desktop(_Graphics, _SpriteRenderer, _DesktopFont, _DesktopTex);
            new CrashForm(_Desktop).Show();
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
