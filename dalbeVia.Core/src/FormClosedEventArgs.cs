/*
 * Event data that reports why a form closed.
 */
using System;

namespace dalbeVia.Core;

public class FormClosedEventArgs : EventArgs {
  public ECloseReason CloseReason;

  public FormClosedEventArgs(ECloseReason InCloseReason) {
    CloseReason = InCloseReason;
  }
}
