/*
 * Shows the local player's chat history in a read-only, scrollable text box and leaves out lines
 * of type Server. The box is filled when the form is first shown and again each time OnChat is
 * called. Both paths read GameCore.Player.Chat and do nothing while there is no player.
 * UpdateContent keeps the box 4 pixels inside the client area on every side.
 */
using System.Collections.Generic;
using System.Text;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
  public class ChatForm : CubyForm
  {
    [LocalizationVariable]
    protected string TitleText;

    private TextBox _ChatBox;

    public ChatForm(Desktop InDesktop)
      : base(InDesktop)
    { }

    public override void SetLanguageDefaults()
    {
      base.SetLanguageDefaults();
      TitleText = string.Empty;
    }

    public void OnChat()
    {
      if(GameCore.Player == null)
        return;

      SetChat(GameCore.Player.Chat);
    }

    protected override void Setup()
    {
      base.Setup();
      Shown += ChatForm_Shown;
    }
    protected override void SetupUI()
    {
      StartPosition = EFormStartPosition.CenterScreen;
      FormBorderStyle = EFormBorderStyle.FixedDialog;
      ClientSize = new Size(640, 480);
      Text = TitleText;
      TopMost = true;

      _ChatBox = new TextBox();
      _ChatBox.Location = new Point(4, 4);
      // The box is inset 4 pixels on each side, so a 640x480 client area gives a 632x472 box.
      _ChatBox.Size = new Size(ClientSize.Width - 8, ClientSize.Height - 8);
      _ChatBox.Font = GameCore.Instance.ChatFont;
      _ChatBox.ScrollBars = EScrollBars.Both;
      // Set to the largest int, so the box's length limit is as high as the property allows.
      _ChatBox.MaxLength = int.MaxValue;
      _ChatBox.Multiline = true;
      _ChatBox.ReadOnly = true;

      Controls.Add(_ChatBox);
    }

    protected override void UpdateContent()
    {
      base.UpdateContent();

      // Skipped until SetupUI has created the box.
      if(_ChatBox != null)
        _ChatBox.Size = new Size(ClientSize.Width - 8, ClientSize.Height - 8);
    }

    private void ChatForm_Shown(object InSender, System.EventArgs InArgs)
    {
      if(GameCore.Player != null)
        SetChat(GameCore.Player.Chat);
    }
    /// <summary>
    /// Uses _ChatBox without a null check, so SetupUI must have run before this is called.
    /// </summary>
    private void SetChat(List<Chat> InChat)
    {
      StringBuilder ChatBuilder = new StringBuilder();
      if(InChat != null)
      {
        foreach(Chat Chat in InChat)
        {
          // System lines (ChatType.Server) are not shown in this history window.
          if(Chat.Type == ChatType.Server)
            continue;

          ChatBuilder.Append('\n');
          ChatBuilder.Append(Chat.Text);
        }
      }
      _ChatBox.Text = ChatBuilder.Length > 0 ? ChatBuilder.ToString(1, ChatBuilder.Length - 1) : string.Empty;
      // Puts the caret after the last character and scrolls to it, so the newest line is in view.
      _ChatBox.SelectionStart = _ChatBox.Text.Length;
      _ChatBox.ScrollToCaret();
    }
  }
}
