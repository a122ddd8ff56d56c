/*
 * Shows a full-width, 80-pixel banner across the middle of the screen, with text and colour
 * supplied by a subclass, that fades out over one second and then closes. Create keeps a single
 * banner alive through the static Instance. Further calls while it is open only raise the counter
 * shown after the text, and closing clears both.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public abstract class NoticeForm : CubyForm
{
    private const float FADE_TIME = 1.0f;
    
    private static NoticeForm? Instance;
    private static int NoticeCounter;

    private Label _NoticeLabel;
    private float _FadeTimer;
    
    protected abstract Color LabelColor { get; }
    protected abstract string LabelText { get; }

    
    public static void Create<T>(Desktop InDesktop) where T : NoticeForm
    {
        NoticeCounter++;

        if(Instance != null)
        {
            // Only the label text is refreshed and _FadeTimer keeps running, so repeated notices
            // do not lengthen the display.
            Instance.UpdateContent();
            return;
        }
        
        Instance = ObjectManager.CreateInstance<T>(InDesktop);
        Instance.Show();
    }

    protected NoticeForm(Desktop InDesktop): base(InDesktop)
    { }

    protected override void Setup()
    {
        Lang = SharedCore.Language;
    }
    protected override void SetupUI()
    {
        base.SetupUI();

        StartPosition = EFormStartPosition.CenterScreen;
        FormBorderStyle = EFormBorderStyle.None;
        
        BackColor = CubyColor.BlackTrans;
        
        NoFocusReorder = true;
        CanBeActive = false;
        TopMost = true;

        _NoticeLabel = new Label();
        _NoticeLabel.TextAlign = EContentAlignment.MiddleCenter;
        _NoticeLabel.Font = GameCore.Instance.ChatFont;
        _NoticeLabel.ForeColor = CubyColor.OrangeRed;

        Controls.Add(_NoticeLabel);
    }
    protected override void OnFormClosed(FormClosedEventArgs InArgs)
    {
        base.OnFormClosed(InArgs);

        Instance = null;
        NoticeCounter = 0;
    }

    protected override void Tick(float InDeltaTime)
    {
        base.Tick(InDeltaTime);

        _FadeTimer += InDeltaTime;

        // Alpha falls linearly with elapsed time: after 0.5 seconds it is 255 - 127.5, truncated
        // to 127.
        byte alpha = (byte)(255.0f - (_FadeTimer / FADE_TIME) * 255.0f);

        _NoticeLabel.ForeColor = Color.FromArgb(alpha, LabelColor.R, LabelColor.G, LabelColor.B);

        if(_FadeTimer >= FADE_TIME)
            Close();
    }

    protected override void Graphics_Resize()
    {
        base.Graphics_Resize();

        Size = new Size(GameCore.Instance.Graphics.Width, 80);
        Location = new Point(0, GameCore.Instance.Graphics.Height / 2 - Height / 2);
    }

    protected override void UpdateContent()
    {
        base.UpdateContent();

        _NoticeLabel.Size = ClientSize;
        // A count of 1 shows the plain text, while a third call shows the text followed by " (3)".
        _NoticeLabel.Text = NoticeCounter <= 1 ? LabelText : $"{LabelText} ({NoticeCounter})";
    }
}
