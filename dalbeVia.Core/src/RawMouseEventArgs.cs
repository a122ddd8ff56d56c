/*
 * Event data carrying relative mouse movement, given as deltas rather than a position.
 */
using System;

namespace dalbeVia.Core;

public class RawMouseEventArgs : EventArgs {
  public int DeltaX { get; }
  public int DeltaY { get; }

  public RawMouseEventArgs(int InDeltaX, int InDeltaY) {
    DeltaX = InDeltaX;
    DeltaY = InDeltaY;
  }
}
