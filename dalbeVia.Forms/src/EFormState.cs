/*
 * Form display states; Normal is the zero default value.
 */
namespace dalbeVia.Forms
{
    public enum EFormState
    {
        Normal,
        Maximized,
        Popup,
    }
}
