/*
 * Exception type that carries an optional message and nothing beyond what Exception already holds.
 */
using System;

namespace dalbeVia.Core
{
	public class LibraryException : Exception
	{
		public LibraryException()
		{
		}

		public LibraryException(string InMessage) : base(InMessage)
		{
		}
	}
}
