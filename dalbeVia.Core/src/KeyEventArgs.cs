/*
 * Key event data holding the key and a modifier flag set. Each boolean modifier property tests a
 * single flag, with Meta reading the Windows flag. Handlers can set Handled and SuppressKeyPress.
 */
using System;

namespace dalbeVia.Core;

public class KeyEventArgs : EventArgs {
  public EInput Key { get; private set; }
  public EKeyModifiers Modifiers { get; private set; }
  public bool Control => Modifiers.HasFlag(EKeyModifiers.Control);
  public bool Shift => Modifiers.HasFlag(EKeyModifiers.Shift);
  public bool Alt => Modifiers.HasFlag(EKeyModifiers.Alt);
  public bool Meta => Modifiers.HasFlag(EKeyModifiers.Windows);
  public bool Handled { get; set; }
  public bool SuppressKeyPress { get; set; }

  public KeyEventArgs(EInput InKey, EKeyModifiers InModifiers) {
    Key = InKey;
    Modifiers = InModifiers;
  }
}
