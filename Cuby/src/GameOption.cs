/*
 * Parses travel text into key/value options. Sections are split on '?', each must split on '='
 * into exactly two parts, and the value splits on ',' into Values. Example:
 * "Map=castle?Mutators=A,B?x" gives Map [castle] and Mutators [A, B]; sections like "x" or "a=b=c"
 * are dropped. GetValuesText rejoins Values with commas.
 */
using System;
using System.Collections.Generic;

namespace Cuby
{
	public class GameOption
	{
		public const char OPTION_SEPARATOR = '?';
		public const char PAIR_SEPARATOR = '=';
		public const char VALUE_SEPARATOR = ',';

		public string Key { get; private set; }
		public string[] Values { get; private set; }

		public static List<GameOption> ListFromText(string InText)
		{
			var tempSections = InText.Split(OPTION_SEPARATOR);
			var tempList = new List<GameOption>();
			foreach (var tempSection in tempSections)
			{
				var tempPair = tempSection.Split(PAIR_SEPARATOR);
				if (tempPair.Length == 2)
				{
					tempList.Add(new GameOption(tempPair[0], tempPair[1]));
				}
			}
			return tempList;
		}

		public GameOption(string InKey, string InValues)
		{
			if (InKey == null)
			{
				throw new ArgumentNullException(nameof(InKey));
			}
			if (InValues == null)
			{
				throw new ArgumentNullException(nameof(InValues));
			}
			Key = InKey;
			Values = InValues.Split(VALUE_SEPARATOR);
		}
		public string GetValuesText()
		{
			if (Values.Length == 0)
			{
				return string.Empty;
			}
			var tempText = Values[0];
			for (var i = 1; i < Values.Length; i++)
			{
				tempText += $"{VALUE_SEPARATOR}{Values[i]}";
			}
			return tempText;
		}
	}
}
