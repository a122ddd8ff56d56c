/*
 * Empty base class marking a type whose static delegate fields LibraryManager.Load<T> and
 * IsLoaded<T> bind to native functions.
 */
namespace dalbeVia.Core
{
	public abstract class LibraryMethodCollection
	{}
}
