/*
 * Builds a small topmost menu of six stacked buttons shown over the game. One button closes the
 * menu and two run console commands by name. Two open the server browser or settings window unless
 * one is already open, and one closes the menu and disconnects. Captions are copied from the
 * localization fields into the buttons once, in SetupUI, so later changes to those fields do not
 * reach the buttons. The form's size is derived from the button size and count, and
 * Graphics_Resize recentres it on the graphics area.
 */
using System;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public class MidGameForm : CubyForm
{
    [LocalizationVariable]
    protected string BackText;
    [LocalizationVariable]
    protected string VoteText;
    [LocalizationVariable]
    protected string SaveWorldText;
    [LocalizationVariable]
    protected string ServerBrowserText;
    [LocalizationVariable]
    protected string SettingsText;
    [LocalizationVariable]
    protected string DisconnectText;

    private Button _BackButton;
    private Button _VoteButton;
    private Button _SaveWorldButton;
    private Button _ServerBrowserButton;
    private Button _SettingsButton;
    private Button _DisconnectButton;

    public MidGameForm(Desktop InDesktop) : base(InDesktop)
    { }

    public override void SetLanguageDefaults()
    {
        base.SetLanguageDefaults();

        BackText = VoteText = SaveWorldText = ServerBrowserText = SettingsText = DisconnectText = string.Empty;
    }

    protected override void SetupUI()
    {
        const int left = 4;
        // Each later button moves down by its height plus a 4-pixel gap, giving tops at 4, 40, 76,
        // 112, 148 and 184.
        int top = 4;

        Size buttonSize = new Size(192, 32);
        // Width is 192 plus 4-pixel margins on both sides plus 2, giving 202. Height is six
        // 32-pixel buttons plus seven 4-pixel gaps (28) plus 2, giving 222, which holds the last
        // button ending at 216.
        Size size = new Size(buttonSize.Width + 8 + 2, buttonSize.Height * 6 + 28 + 2);
        
        FormBorderStyle = EFormBorderStyle.FormBorder;

        Size = size;
        BackColor = Color.FromArgb(20, 20, 20);

        TopMost = true;

        _BackButton = new Button();
        _VoteButton = new Button();
        _SaveWorldButton = new Button();
        _ServerBrowserButton = new Button();
        _SettingsButton = new Button();
        _DisconnectButton = new Button();

        _BackButton.Location = new Point(left, top);
        _BackButton.Size = buttonSize;
        _BackButton.Text = BackText;
        _BackButton.NoFocusReorder = true;
        _BackButton.Click += BackButton_Click;

        top += buttonSize.Height + 4;
        _VoteButton.Location = new Point(left, top);
        _VoteButton.Size = buttonSize;
        _VoteButton.Text = VoteText;
        _VoteButton.NoFocusReorder = true;
        _VoteButton.Click += VoteButton_Click;

        top += buttonSize.Height + 4;
        _SaveWorldButton.Location = new Point(left, top);
        _SaveWorldButton.Size = buttonSize;
        _SaveWorldButton.Text = SaveWorldText;
        _SaveWorldButton.NoFocusReorder = true;
        _SaveWorldButton.Click += SaveWorldButton_Click;

        top += buttonSize.Height + 4;
        _ServerBrowserButton.Location = new Point(left, top);
        _ServerBrowserButton.Size = buttonSize;
        _ServerBrowserButton.Text = ServerBrowserText;
        _ServerBrowserButton.NoFocusReorder = true;
        _ServerBrowserButton.Click += ServerBrowserButton_Click;

        top += buttonSize.Height + 4;
        _SettingsButton.Location = new Point(left, top);
        _SettingsButton.Size = buttonSize;
        _SettingsButton.Text = SettingsText;
        _SettingsButton.NoFocusReorder = true;
        _SettingsButton.Click += SettingsButton_Click;

        top += buttonSize.Height + 4;
        _DisconnectButton.Location = new Point(left, top);
        _DisconnectButton.Size = buttonSize;
        _DisconnectButton.Text = DisconnectText;
        _DisconnectButton.NoFocusReorder = true;
        _DisconnectButton.Click += DisconnectButton_Click;

        Controls.Add(_BackButton);
        Controls.Add(_VoteButton);
        Controls.Add(_SaveWorldButton);
        Controls.Add(_ServerBrowserButton);
        Controls.Add(_SettingsButton);
        Controls.Add(_DisconnectButton);
    }

    protected override void Graphics_Resize()
    {
        base.Graphics_Resize();

        // Integer halves centre the form: on a 1280 by 720 area, a 202 by 222 form lands at (539,
        // 249).
        Location = new Point(Desktop.Graphics.Width / 2 - Width / 2, Desktop.Graphics.Height / 2 - Height / 2);
    }
    
    private void BackButton_Click(object InSender, EventArgs InArgs)
    {
        Close();
    }
    private void VoteButton_Click(object InSender, EventArgs InArgs)
    {
        GameConsole.Execute("ShowVoteForm", false);
    }
    private void SaveWorldButton_Click(object InSender, EventArgs InArgs)
    {
        GameConsole.Execute("SaveWorld", false);
    }
    private void ServerBrowserButton_Click(object InSender, EventArgs InArgs)
    {
        // The static Instance check keeps a single server browser window, so clicking while one is
        // open does nothing.
        if(ServerBrowserForm.Instance != null)
            return;
        
        ObjectManager.CreateInstance<ServerBrowserForm>(Desktop).Show();
    }
    private void SettingsButton_Click(object InSender, EventArgs InArgs)
    {
        if(SettingsForm.Instance != null)
            return;
        
        ObjectManager.CreateInstance<SettingsForm>(Desktop).Show();
    }
    private void DisconnectButton_Click(object InSender, EventArgs InArgs)
    {
        Close();

        // The menu closes first in every case. The Disconnect command is sent only while a player
        // exists, so without one the button just closes the menu.
        if(GameCore.Player != null)
            GameConsole.Execute("Disconnect", false);
    }
}
