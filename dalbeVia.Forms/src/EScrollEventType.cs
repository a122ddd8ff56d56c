/*
 * Scroll event kinds; only First is defined, with value zero.
 */
namespace dalbeVia.Forms
{
    public enum EScrollEventType
    {
        First,
    }
}
