/*
 * Carries one log message's text, type and flags to handlers. Cancel is a public field that
 * handlers can set.
 */
using System;

namespace dalbeVia.Core
{
	public sealed class LogEventArgs : EventArgs
	{
		public string Text;

		public ELogType Type;
		public ELogFlags Flags;

		public bool Cancel;

		//----------------------------------

		public LogEventArgs(string InText, ELogType InType, ELogFlags InFlags)
		{
			Text = InText;

			Type = InType;
			Flags = InFlags;
		}
	}
}
