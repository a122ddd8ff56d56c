/*
 * Which scroll bars show; Both is the two bits ORed, 3.
 */
namespace dalbeVia.Forms
{
    public enum EScrollBars
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical,
    }
}
