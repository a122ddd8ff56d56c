/*
 * Border drawing styles; None is the zero default and Custom comes last.
 */
namespace dalbeVia.Forms
{
    public enum EBorderStyle
    {
        None,
        FixedSingle,
        Flat,
        Line,
        Raised,
        Solid,
        Sunken,
        Dotted,
        Custom,
    }
}
