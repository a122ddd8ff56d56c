/*
 * Marks methods that GameConsole can run as commands when they return bool.
 */
using System;

namespace Cuby
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ExecMethod : Attribute
	{
	}
}
