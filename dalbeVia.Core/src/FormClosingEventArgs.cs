/*
 * Event data for a pending close; a handler can set Cancel alongside the reported reason.
 */
using System;

namespace dalbeVia.Core;

public class FormClosingEventArgs : EventArgs {
  public ECloseReason CloseReason;
  public bool Cancel;

  public FormClosingEventArgs(ECloseReason InCloseReason, bool InCancel) {
    CloseReason = InCloseReason;
    Cancel = InCancel;
  }
}
