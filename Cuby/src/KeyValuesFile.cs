/*
 * Reads a text file of "key: value" lines into a map from each upper-cased key to every value
 * given for it, in file order, so repeated keys add up. Parse returns null for a missing file and
 * throws FormatException for a line with no colon, key or value. Empty lines are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cuby
{
	public class KeyValuesFile
	{
		public Dictionary<string, List<string>> Pairs;
		public static KeyValuesFile Parse(string InFileName)
		{
			if (InFileName == null)
			{
				throw new ArgumentNullException("InFileName");
			}
			if (!File.Exists(InFileName))
			{
				return null;
			}
			Dictionary<string, List<string>> pairs = new Dictionary<string, List<string>>();
			using (FileStream fileStream = new FileStream(InFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (StreamReader streamReader = new StreamReader(fileStream))
				{
					string line;
					while ((line = streamReader.ReadLine()) != null)
					{
						if (line.Length > 0)
						{
							int colonIndex = line.IndexOf(":");
							if (colonIndex == -1)
							{
								throw new FormatException("ColonIndex");
							}
							// Only the whitespace next to the colon is trimmed: "Name : Bob "
							// gives the key NAME and the value "Bob ".
							string key = line.Substring(0, colonIndex).TrimEnd().ToUpper();
							string value = line.Substring(colonIndex + 1).TrimStart();
							if (string.IsNullOrEmpty(key))
							{
								throw new FormatException("Key");
							}
							if (string.IsNullOrEmpty(value))
							{
								throw new FormatException("Value");
							}
							List<string> values;
							if (pairs.TryGetValue(key, out values))
							{
								values.Add(value);
							}
							else
							{
								pairs.Add(key, new List<string>
								{
									value
								});
							}
						}
					}
				}
			}
			return new KeyValuesFile(pairs);
		}

		public KeyValuesFile(Dictionary<string, List<string>> InPairs)
		{
			Pairs = InPairs;
		}
	}
}
