/*
 * Modal-style message popup: a half-transparent black, top-most backdrop with a fixed 384×160
 * panel centred on it. The panel holds the message label and an OK button that closes the form.
 * SetupUI builds the panel and label; the constructor then sets the text and calls SetupButtons,
 * which subclasses can override to add other buttons.
 */
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public class MessageForm : CubyForm
{
    protected Panel MainPanel { get; private set; }
    protected Label MessageLabel { get; private set; }
    
    [dalbeVia.Config.LocalizationVariable]
    protected string OkText;

    public MessageForm(Desktop InDesktop, string InMessage) : base(InDesktop)
    {
        // Requires the label that SetupUI creates to exist already at this point.
        MessageLabel.Text = InMessage;
        
        SetupButtons();
    }

    public override void SetLanguageDefaults()
    {
        base.SetLanguageDefaults();

        OkText = string.Empty;
    }

    protected override void SetupUI()
    {
        FormBorderStyle = EFormBorderStyle.None;
        FormState = EFormState.Popup;
        BackColor = Color.FromArgb(128, 0, 0, 0);
        TopMost = true;
        
        MainPanel = new Panel();
        MessageLabel = new Label();

        MainPanel.Anchor = EAnchorStyles.None;
        MainPanel.BorderStyle = EBorderStyle.FixedSingle;
        // Centres the panel by offsetting half its 384×160 size from the form centre.
        MainPanel.Location = new Point(Width / 2 - 192, Height / 2 - 80);
        MainPanel.Size = new Size(384, 160);
        MainPanel.Border = new Padding(1);
        MainPanel.BackColor = Color.FromArgb(20, 20, 20);
        MainPanel.InactiveBorderColor = Color.Gray;

        MessageLabel.TextAlign = EContentAlignment.MiddleCenter;
        // Leaves 40 pixels under the label for the 32-pixel button and its margins.
        MessageLabel.Size = new Size(MainPanel.ContentSize.Width, MainPanel.ContentSize.Height - 32 - 8);
        MessageLabel.Padding = new Padding(4);
        MessageLabel.BackColor = Color.FromArgb(40, 40, 40);

        MainPanel.Controls.Add(MessageLabel);
        
        Controls.Add(MainPanel);
    }

    protected virtual void SetupButtons()
    {
        AcceptButton = new Button();
        AcceptButton.Anchor = EAnchorStyles.Bottom;
        // Centres the 128-pixel button horizontally, 4 pixels above the bottom of the panel's
        // client area.
        AcceptButton.Location = new Point(MainPanel.Width / 2 - 64, MainPanel.ClientSize.Height - 32 - 4);
        AcceptButton.Size = new Size(128, 32);
        AcceptButton.Text = OkText;
        AcceptButton.Click += (Sender, Args) =>
        {
            Close();
        };
        
        MainPanel.Controls.Add(AcceptButton);
    }
}
