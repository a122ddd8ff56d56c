/*
 * Base for a maximized, semi-transparent overlay that centres a 384 by 160 panel holding a status
 * label, a progress bar and a cancel button. Subclasses set the status through SetProgressText,
 * fill ProgressBar on a scale whose Maximum is 1000, and override CancelButton_Click, which does
 * nothing here. Tick appends an animated run of up to three dots to the status every quarter
 * second, and Setup turns EscapeClose off.
 */
using System;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public class ProgressForm : CubyForm
{
    private const float DOT_ANIM_TIME = 0.25f;
    
    [LocalizationVariable]
    protected string CancelText;

    private string _ProgressText;
    private string _Dots;
    private float _DotAnimTimer;

    protected Panel MainPanel { get; private set; }
    protected Panel ProgressPanel { get; private set; }
    protected Label ProgressLabel { get; private set; }
    protected ProgressBar ProgressBar { get; private set; }

    public ProgressForm(Desktop InDesktop): base(InDesktop)
    { }

    public override void SetLanguageDefaults()
    {
        base.SetLanguageDefaults();

        CancelText = string.Empty;
    }
    protected override void Setup()
    {
        base.Setup();

        _ProgressText = string.Empty;
        _Dots = string.Empty;

        EscapeClose = false;
    }

    protected override void SetupUI()
    {
        FormBorderStyle = EFormBorderStyle.None;
        FormState = EFormState.Maximized;

        BackColor = Color.FromArgb(128, 0, 0, 0);

        TopMost = true;
        
        MainPanel = new Panel();
        ProgressPanel = new Panel();
        ProgressLabel = new Label();
        ProgressBar = new ProgressBar();
        CancelButton = new Button();

        MainPanel.Anchor = EAnchorStyles.None;
        MainPanel.BorderStyle = EBorderStyle.FixedSingle;
        // The offsets 192 and 80 are half the panel's size, so the panel is centred on the form's
        // size at setup time. On a 1280 by 720 form it sits at (448, 280).
        MainPanel.Location = new Point(Width / 2 - 192, Height / 2 - 80);
        MainPanel.Size = new Size(384, 160);
        MainPanel.Border = new Padding(1);
        MainPanel.BackColor = Color.FromArgb(20, 20, 20);
        MainPanel.InactiveBorderColor = Color.Gray;
        
        // The progress area takes the panel's content width and leaves 40 pixels below it: 32 for
        // the cancel button and 8 of spacing.
        ProgressPanel.Size = new Size(MainPanel.ContentRectangle.Width, MainPanel.ContentRectangle.Height - 32 - 8);
        ProgressPanel.Padding = new Padding(4);
        ProgressPanel.BackColor = Color.FromArgb(40, 40, 40);
        
        ProgressLabel.Anchor = EAnchorStyles.Left | EAnchorStyles.Right;
        ProgressLabel.TextAlign = EContentAlignment.MiddleCenter;
        ProgressLabel.Location = new Point(ProgressPanel.Width / 2 - ProgressPanel.ContentRectangle.Width / 2, 20);
        ProgressLabel.Size = new Size(ProgressPanel.ContentRectangle.Width, 20);

        ProgressBar.Anchor = EAnchorStyles.Left | EAnchorStyles.Right;
        ProgressBar.Location = new Point(ProgressPanel.Width / 2 - ProgressPanel.ContentRectangle.Width / 2, ProgressPanel.Height / 2 - 10);
        ProgressBar.Size = new Size(ProgressPanel.ContentRectangle.Width, 20);
        
        ProgressBar.Maximum = 1000;
        
        // Subtracting 64, half the 128-pixel width, centres the button horizontally, and its
        // bottom sits 4 pixels above the panel's client bottom.
        CancelButton.Location = new Point(MainPanel.Width / 2 - 64, MainPanel.ClientSize.Height - 32 - 4);
        CancelButton.Size = new Size(128, 32);
        CancelButton.Text = CancelText;
        CancelButton.Click += CancelButton_Click;

        MainPanel.Controls.Add(ProgressPanel);
        MainPanel.Controls.Add(CancelButton);

        ProgressPanel.Controls.Add(ProgressLabel);
        ProgressPanel.Controls.Add(ProgressBar);

        Controls.Add(MainPanel);
    }

    protected override void Tick(float DeltaTime)
    {
        base.Tick(DeltaTime);

        _DotAnimTimer += DeltaTime;

        // UpdateDotAnimation resets the timer to zero, so time beyond 0.25 seconds is dropped and
        // at most one dot step happens per tick.
        if(_DotAnimTimer >= DOT_ANIM_TIME)
            UpdateDotAnimation();
    }

    protected virtual void UpdateDotAnimation()
    {
        // Dots cycle through "", ".", "..", "..." and back to "".
        _Dots = _Dots.Length == 3 ? string.Empty : _Dots + ".";
        _DotAnimTimer = 0.0f;

        ProgressLabel.Text = _ProgressText + _Dots;
    }

    protected virtual void SetProgressText(string Text)
    {
        _ProgressText = Text;
        // Clearing the dots before updating makes new text appear at once with one dot and
        // restarts the quarter-second timer.
        _Dots = string.Empty;

        UpdateDotAnimation();
    }
    protected virtual void CancelButton_Click(object Sender, EventArgs Args)
    { }
}
