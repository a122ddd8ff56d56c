/*
 * Wraps a native handle by passing it unchanged to the CoreHandle base constructor.
 */
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public class Atom : CoreHandle
{
    public Atom(nint InHandle)
        : base(InHandle) { }
}
