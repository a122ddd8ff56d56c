/*
 * A toggle box that draws a check glyph from the desktop texture while Checked, and flips its
 * value on each click or Return key. Checked raises CheckedChanged through the overridable
 * OnCheckedChanged. DrawClientBase and OnClickBase let subclasses reach Control's drawing and
 * click handling without the glyph or the toggle, as RadioButton does.
 */
using System;
using System.Numerics;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
  public class CheckBox : Control
  {
    #region Fields

    private Color _CheckColor;
    private Vector4 _CheckColorVector;
    private Boolean _Checked;

    #endregion

    #region Events

    public event EventHandler CheckedChanged;

    #endregion

    #region Properties

    protected Vector4 CheckColorVector
    {
      get
      {
        return _CheckColorVector;
      }
    }

    /// <summary>
    /// Setting the text throws InvalidOperationException; the getter stays the inherited one.
    /// </summary>
    public override string Text
    {
      set
      {
        throw new InvalidOperationException();
      }
    }

    public Color CheckColor
    {
      get
      {
        return _CheckColor;
      }
      set
      {
        if (_CheckColor == value)
        {
          return;
        }

        _CheckColor = value;
        _CheckColorVector = _CheckColor.ToVector4();

        // The glyph is drawn only while the box is checked, so an unchecked box has nothing to
        // redraw.
        if (_Checked)
        {
          Invalidate();
        }
      }
    }

    public Boolean Checked
    {
      get
      {
        return _Checked;
      }
      set
      {
        if (_Checked == value)
        {
          return;
        }

        _Checked = value;
        // A redraw is queued before CheckedChanged handlers run, and only on a real change.
        Invalidate();
        OnCheckedChanged(EventArgs.Empty);
      }
    }

    #endregion

    #region Methods

    protected override void SetupControl()
    {
      base.SetupControl();

      this._ClickButtons = EInput.MouseLButton;
      this.TabStop = true;
      this._AllowDoubleClick = false;
    }

    protected override void SetupStyle()
    {
      base.SetupStyle();

      this.Border = new Padding(1);
      this.BorderStyle = EBorderStyle.Solid;

      this.CheckColor = Color.White;
    }

    protected override void RenderClient(SpriteRenderer InRenderer)
    {
      DrawClientBase(InRenderer);

      // The glyph is stretched over the whole control size at the clipped position and tinted by
      // CheckColor through GetFinalColor. It is skipped when the desktop has no texture.
      if (Desktop.DesktopTex != null && _Checked)
      {
        InRenderer.Draw(Desktop.DesktopTex, new Vector2(this.ClippedBounds.X, this.ClippedBounds.Y), new Vector2(this.Bounds.Width, this.Bounds.Height),
                        Desktop.CheckSource, GetFinalColor(CheckColorVector));
      }
    }

    protected virtual void DrawClientBase(SpriteRenderer InRenderer)
    {
      base.RenderClient(InRenderer);
    }

    protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
    {
      if (this.Form != null && this.Focused && (!InArgs.Alt))
      {
        if (InArgs.Key == EInput.KeyReturn)
        {
          PerformClick();
        }
      }

      base.Graphics_PreviewKeyDown(InArgs);
    }

    protected override void OnClick(EventArgs InArgs)
    {
      // The toggle happens before the base click, so Click handlers see the new Checked value.
      Checked = !Checked;
      base.OnClick(InArgs);
    }

    protected virtual void OnClickBase(EventArgs InArgs)
    {
      base.OnClick(InArgs);
    }

    protected virtual void OnCheckedChanged(EventArgs InArgs)
    {
      CheckedChanged?.Invoke(this, InArgs);
    }

    #endregion
  }
}
