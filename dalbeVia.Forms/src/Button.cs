/*
 * A push button that recolours its background for the normal, hover, press and focus states, and
 * can repeat clicks while it is held down. OnStateChanged, Activate, Deactivate and the two colour
 * setters all write RenderColorVector, picking from the cached hover, press and back colour
 * vectors. With HoldClickEnabled set, OnPress fires one click at once and OnClick drops the base
 * click that follows. Tick then raises more clicks while the press lasts and the pointer, tracked
 * by Graphics_MouseMove, stays inside the bounds. Leaving the Press state clears the hold timer
 * and flags.
 */
using System;
using System.Numerics;
using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
  public class Button : ImageControl
  {
    #region Fields

    private Color _BackHoverColor;
    private Color _BackPressColor;
    /// <summary>
    /// The setters keep these vectors in step with the colours, and rendering reads only the
    /// vectors.
    /// </summary>
    private Vector4 _BackHoverColorVector;
    private Vector4 _BackPressColorVector;
    /// <summary>
    /// Seconds counted toward the next hold step. It is reset after each step and when the press
    /// ends.
    /// </summary>
    private float _PressTimer;
    /// <summary>
    /// False until the PressInitTime delay has passed. After that, Tick uses PressClickTime as the
    /// repeat interval.
    /// </summary>
    private bool _PressInit;
    /// <summary>
    /// Whether the pointer is inside ClippedBounds during a hold press. Tick stops counting while
    /// this is false, but it does not reset the timer.
    /// </summary>
    private bool _Hovered;

    #endregion

    #region Properties

    public Color BackHoverColor
    {
      get
      {
        return _BackHoverColor;
      }
      set
      {
        if (_BackHoverColor == value)
        {
          return;
        }

        _BackHoverColor = value;
        _BackHoverColorVector = _BackHoverColor.ToVector4();

        // In the Normal state a focused button keeps the hover colour (see OnStateChanged), so it
        // must pick up the new colour too.
        if (this.State == EControlState.Hover || Focused)
        {
          RenderColorVector = _BackHoverColorVector;
          Invalidate();
        }
      }
    }

    public Color BackPressColor
    {
      get
      {
        return _BackPressColor;
      }
      set
      {
        if (_BackPressColor == value)
        {
          return;
        }

        _BackPressColor = value;
        _BackPressColorVector = _BackPressColor.ToVector4();

        if (this.State == EControlState.Press)
        {
          RenderColorVector = _BackPressColorVector;
          Invalidate();
        }
      }
    }

    public float PressInitTime { get; set; }

    public float PressClickTime { get; set; }

    public bool HoldClickEnabled { get; set; }

    public bool IsUserClick { get; set; }

    #endregion

    #region Methods

    protected override void SetupControl()
    {
      base.SetupControl();

      this._ClickButtons = EInput.MouseLButton;

      this.PressInitTime = 0.4f;
      this.PressClickTime = 0.05f;

      this.TabStop = true;
      this._AllowDoubleClick = false;
    }

    protected override void SetupStyle()
    {
      base.SetupStyle();

      // These go through the properties so that the cached vectors are filled in.
      this.BackHoverColor = Color.FromArgb(0x3E, 0x3E, 0x42);
      this.BackPressColor = Color.FromArgb(0x1B, 0x1B, 0x1C);

      RenderColorVector = this.BackColorVector;
      this.Padding = new Padding(1);
      this.Border = new Padding(1);
      this.BorderStyle = EBorderStyle.Solid;

      this.TextAlign = EContentAlignment.MiddleCenter;
    }

    protected override void Tick(float InDeltaTime)
    {
      if (HoldClickEnabled && State == EControlState.Press && _Hovered)
      {
        _PressTimer += InDeltaTime;

        // With the defaults, the click from OnPress comes at 0 s. Reaching 0.4 s only arms the
        // repeat and gives no click. After that a click fires every 0.05 s, the first at about
        // 0.45 s held.
        if ((!_PressInit && _PressTimer >= PressInitTime) || (_PressInit && _PressTimer >= PressClickTime))
        {
          if (!_PressInit)
          {
            _PressInit = true;
          }
          else
          {
            // This calls the base directly because this class's OnClick drops clicks in hold mode.
            base.OnClick(this.Desktop.CurrentMouseArgs);
          }

          _PressTimer = 0;
        }
      }

      base.Tick(InDeltaTime);
    }

    protected override void Activate()
    {
      // This acts only in the Normal state, so an active hover or press colour is not overwritten.
      if (State == EControlState.Normal)
      {
        RenderColorVector = _BackHoverColorVector;
      }
      base.Activate();
    }

    protected override void Deactivate()
    {
      if (State == EControlState.Normal)
      {
        RenderColorVector = this.BackColorVector;
      }
      base.Deactivate();
    }

    protected override void Graphics_PreviewKeyDown(PreviewKeyDownEventArgs InArgs)
    {
      if (this.Form != null && this.Focused && (!InArgs.Alt))
      {
        // Space or Return clicks a focused button on a form, unless Alt is held.
        if (InArgs.Key == EInput.KeySpace || InArgs.Key == EInput.KeyReturn)
        {
          PerformClick();
        }
      }

      base.Graphics_PreviewKeyDown(InArgs);
    }

    protected override void Graphics_MouseMove(MouseEventArgs InArgs)
    {
      base.Graphics_MouseMove(InArgs);

      if (HoldClickEnabled && State == EControlState.Press)
      {
        _Hovered = ClippedBounds.Contains(InArgs.Location);
      }
    }

    protected override void OnPress(MouseEventArgs InArgs)
    {
      if (!HoldClickEnabled)
      {
        base.OnPress(InArgs);
        return;
      }

      IsUserClick = true;

      _Hovered = true;

      base.OnPress(InArgs);
      // In hold mode the click fires on press rather than on release, and the later click is
      // dropped by OnClick.
      base.OnClick(InArgs);
    }

    protected override void OnClick(MouseEventArgs InArgs)
    {
      if (HoldClickEnabled)
      {
        return;
      }
      base.OnClick(InArgs);
    }

    protected override void OnStateChanged(EventArgs InArgs)
    {
      if (State == EControlState.Normal)
      {
        RenderColorVector = Focused ? _BackHoverColorVector : this.BackColorVector;
      }
      else if (State == EControlState.Hover)
      {
        RenderColorVector = _BackHoverColorVector;
      }
      else if (State == EControlState.Press)
      {
        RenderColorVector = _BackPressColorVector;
      }

      Invalidate();

      base.OnStateChanged(InArgs);

      // Any exit from Press ends the hold, so the next press waits the full PressInitTime again.
      if (HoldClickEnabled && State != EControlState.Press)
      {
        _PressTimer = 0;
        _PressInit = _Hovered = false;
      }
    }

    protected override void OnBackColorChanged(EventArgs InArgs)
    {
      // Only a Normal, unfocused button shows the plain back colour; the hover, press and focus
      // colours are left alone.
      if (State == EControlState.Normal && (!Focused))
      {
        RenderColorVector = this.BackColorVector;
      }
      base.OnBackColorChanged(InArgs);
    }

    #endregion
  }
}
