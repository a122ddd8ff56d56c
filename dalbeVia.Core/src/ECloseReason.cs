/*
 * Three close reasons, with None as the zero default value.
 */
namespace dalbeVia.Core
{
    public enum ECloseReason
    {
        None = 0,
        Form,
        Application,
    }
}
