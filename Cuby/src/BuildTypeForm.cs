/*
 * A full-screen transparent overlay that lets the player choose a build mode or a build action of
 * the pawn's BlockLauncher by hovering its picture, and applies that choice when the form closes.
 * Setup finds the launcher. SetupUI then builds one name label and one picture box per mode, and
 * one per action of the current build mode, in two panels under header labels. AdjustControls
 * sizes everything from the form size and runs again on each UpdateContent. Mouse enter and leave
 * keep SelectedBox up to date, OnFormClosed reads it, and the form closes itself when another
 * input-consuming CubyForm opens.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Config;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using System;
using System.Collections.Generic;

namespace Cuby
{
    public class BuildTypeForm : CubyForm
    {
        private const int HEADER_LABEL_HEIGHT = 48;
        private const int NAME_LABEL_HEIGHT = 32;

        /// <summary>
        /// Boxes that are not hovered get double padding, which shrinks their zoomed image, and the
        /// hovered box gets single padding. Panel height also uses this multiplier, for the padding
        /// above the labels and below the boxes.
        /// </summary>
        private const int PADDING_MULTIPLIER = 2;

        [LocalizationVariable]
        protected string ModesText;
        [LocalizationVariable]
        protected string ActionsText;

        private Button UseDistanceSelectButton;
        private Button IsActiveButton;

        private List<Label> ModeLabels;
        private List<PictureBox> ModeBoxes;

        private List<Label> ActionLabels;
        private List<PictureBox> ActionBoxes;

        private Label ModesLabel;
        private Label ActionsLabel;

        private Panel ModesPanel;
        private Panel ActionsPanel;

        /// <summary>
        /// The box under the mouse, read in OnFormClosed to decide what to apply; while it is null,
        /// closing applies nothing.
        /// </summary>
        private PictureBox SelectedBox;

        protected BlockLauncher Launcher;

        protected int FormPadding;

        public BuildTypeForm(Desktop InDesktop) : base(InDesktop)
        {
        }

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();
            ModesText = ActionsText = string.Empty;
        }

        public void UseDistanceSelectChanged()
        {
            // "O" when the flag is set and "X" when it is not.
            UseDistanceSelectButton.Text = Launcher.UseDistanceSelect ? "O" : "X";
        }

        public void IsActiveChanged()
        {
            IsActiveButton.Text = Launcher.IsActive ? "O" : "X";
        }

        protected override void Setup()
        {
            base.Setup();

            // Because this form does not consume input, BuildTypeForm_CubyFormOpened in another
            // instance ignores it.
            ConsumesInput = false;
            // A static event, so it is unsubscribed in OnFormClosed; otherwise a closed form would
            // still react to other forms opening.
            CubyForm.CubyFormOpened += BuildTypeForm_CubyFormOpened;

            if (GameCore.Player?.Pawn != null)
            {
                // Launcher stays null unless the pawn is a HumanPawn whose weapon is a
                // BlockLauncher.
                Launcher = (GameCore.Player.Pawn as HumanPawn)?.Weapon as BlockLauncher;
            }
        }

        protected override void SetupUI()
        {
            FormBorderStyle = EFormBorderStyle.None;
            FormState = EFormState.Maximized;
            BackColor = Color.Transparent;
            TopMost = true;


            UseDistanceSelectButton = new Button();
            IsActiveButton = new Button();
            ModeLabels = new List<Label>();
            ModeBoxes = new List<PictureBox>();
            ActionLabels = new List<Label>();
            ActionBoxes = new List<PictureBox>();
            ModesLabel = CreateHeaderLabel(ModesText);
            ActionsLabel = CreateHeaderLabel(ActionsText);
            ModesPanel = CreatePanel();
            ActionsPanel = CreatePanel();

            // Every list and control is created before this return, so the fields are never null
            // later; without a launcher nothing is added to the form, and UpdateContent skips
            // AdjustControls.
            if (Launcher == null)
                return;

            UseDistanceSelectButton.Click += SelectModeButton_Click;
            IsActiveButton.Click += ToggleActiveButton_Click;

            for (int i = 0; i < Launcher.BuildModeList.Count; ++i)
            {
                var Mode = Launcher.BuildModeList[i];
                var Label = CreateNameLabel(Mode.Name);
                // The box's TabIndex carries i, the mode's index in BuildModeList.
                var Box = CreateSelectBox(Mode.Texture, i);

                Box.MouseEnter += Box_MouseEnter;
                Box.MouseLeave += Box_MouseLeave;

                ModeLabels.Add(Label);
                ModeBoxes.Add(Box);

                ModesPanel.Controls.Add(Label);
                ModesPanel.Controls.Add(Box);
            }

            for (int i = 0; i < Launcher.BuildActionList.Count; ++i)
            {
                var Action = Launcher.BuildActionList[i];
                // Only actions of the current mode are shown, and none when BuildMode is null. The
                // TabIndex is i, the index in the full BuildActionList, not the position in
                // ActionBoxes.
                if (Launcher.BuildMode != null && Launcher.BuildMode.Actions.Contains(Action))
                {
                    var Label = CreateNameLabel(Action.Name);
                    var Box = CreateSelectBox(Action.Texture, i);

                    Box.MouseEnter += Box_MouseEnter;
                    Box.MouseLeave += Box_MouseLeave;

                    ActionLabels.Add(Label);
                    ActionBoxes.Add(Box);

                    ActionsPanel.Controls.Add(Label);
                    ActionsPanel.Controls.Add(Box);
                }
            }

            Controls.Add(UseDistanceSelectButton);
            Controls.Add(IsActiveButton);
            Controls.Add(ModesLabel);
            Controls.Add(ModesPanel);
            Controls.Add(ActionsLabel);
            Controls.Add(ActionsPanel);

            // Layout comes first, then both toggle captions are set from the launcher.
            AdjustControls();

            UseDistanceSelectChanged();
            IsActiveChanged();
        }

        protected override void OnShown(EventArgs InArgs)
        {
            base.OnShown(InArgs);

            PlayerInput.Instance.SetShouldShowCursor(true);
            GameCore.Instance.Window.CenterCursor();
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            PlayerInput.Instance.SetShouldShowCursor(false);

            CubyForm.CubyFormOpened -= BuildTypeForm_CubyFormOpened;

            // Closing while no box is hovered leaves the launcher unchanged.
            if (Launcher == null || SelectedBox == null)
                return;

            // Mode and action boxes both carry indexes in TabIndex, so list membership decides
            // which call receives it.
            if (ModeBoxes.Contains(SelectedBox))
            {
                Launcher.SelectBuildMode((byte)SelectedBox.TabIndex);
            }
            else
            {
                Launcher.BuildAction(SelectedBox.TabIndex);
            }
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();
            // Layout runs again on every update so that it follows changes to the form size.
            if (IsSetup && Launcher != null)
            {
                AdjustControls();
            }
        }

        protected virtual void AdjustControls()
        {
            // Example at Width 1000: FormPadding = (int)4.5 = 4.
            FormPadding = (int)(Width * 0.0045f);

            int WindowWidth = (int)(Width * 0.075f);
            // Rounds down to an even number so that half of it is exact: 1000 * 0.075 = 75 becomes
            // 74, and the toggle buttons become 37.
            WindowWidth = (WindowWidth / 2) * 2;

            // The width of the longer row, shared by both panels. With 3 modes, 74 and 4: 4 + 3 *
            // 78 = 238.
            int TotalTypeWidth = FormPadding + Math.Max(Launcher.BuildModeList.Count, Launcher.BuildMode?.Actions.Count ?? 0) * (WindowWidth + FormPadding);
            // Padding above and below, plus the label and a square box: 4 * 2 + 32 + 74 = 114.
            int TotalWindowHeight = FormPadding * PADDING_MULTIPLIER + NAME_LABEL_HEIGHT + WindowWidth;

            int WindowX = (Width / 2) - (TotalTypeWidth / 2);
            // Centers vertically the stack of header, panel, header and panel with the three
            // paddings between them; the toggle buttons sit above this stack.
            int WindowY = (Height / 2) - (TotalWindowHeight * 2 + (HEADER_LABEL_HEIGHT * 2) + (FormPadding * 3)) / 2;

            int ActionButtonWidth = WindowWidth / 2;
            UseDistanceSelectButton.Bounds = new Rectangle(WindowX, WindowY - ActionButtonWidth - FormPadding, ActionButtonWidth, ActionButtonWidth);
            IsActiveButton.Bounds = new Rectangle(UseDistanceSelectButton.Right + FormPadding, UseDistanceSelectButton.Top, ActionButtonWidth, ActionButtonWidth);

            #region Modes Buttons
            ModesLabel.Bounds = new Rectangle(WindowX, WindowY, TotalTypeWidth, HEADER_LABEL_HEIGHT);
            ModesPanel.Bounds = new Rectangle(WindowX, ModesLabel.Bottom + FormPadding, TotalTypeWidth, TotalWindowHeight);

            for (int i = 0; i < ModeLabels.Count; ++i)
            {
                // Positions are relative to the panel. Column i starts at FormPadding + i *
                // (WindowWidth + FormPadding), so each label sits over the box of the same index.
                ModeLabels[i].Bounds = new Rectangle(FormPadding + i * (WindowWidth + FormPadding), FormPadding, WindowWidth, NAME_LABEL_HEIGHT);
            }

            for (int i = 0; i < ModeBoxes.Count; ++i)
            {
                var Box = ModeBoxes[i];
                // Padding is applied again on each layout so the hovered box keeps its larger
                // image.
                Box.Padding = new Padding(Box == SelectedBox ? FormPadding : FormPadding * PADDING_MULTIPLIER);
                Box.Bounds = new Rectangle(FormPadding + i * (WindowWidth + FormPadding), FormPadding + NAME_LABEL_HEIGHT, WindowWidth, WindowWidth);
            }
            #endregion

            #region Action Buttons
            ActionsLabel.Bounds = new Rectangle(WindowX, ModesPanel.Bottom + FormPadding, TotalTypeWidth, HEADER_LABEL_HEIGHT);
            ActionsPanel.Bounds = new Rectangle(WindowX, ActionsLabel.Bottom + FormPadding, TotalTypeWidth, TotalWindowHeight);

            for (int i = 0; i < ActionLabels.Count; ++i)
            {
                ActionLabels[i].Bounds = new Rectangle(FormPadding + i * (WindowWidth + FormPadding), FormPadding, WindowWidth, NAME_LABEL_HEIGHT);
            }

            for (int i = 0; i < ActionBoxes.Count; ++i)
            {
                var Box = ActionBoxes[i];
                Box.Padding = new Padding(Box == SelectedBox ? FormPadding : FormPadding * PADDING_MULTIPLIER);
                Box.Bounds = new Rectangle(FormPadding + i * (WindowWidth + FormPadding), FormPadding + NAME_LABEL_HEIGHT, WindowWidth, WindowWidth);
            }
            #endregion
        }

        protected void Box_MouseEnter(object InSender, EventArgs InArgs)
        {
            PictureBox Box = InSender as PictureBox;
            // Single padding makes the zoomed image of the hovered box larger.
            Box.Padding = new Padding(FormPadding);

            SelectedBox = Box;
        }

        /// <summary>
        /// The selection is cleared only if the box being left is the selected one, so a leave
        /// event from an earlier box does not clear a newer hover.
        /// </summary>
        protected void Box_MouseLeave(object InSender, EventArgs InArgs)
        {
            (InSender as PictureBox).Padding = new Padding(FormPadding * 2);

            if (InSender as PictureBox == SelectedBox)
            {
                SelectedBox = null;
            }
        }

        protected void BuildTypeForm_CubyFormOpened(object InSender, EventArgs InArgs)
        {
            // Closes only for a different form that consumes input.
            if (InSender is CubyForm Form && Form != this && Form.ConsumesInput)
            {
                Close();
            }
        }

        protected void SelectModeButton_Click(object InSender, EventArgs InArgs)
        {
            Launcher?.ToggleUseDistanceSelect();
        }

        protected void ToggleActiveButton_Click(object InSender, EventArgs InArgs)
        {
            Launcher?.ToggleIsActive();
        }

        private Panel CreatePanel()
        {
            // Half-transparent black background with a one-pixel dark gray border, in both active
            // and inactive states.
            return new Panel()
            {
                BorderStyle = EBorderStyle.Flat,
                ActiveBorderColor = CubyColor.DarkGray,
                InactiveBorderColor = CubyColor.DarkGray,
                BackColor = Color.FromArgb(0x80, 0x00, 0x00, 0x00),
                Border = new Padding(1)
            };
        }

        private Label CreateHeaderLabel(string InText)
        {
            return new Label()
            {
                TextAlign = EContentAlignment.MiddleCenter,
                BackColor = CubyColor.BlackTrans,
                Text = InText
            };
        }

        private Label CreateNameLabel(string InText)
        {
            return new Label()
            {
                TextAlign = EContentAlignment.MiddleCenter,
                Text = InText,
            };
        }

        private PictureBox CreateSelectBox(Texture2D InTexture, int InIndex)
        {
            PictureBox CreatedBox = new PictureBox();
            CreatedBox.ImageSizeMode = EImageSizeMode.Zoom;
            CreatedBox.BackColor = Color.Transparent;
            CreatedBox.Image = InTexture;
            // TabIndex holds the list index that OnFormClosed passes to the launcher.
            CreatedBox.TabIndex = InIndex;

            return CreatedBox;
        }
    }
}
