/*
 * A yes/no dialog built on MessageForm that reports the answer through the Complete event.
 * SetupButtons creates accept and cancel buttons with localized labels, wires both to one click
 * handler and lays them out. Setup turns EscapeClose off. A click closes the form, then raises
 * Complete, whose Result is true only when the accept button was the sender.
 */
using System;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
  public class CompletedEventArgs : EventArgs
  {
    /// <summary>
    /// True when the accept (Yes) button was clicked, false for cancel.
    /// </summary>
    public bool Result;

    public CompletedEventArgs(bool InResult)
    {
      Result = InResult;
    }
  }

  public class ConfirmForm : MessageForm
  {
    public event EventHandler<CompletedEventArgs> Complete;

    [LocalizationVariable]
    protected String YesText;
    [LocalizationVariable]
    protected String NoText;

    public ConfirmForm(Desktop InDesktop, String InMessage)
      : base(InDesktop, InMessage)
    {
    }

    public override void SetLanguageDefaults()
    {
      base.SetLanguageDefaults();
      YesText = NoText = string.Empty;
    }

    protected override void Setup()
    {
      base.Setup();
      EscapeClose = false;
    }
    protected override void SetupButtons()
    {
      AcceptButton = new Button();
      CancelButton = new Button();
      AcceptButton.Text = YesText;
      AcceptButton.Click += Button_Click;
      CancelButton.Text = NoText;
      CancelButton.Click += Button_Click;

      MainPanel.Controls.Add(AcceptButton);
      MainPanel.Controls.Add(CancelButton);

      // Run at once so the new buttons get their sizes and positions.
      UpdateContent();
    }

    protected override void UpdateContent()
    {
      base.UpdateContent();

      // Two equal buttons with 4 px at each edge and between them: 4+W+4+W+4 equals the width. A
      // 300 px panel gives W = 144, with Accept at x 4 and Cancel at x 152.
      Int32 ButtonSize = (MainPanel.ClientSize.Width - 12) / 2;
      AcceptButton.Size = new Size(ButtonSize, 32);
      // Both buttons are 32 px tall and sit 4 px above the panel's bottom edge.
      AcceptButton.Location = new Point(4, MainPanel.ClientRectangle.Height - 32 - 4);
      CancelButton.Size = new Size(ButtonSize, 32);
      CancelButton.Location = new Point(MainPanel.ClientSize.Width - ButtonSize - 4, MainPanel.ClientRectangle.Height - 32 - 4);
    }

    protected virtual void OnComplete(CompletedEventArgs InArgs)
    {
      Complete?.Invoke(this, InArgs);
    }

    private void Button_Click(object InSender, EventArgs InArgs)
    {
      Close();
      // The form is closed before Complete is raised, so handlers run after Close.
      OnComplete(new CompletedEventArgs(InSender == AcceptButton));
    }
  }
}
