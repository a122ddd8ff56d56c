/*
 * The edges being dragged, as bits, so a corner combines two; Left and Top give 5.
 */
using System;

namespace dalbeVia.Forms
{
    [Flags]
    public enum EResizeState
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
    }
}
