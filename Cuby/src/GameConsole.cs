/*
 * Runs text console commands through reflection on methods marked ExecMethod. RegisterAssembly
 * must run first to build the table that maps each type to its methods. Execute splits a line on
 * '|' into separate commands and separates the name from its parameters. It then tries the player
 * input on clients or the server game on servers, and on clients each owned actor next. Arguments
 * are converted from strings to the parameter types, and a name that matches but gets unusable
 * arguments logs a message.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using dalbeVia.Core;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public static class GameConsole
	{
		/// <summary>
		/// Stores every type, even those with no commands. Registering an assembly again replaces
		/// its entries.
		/// </summary>
		public static void RegisterAssembly(Assembly InAssembly)
		{
			if (ExecMethodDict == null)
			{
				ExecMethodDict = new Dictionary<Type, List<MethodInfo>>();
			}
			foreach (Type type in InAssembly.GetTypes())
			{
				List<MethodInfo> methods = new List<MethodInfo>();
				BindingFlags bindingAttr = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
				foreach (MethodInfo methodInfo in type.GetMethods(bindingAttr))
				{
					if (methodInfo.GetCustomAttribute<ExecMethod>(true) != null && methodInfo.ReturnType == typeof(bool))
					{
						methods.Add(methodInfo);
					}
				}
				ExecMethodDict[type] = methods;
			}
		}
		public static bool Execute(string InCommand, bool InIsInput = false)
		{
			if (ExecMethodDict == null)
			{
				throw new InvalidOperationException("ExecMethodDict");
			}
			if (InCommand == null)
			{
				throw new ArgumentNullException("InCommand");
			}
			if (InCommand.Length == 0)
			{
				return false;
			}
			int separatorIndex = InCommand.IndexOf('|');
			if (separatorIndex != -1)
			{
				bool executed = Execute(InCommand.Substring(0, separatorIndex), InIsInput);
				// The recursive call sits to the left of ||, so the second command runs even when
				// the first one succeeded. "a|b" returns true if either one ran.
				executed = (Execute(InCommand.Substring(separatorIndex + 1), InIsInput) || executed);
				return executed;
			}
			int spaceIndex = InCommand.IndexOf(' ');
			List<string> paramsList = new List<string>();
			if (spaceIndex != -1)
			{
				paramsList = SplitParams(InCommand.Substring(spaceIndex + 1));
				InCommand = InCommand.Substring(0, spaceIndex);
			}

			bool isServer = SharedCore.RepManager.NetMode == ENetMode.Server;
			bool commandFound = false;
			if (!isServer && TryExecuteOn(InCommand, paramsList, PlayerInput.Instance, ref commandFound))
			{
				return true;
			}
			if (isServer && TryExecuteOn(InCommand, paramsList, ServerCore.Game, ref commandFound))
			{
				return true;
			}
			if (!isServer)
			{
				foreach (Actor actor in SharedCore.Actors)
				{
					if (actor.NetOwner != null)
					{
						// Commands that come from input skip actors while forms are taking the
						// input. isServer is always false inside this branch.
						if (isServer || !InIsInput || !PlayerInput.IsInputConsumedByForms())
						{
							if (actor.CanExecuteCommand() && TryExecuteOn(InCommand, paramsList, actor, ref commandFound))
							{
								return true;
							}
						}
					}
				}
			}

			// Reaching this point with commandFound set means a name matched but no method ran, or
			// every matching method returned false.
			if (commandFound)
			{
				Log.Default.WriteLine("Invalid Parameters!");
			}
			return commandFound;
		}

		/// <summary>
		/// Splits on spaces outside double quotes and keeps the quotes in the tokens: a "b c" d
		/// gives [a, "b c", d]. A quote that opens in the middle of a word, or text directly after
		/// a closing quote, makes the whole text one parameter. Two spaces in a row give an empty
		/// token.
		/// </summary>
		private static List<string> SplitParams(string InParamsText)
		{
			List<string> result = new List<string>();
			char previousChar = '\0';
			int startIndex = 0;
			bool inQuotes = false;
			for (int i = 0; i < InParamsText.Length; i++)
			{
				char currentChar = InParamsText[i];
				if (currentChar == '"')
				{
					if (i > 0 && previousChar != ' ' && !inQuotes)
					{
						return new List<string>
						{
							InParamsText
						};
					}
					inQuotes = !inQuotes;
				}
				else if (currentChar == ' ')
				{
					if (!inQuotes)
					{
						result.Add(InParamsText.Substring(startIndex, i - startIndex));
						startIndex = i + 1;
					}
				}
				else if (previousChar == '"' && !inQuotes)
				{
					return new List<string>
					{
						InParamsText
					};
				}
				previousChar = currentChar;
			}
			result.Add(InParamsText.Substring(startIndex, InParamsText.Length - startIndex));
			return result;
		}
		/// <summary>
		/// Matches the name without regard to case. A method with no parameters must get no tokens.
		/// Otherwise there must be at least as many tokens as parameters, and when the last
		/// parameter is a string, the extra tokens are joined onto it with spaces. For (int,
		/// string) with tokens [5, hello, big, world], the values become [5, "hello big world"].
		/// </summary>
		private static bool TryExecuteOn(string InCommand, List<string> InParamsList, object InObject, ref bool InOutCommandFound)
		{
			List<MethodInfo> methods;
			// The lookup uses the object's exact runtime type, so that type must have been
			// registered.
			if (!ExecMethodDict.TryGetValue(InObject.GetType(), out methods))
			{
				return false;
			}
			foreach (MethodInfo methodInfo in methods)
			{
				if (string.Compare(InCommand, methodInfo.Name, true) == 0)
				{
					InOutCommandFound = true;
					ParameterInfo[] parameters = methodInfo.GetParameters();
					if (parameters.Length == 0)
					{
						if (InParamsList.Count == 0 && (bool)methodInfo.Invoke(InObject, null))
						{
							return true;
						}
					}
					else if (parameters.Length <= InParamsList.Count)
					{
						List<string> values = new List<string>(InParamsList);
						if (parameters[parameters.Length - 1].ParameterType == typeof(string))
						{
							int extraCount = values.Count - parameters.Length;
							for (int i = 0; i < extraCount; i++)
							{
								int lastIndex = values.Count - extraCount - 1;
								values[lastIndex] = values[lastIndex] + " " + values[values.Count - extraCount + i];
							}
							values.RemoveRange(values.Count - extraCount, extraCount);
						}
						// Quotes are stripped only when there is more than one value, so a lone
						// value keeps its quotes.
						if (values.Count > 1)
						{
							string quote = '"'.ToString();
							for (int j = 0; j < values.Count; j++)
							{
								values[j] = values[j].Replace(quote, string.Empty);
							}
						}
						object[] arguments = new object[parameters.Length];
						int index = 0;
						// Conversion stops at the first failure, which leaves index short of the
						// length so the method is not called.
						while (index < arguments.Length)
						{
							if (parameters[index].ParameterType == typeof(string))
							{
								arguments[index] = values[index];
							}
							if (!parameters[index].ParameterType.TryConvert(values[index], out arguments[index]))
							{
								break;
							}
							index++;
						}
						// A method that returns false lets the loop try other methods of the same
						// name.
						if (index == arguments.Length && (bool)methodInfo.Invoke(InObject, arguments))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private const char SPACE = ' ';
		private const char QUOTE = '"';
		/// <summary>
		/// Null until RegisterAssembly runs; Execute throws if it is still null.
		/// </summary>
		private static Dictionary<Type, List<MethodInfo>> ExecMethodDict;
	}
}
