/*
 * Holds an integer range from Minimum to Maximum with a current Value, keeping 0 <= Minimum <=
 * Value <= Maximum. Moving one bound past the other drags that bound along and pulls Value inside.
 * Value itself is never clamped and throws when out of range. Each change queues a redraw and
 * raises its event.
 */
using System;

namespace dalbeVia.Forms
{
  public abstract class ValueMinMaxControl : Control
  {
    #region Fields

    private Int32 _Minimum;
    private Int32 _Maximum;
    private Int32 _Value;

    #endregion

    #region Events

    public event EventHandler MinimumChanged;

    public event EventHandler MaximumChanged;

    public event EventHandler ValueChanged;

    #endregion

    #region Properties

    public Int32 Minimum
    {
      get
      {
        return _Minimum;
      }
      set
      {
        // An unchanged value returns before the negative check, so there is no exception and no
        // event.
        if (_Minimum == value)
        {
          return;
        }

        if (value < 0)
        {
          throw new ArgumentException(LESS_THAN_ZERO);
        }

        // Raising Minimum above Maximum sets Maximum to the same value through the field, without
        // raising MaximumChanged.
        if (value > _Maximum)
        {
          _Maximum = value;
        }

        _Minimum = value;

        // Value is pulled up through its property, raising ValueChanged before MinimumChanged.
        // _Minimum is already set, so the range check passes. For example, with 0..10 and Value 5,
        // setting Minimum to 20 gives Maximum 20, Minimum 20 and Value 20.
        if (_Value < value)
        {
          this.Value = value;
        }

        this.Invalidate();
        this.OnMinimumChanged(EventArgs.Empty);
      }
    }

    public Int32 Maximum
    {
      get
      {
        return _Maximum;
      }
      set
      {
        if (_Maximum == value)
        {
          return;
        }

        if (value < 0)
        {
          throw new ArgumentException(LESS_THAN_ZERO);
        }

        if (value < _Minimum)
        {
          _Minimum = value;
        }

        _Maximum = value;

        // With 5..10 and Value 7, setting Maximum to 3 gives Minimum 3, Maximum 3 and Value 3,
        // with ValueChanged raised before MaximumChanged.
        if (_Value > value)
        {
          this.Value = value;
        }

        this.Invalidate();
        this.OnMaximumChanged(EventArgs.Empty);
      }
    }

    public virtual Int32 Value
    {
      get
      {
        return _Value;
      }
      set
      {
        if (_Value == value)
        {
          return;
        }

        // Out-of-range values throw rather than being clamped, so callers must move Minimum or
        // Maximum first.
        if (value < this.Minimum)
        {
          throw new ArgumentException(LESS_THAN_MIN);
        }

        if (value > this.Maximum)
        {
          throw new ArgumentException(GREATER_THAN_MAX);
        }

        _Value = value;
        this.Invalidate();
        this.OnValueChanged(EventArgs.Empty);
      }
    }

    #endregion

    #region Methods

    protected virtual void OnMinimumChanged(EventArgs InArgs)
    {
      this.MinimumChanged?.Invoke(this, InArgs);
    }

    protected virtual void OnMaximumChanged(EventArgs InArgs)
    {
      this.MaximumChanged?.Invoke(this, InArgs);
    }

    protected virtual void OnValueChanged(EventArgs InArgs)
    {
      this.ValueChanged?.Invoke(this, InArgs);
    }

    #endregion
  }
}
