/*
 * Log entry types numbered from zero in declaration order, Info first.
 */
namespace dalbeVia.Core
{
    public enum ELogType
    {
        Info,
        Warning,
        Error,
        Critical,
        Fatal,
    }
}
