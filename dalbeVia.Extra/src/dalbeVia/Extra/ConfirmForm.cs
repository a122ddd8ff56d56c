/*
 * Covers the desktop with a topmost, maximized, shadow-coloured form, and centres a panel on it
 * that holds a read-only message and two buttons. Callers build the form with the message and both
 * captions, subscribe to Complete, then show it. Either button raises Complete with Result true
 * only for the confirm button, and then closes the form. The public error strings keep a literal
 * %1 for the caller to replace with a file name. Colours come from UpdaterForm's static palette.
 */
using System;

using dalbeVia.Core;
using dalbeVia.Forms;

namespace dalbeVia.Extra;

// ********************************************************************************
public sealed class ConfirmForm : Form
{
    // ********************************************************************************
    public static readonly string UpdateError = $"Could not Update File '%1'";
    /// <summary>
    /// As with UpdateError, the $ prefix interpolates nothing here except the newline in
    /// RevertError, so %1 survives for later substitution.
    /// </summary>
    public static readonly string DeleteError = $"Could not Delete File '%1'";
    public static readonly string RevertError = $"Could not Revert File '%1'{System.Environment.NewLine}WARNING: CANCELLING THE REVERTING OF FILES WILL MOST LIKELY BREAK THE APPLICATION!";

    // ********************************************************************************
    public event EventHandler<CompletedEventArgs> Complete;

    // ********************************************************************************
    private const int SPACE = 4;

    // ********************************************************************************
    private const int MAIN_WIDTH = 384;
    private const int MAIN_HEIGHT = 160;

    // ********************************************************************************
    private const int BUTTON_WIDTH = 128;
    private const int BUTTON_HEIGHT = 32;

    // ********************************************************************************
    private Panel _MainPanel;

    private TextBox _MessageBox;

    private Button _ConfirmButton;
    private Button _CancelButton;

    // ********************************************************************************
    public ConfirmForm(Desktop InDesktop, string InMessage, string InConfirmText, string InCancelText) : base(InDesktop)
    {
        // SetupUI creates the controls, so it has to run before the texts are assigned.
        SetupUI();

        _MessageBox.Text = InMessage;
        _ConfirmButton.Text = InConfirmText;
        _CancelButton.Text = InCancelText;
    }

    // ********************************************************************************
    private void SetupUI()
    {
        FormBorderStyle = EFormBorderStyle.FixedNone;
        FormState = EFormState.Maximized;

        BackColor = UpdaterForm.Shadow;
        TopMost = true;

        _MainPanel = new Panel();

        _MessageBox = new TextBox();

        _ConfirmButton = new Button();
        _CancelButton = new Button();

        _MainPanel.Anchor = EAnchorStyles.None;
        _MainPanel.BorderStyle = EBorderStyle.FixedSingle;
        // Example: a 1024x768 form puts the 384x160 panel at (320, 304).
        _MainPanel.Location = new Point((Width - MAIN_WIDTH) / 2, (Height - MAIN_HEIGHT) / 2);
        _MainPanel.Size = new Size(MAIN_WIDTH, MAIN_HEIGHT);
        _MainPanel.Border = new Padding(1);
        _MainPanel.BackColor = UpdaterForm.DarkGray;
        _MainPanel.InactiveBorderColor = Color.Gray;

        _MessageBox.BorderStyle = EBorderStyle.None;
        _MessageBox.Location = new Point(SPACE, SPACE);
        // Leaves SPACE above the box, between the box and the buttons, and below the buttons. A
        // client height of 160 gives a box 160 - 32 - 12 = 116 tall.
        _MessageBox.Size = new Size(_MainPanel.ClientRectangle.Width - SPACE * 2, _MainPanel.ClientRectangle.Height - BUTTON_HEIGHT - SPACE * 3);
        _MessageBox.BackColor = UpdaterForm.Gray;
        _MessageBox.Multiline = true;
        _MessageBox.ReadOnly = true;
        _MessageBox.TabStop = false;

        // Right-aligns both buttons with one SPACE between them and one at the edge: X + 128 + 4 +
        // 128 + 4 equals the client width.
        int X = _MainPanel.ClientRectangle.Width - BUTTON_WIDTH * 2 - SPACE * 2;

        _ConfirmButton.BorderStyle = EBorderStyle.None;
        _ConfirmButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Right;
        _ConfirmButton.Location = new Point(X, _MainPanel.ClientRectangle.Height - BUTTON_HEIGHT - SPACE);
        _ConfirmButton.Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT);
        // The pressed colour equals the resting colour, so only hover changes its look.
        _ConfirmButton.BackColor = _ConfirmButton.BackPressColor = UpdaterForm.DarkGreen;
        _ConfirmButton.BackHoverColor = UpdaterForm.Green;
        _ConfirmButton.Click += Button_Click;

        _CancelButton.BorderStyle = EBorderStyle.None;
        _CancelButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Right;
        _CancelButton.Location = new Point(X + BUTTON_WIDTH + SPACE, _MainPanel.ClientRectangle.Height - BUTTON_HEIGHT - SPACE);
        _CancelButton.Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT);
        _CancelButton.BackColor = _CancelButton.BackPressColor = UpdaterForm.DarkRed;
        _CancelButton.BackHoverColor = UpdaterForm.Red;
        _CancelButton.Click += Button_Click;

        _MainPanel.Controls.Add(_MessageBox);
        _MainPanel.Controls.Add(_ConfirmButton);
        _MainPanel.Controls.Add(_CancelButton);
        Controls.Add(_MainPanel);

        // Button_Click compares the sender with AcceptButton, so this assignment decides which
        // button yields a true Result.
        AcceptButton = _ConfirmButton;
        CancelButton = _CancelButton;
    }

    // ********************************************************************************
    private void OnComplete(CompletedEventArgs InArgs)
    {
        // With no subscribers the result is simply dropped.
        Complete?.Invoke(this, InArgs);
    }

    // ********************************************************************************
    private void Button_Click(object InSender, EventArgs InArgs)
    {
        // Complete fires before Close, so handlers run while the form is still open.
        OnComplete(new CompletedEventArgs(InSender == (object)AcceptButton));
        Close();
    }
}
