/*
 * Draws a transparent, maximized overlay with a vertical column of block slots, a build-mode icon
 * and a select-distance bar in the bottom-right corner. SetupUI creates the controls, the
 * constructor fills them from the launcher, and the public *Changed methods are the refresh entry
 * points that copy one launcher value into its control. AdjustControls re-stacks everything from
 * the screen size on each content update and then moves the selection highlight onto the selected
 * slot.
 */
using System;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;

namespace Cuby {
  public class BlockBarForm: CubyForm {
    private const float ITEM_SIZE_PRC = 0.03f;
    private const int SCREEN_BORDER = 10;

    public static Texture2D HighLightTex;
    public static Texture2D HighLightWaitingTex;

    private PictureBox[] BlockBoxes;
    private PictureBox SelectionBox;
    private PictureBox BuildTypeBox;
    private ProgressBar SelectDistanceBar;

    protected BlockLauncher Launcher;

    /// <summary>
    /// These calls read BlockBoxes and the other controls, which are only assigned in SetupUI, so
    /// SetupUI must have run before this body executes.
    /// </summary>
    public BlockBarForm(Desktop InDesktop, BlockLauncher InLauncher): base(InDesktop) {
      this.Launcher = InLauncher;
      this.BlockTypesChanged();
      this.BuildTypeChanged();
      this.SelectDistanceChanged();
      this.UseDistanceSelectChanged();
    }

    public void SelectionChanged() {
      // ClientSelection is used directly as an index, so it must lie between 0 and
      // BlockBoxes.Length - 1 (0–9).
      var Box = this.BlockBoxes[this.Launcher.Settings.ClientSelection];
      this.SelectionBox.Location = Box.Location;
      this.SelectionBox.Size = Box.Size;
      // The waiting highlight is shown whenever the client's block type differs from the server's.
      // The plain highlight is shown once the two match.
      this.SelectionBox.Image = this.Launcher.ClientBlockType == this.Launcher.ServerBlockType ? BlockBarForm.HighLightTex : BlockBarForm.HighLightWaitingTex;
    }

    public void BlockTypesChanged() {
      for(var Loop1 = 0; Loop1 < this.BlockBoxes.Length; Loop1++) {
        var TypeId = this.Launcher.Settings.ClientBlockTypes[Loop1];
        // Type ids past the end of BlockTypeList are skipped, and so are types without a material.
        // In both cases the slot keeps its previous image. ClientBlockTypes needs at least as many
        // entries as there are boxes.
        if(TypeId < SharedCore.World.BlockTypeList.Count) {
          var Material = SharedCore.World.BlockTypeList[TypeId].Material;
          if(Material != null) {
            this.BlockBoxes[Loop1].Image = Material.BaseColorTex;
          }
        }
      }
    }

    public void BuildTypeChanged() {
      // A null BuildMode leaves the box with no image.
      this.BuildTypeBox.Image = this.Launcher.BuildMode?.Texture;
    }

    public void SelectDistanceChanged() {
      this.SelectDistanceBar.Value = this.Launcher.Settings.SelectDistance;
    }

    public void UseDistanceSelectChanged() {
      return;
    }

    public void IsActiveChanged() {
      return;
    }

    protected override void Setup() {
      this.Lang = SharedCore.Language;
      // A non-activating overlay that keeps its place in the focus order, so it does not take
      // input focus from the game view.
      this.CanBeActive = false;
      this.NoFocusReorder = true;
      this.IsOverlay = true;
    }

    protected override void SetupUI() {
      base.SetupUI();
      this.FormBorderStyle = EFormBorderStyle.None;
      this.FormState = EFormState.Maximized;
      this.BackColor = Color.Transparent;
      // The slot count comes from SCREEN_BORDER, so ten boxes are created.
      this.BlockBoxes = new PictureBox[BlockBarForm.SCREEN_BORDER];
      for(var Loop1 = 0; Loop1 < this.BlockBoxes.Length; Loop1++) {
        this.BlockBoxes[Loop1] = this.GetBox();
      }
      this.SelectionBox = this.GetBox();
      this.BuildTypeBox = this.GetBox();
      this.SelectDistanceBar = new ProgressBar();
      // SelectDistance values are shown on a 128–768 scale.
      this.SelectDistanceBar.Minimum = 128;
      this.SelectDistanceBar.Maximum = 768;

      foreach(var Box in this.BlockBoxes) {
        this.Controls.Add(Box);
      }
      this.Controls.Add(this.SelectionBox);
      this.Controls.Add(this.BuildTypeBox);
      this.Controls.Add(this.SelectDistanceBar);
    }

    protected override void UpdateContent() {
      base.UpdateContent();
      // Skipped until setup has finished, because the controls do not exist before then.
      if(this.IsSetup) {
        this.AdjustControls();
      }
    }

    protected PictureBox GetBox() {
      var Box = new PictureBox();
      Box.ImageSizeMode = EImageSizeMode.StretchImage;
      Box.BackColor = Color.Transparent;
      return Box;
    }

    protected virtual void AdjustControls() {
      // Sizes scale with width. At 1920x1080, ItemSize is (int)57.6 = 57 and RightX is 1853. The
      // build box sits at y 1013 and the 57x14 bar at y 995. The slots then stack upward 61 pixels
      // apart, from box 9 at y 934 to box 0 at y 385.
      var ItemSize = (int)(this.Width * BlockBarForm.ITEM_SIZE_PRC);
      var ItemSizeVec = new Size(ItemSize, ItemSize);
      var RightX = this.Width - BlockBarForm.SCREEN_BORDER - ItemSize;
      var NextY = this.Height - BlockBarForm.SCREEN_BORDER;
      this.BuildTypeBox.Size = ItemSizeVec;
      NextY -= this.BuildTypeBox.Height;
      this.BuildTypeBox.Location = new Point(RightX, NextY);
      this.SelectDistanceBar.Size = new Size(ItemSize, ItemSize / 4);
      NextY -= this.SelectDistanceBar.Height + 4;
      this.SelectDistanceBar.Location = new Point(RightX, NextY);
      // The loop runs backwards so the last slot ends up lowest, directly above the bar.
      for(var Loop1 = this.BlockBoxes.Length - 1; Loop1 >= 0 ; Loop1--) {
        var Box = this.BlockBoxes[Loop1];
        Box.Size = ItemSizeVec;
        NextY -= Box.Height + 4;
        Box.Location = new Point(RightX, NextY);
      }
      // Re-run so the highlight copies the box's new size and location.
      this.SelectionChanged();
    }
  }
}
