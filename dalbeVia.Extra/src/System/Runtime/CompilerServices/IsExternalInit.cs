/*
 * Supplies the marker type the C# compiler needs for init accessors.
 */
namespace System.Runtime.CompilerServices;

public class IsExternalInit
{
}
