/*
 * Defines the attribute that names the native module from which a delegate field's function is
 * resolved. LibraryManager.Load tries that module before any other source.
 */
using System;

namespace dalbeVia.Core
{
	/// <summary>
	/// Only one attribute is allowed per field. Load reads just the first attribute it finds and
	/// takes its Name as the module file name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class LibraryAttribute : Attribute
	{
		public string Name { get; protected set; }

		//----------------------------------

		public LibraryAttribute(string Name)
		{
			this.Name = Name;
		}
	}
}
