/*
 * A check box that draws a dot and belongs to a group. Siblings under the same parent with an
 * equal GroupName, two null names included, cannot be checked together. UpdateGroup runs when the
 * group, the parent or the checked state changes, and a click only ever checks the button.
 */
using System;
using System.Numerics;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
  public class RadioButton : CheckBox
  {
    #region Fields

    private string _GroupName;

    #endregion

    #region Properties

    public string GroupName
    {
      get
      {
        return _GroupName;
      }
      set
      {
        if (_GroupName == value)
        {
          return;
        }
        _GroupName = value;
        UpdateGroup();
      }
    }

    #endregion

    #region Methods

    protected virtual void UpdateGroup()
    {
      // Only a checked button clears the others. When a sibling is unchecked its own UpdateGroup
      // returns here, so the chain stops.
      if (!this.Checked || this.Parent == null)
      {
        return;
      }

      foreach (var child in this.Parent.Controls)
      {
        var rButton = child as RadioButton;
        if (rButton == null || rButton == this || rButton.GroupName != _GroupName)
        {
          continue;
        }
        rButton.Checked = false;
      }
    }

    protected override void RenderClient(SpriteRenderer InRenderer)
    {
      DrawClientBase(InRenderer);

      if (Desktop.DesktopTex != null && Checked)
      {
        InRenderer.Draw(Desktop.DesktopTex, new Vector2(this.ClippedBounds.X, this.ClippedBounds.Y), new Vector2(this.Bounds.Width, this.Bounds.Height),
                        Desktop.DotSource, GetFinalColor(CheckColorVector));
      }
    }

    protected override void OnParentChanged(EventArgs InArgs)
    {
      UpdateGroup();
      base.OnParentChanged(InArgs);
    }

    protected override void OnCheckedChanged(EventArgs InArgs)
    {
      UpdateGroup();
      base.OnCheckedChanged(InArgs);
    }

    protected override void OnClick(EventArgs InArgs)
    {
      // Clicking a checked button leaves it checked, and OnClickBase skips CheckBox's toggle.
      if (!Checked)
        Checked = true;
      base.OnClickBase(InArgs);
    }

    #endregion
  }
}
