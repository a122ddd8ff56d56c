/*
 * Mouse event data with button, modifiers, wheel delta and cursor position; Location packs X and Y
 * into a Point.
 */
using System;

namespace dalbeVia.Core;

public class MouseEventArgs : EventArgs {
  public EInput Button { get; private set; }
  public EKeyModifiers Modifiers { get; private set; }
  public int Delta { get; private set; }
  public int X { get; private set; }
  public int Y { get; private set; }

  public Point Location {
    get { return new Point(X, Y); }
  }

  public MouseEventArgs(EInput InButton, EKeyModifiers InModifiers, int InDelta, int InX, int InY) {
    Button = InButton;
    Modifiers = InModifiers;
    Delta = InDelta;
    X = InX;
    Y = InY;
  }
}
