/*
 * Event data for a typed character that a handler can mark as handled.
 */
using System;

namespace dalbeVia.Core;

public class KeyPressEventArgs : EventArgs {
  public char KeyChar { get; private set; }
  public bool Handled { get; set; }

  public KeyPressEventArgs(char InKeyChar) {
    KeyChar = InKeyChar;
  }
}
