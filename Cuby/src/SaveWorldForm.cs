/*
 * Dialog that collects a world name and two options, selection-only and crop, then starts an
 * asynchronous save of the current world with them. SetupUI lays the controls out top to bottom,
 * prefills the name with the current world's name and makes the save button the accept button. The
 * click handler copies the controls into a CubyWorldSaveOptions, starts the save without waiting
 * for it and closes.
 */
using System;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public class SaveWorldForm : CubyForm
{
    private const int CONTROL_WIDTH = 384;

    [LocalizationVariable]
    protected string TitleText;
    [LocalizationVariable]
    protected string SelectionOnlyText;
    [LocalizationVariable]
    protected string CropWorldText;
    [LocalizationVariable]
    protected string SaveText;

    private CheckBox _SelectionOnlyBox;
    private Label _SelectionOnlyLabel;
    private CheckBox _CropWorldBox;
    private Label _CropWorldLabel;
    private TextBox _NameBox;
    private Button _SaveButton;
    
    public SaveWorldForm(Desktop InDesktop): base(InDesktop)
    { }

    public override void SetLanguageDefaults()
    {
        base.SetLanguageDefaults();

        TitleText = SelectionOnlyText = CropWorldText = SaveText = string.Empty;
    }
    protected override void Setup()
    {
        base.Setup();
    }
    protected override void SetupUI()
    {
        base.SetupUI();
        
        StartPosition = EFormStartPosition.CenterScreen;
        FormBorderStyle = EFormBorderStyle.FixedSingle;
        // Width 392 is the 384-pixel controls plus 4 pixels on each side. Height 116 is two
        // 20-pixel label rows, the 24-pixel name box, the 32-pixel button and five 4-pixel gaps.
        ClientSize = new Size(CONTROL_WIDTH + 8, 20 * 2 + 24 + 32 + 4 * 5);

        Text = TitleText;
        MaximizeBox = false;
        TopMost = true;

        _SelectionOnlyBox = new CheckBox();
        _SelectionOnlyLabel = new Label();

        _CropWorldBox = new CheckBox();
        _CropWorldLabel = new Label();

        _NameBox = new TextBox();
        _SaveButton = new Button();
        
        _SelectionOnlyBox.Location = new Point(4, 6);
        _SelectionOnlyBox.Size = new Size(16, 16);
        _SelectionOnlyBox.Checked = false;

        _SelectionOnlyLabel.Location = new Point(_SelectionOnlyBox.Right + 4, 4);
        // Each label runs from its X to the client's right edge. X is 24 (box at 4, 16 wide, plus
        // 4), so the width is 392 - 24 = 368.
        _SelectionOnlyLabel.Size = new Size(ClientSize.Width - _SelectionOnlyLabel.Location.X, 20);
        _SelectionOnlyLabel.Text = SelectionOnlyText;

        // The box sits 2 pixels below its label's top, centring the 16-pixel box in the 20-pixel
        // row, the same offset as the first box at 6 against its label at 4.
        _CropWorldBox.Location = new Point(4, _SelectionOnlyLabel.Bottom + 4 + 10 - 8);
        _CropWorldBox.Size = new Size(16, 16);
        _CropWorldBox.Checked = false;

        _CropWorldLabel.Location = new Point(_CropWorldBox.Right + 4, _SelectionOnlyLabel.Bottom + 4);
        _CropWorldLabel.Size = new Size(ClientSize.Width - _CropWorldLabel.Location.X, 20);
        _CropWorldLabel.Text = CropWorldText;
        
        _NameBox.Location = new Point(4, _CropWorldLabel.Bottom + 4);
        _NameBox.Size = new Size(CONTROL_WIDTH, 24);
        _NameBox.Text = SharedCore.World.Name;
        
        _SaveButton.Location = new Point(4, _NameBox.Bottom + 4);
        _SaveButton.Size = new Size(CONTROL_WIDTH, 32);
        _SaveButton.Text = SaveText;
        _SaveButton.Click += SaveButton_Click;

        Controls.Add(_SelectionOnlyBox);
        Controls.Add(_SelectionOnlyLabel);
        Controls.Add(_CropWorldBox);
        Controls.Add(_CropWorldLabel);
        Controls.Add(_NameBox);
        Controls.Add(_SaveButton);

        AcceptButton = _SaveButton;
    }

    private void SaveButton_Click(object InSender, EventArgs InArgs)
    {
        // A null or empty name saves nothing and leaves the dialog open.
        if(string.IsNullOrEmpty(_NameBox.Text))
            return;

        CubyWorldSaveOptions Options = new CubyWorldSaveOptions()
        {
            Name = _NameBox.Text,
            OnlySelection = _SelectionOnlyBox.Checked,
            Crop = _CropWorldBox.Checked
        };

        // When no world is set nothing is saved, but the dialog still closes.
        SharedCore.World?.SaveAsync(Options);

        Close();
    }
}
