using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace dalbeVia.Graphics;

////////////////

/// <summary>
/// SynchronizationContext implementation that can be used with the native message loop.
/// </summary>
/// <remarks>
/// You can set this via the SetSynchronizationContext() method.
/// </remarks>
public sealed class WindowSynchronizationContext : SynchronizationContext {
  private Queue _MessageQueue;

  public WindowSynchronizationContext() : base() {
    _MessageQueue = new Queue();
  }
  
  /// <summary>
  /// Post only enqueues under the lock; the callback runs later when ProcessQueue is called on the
  /// loop thread.
  /// </summary>
  public override void Post(SendOrPostCallback InCallback, object InState) {
    lock (_MessageQueue) {
      _MessageQueue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(InCallback, InState));
    }
  }

  public void ProcessQueue() {
    int count;
    lock (_MessageQueue) {
      count = _MessageQueue.Count;
    }
    // Callbacks run outside the lock, so a callback that posts again is run on the next
    // pass; one that throws leaves the rest queued.
    while (count-- > 0) {
      KeyValuePair<SendOrPostCallback, object> kvp;
      lock (_MessageQueue) {
        kvp = (KeyValuePair<SendOrPostCallback, object>)_MessageQueue.Dequeue();
      }
      kvp.Key(kvp.Value);
    }
  }
}
