/*
 * Window border styles, numbered from zero with None as the default.
 */
namespace dalbeVia.Forms
{
    public enum EFormBorderStyle
    {
        None,
        FixedNone,
        Fixed,
        FixedSingle,
        FixedDialog,
        FormBorder,
        Sizable,
        SizableNoBar,
    }
}
