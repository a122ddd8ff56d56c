/*
 * Where a form is first placed; Manual is the zero default.
 */
namespace dalbeVia.Forms
{
    public enum EFormStartPosition
    {
        Manual,
        CenterScreen,
        CenterParent,
    }
}
