/*
 * Abstract base that wraps a native handle by passing it to CoreHandle.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public abstract class XID : CoreHandle
{
    public XID(nint InHandle)
        : base(InHandle) { }
}
