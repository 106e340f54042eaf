/*
 * Reports whether a string, or the first string in a list, contains a space or tab after its first
 * character. It returns true with that string, or false with an empty string.
 */
using System;
using System.Collections.Generic;
namespace IDE
{
	public class util
	{
		public static Tuple<bool, string> HasSpace(List<string> lstString)
		{
			for (int i = 0; i < lstString.Count; i++)
			{
				if (lstString[i].IndexOfAny(new char[]
				{
					' ',
					'\t'
				}) > 0)
				{
					return new Tuple<bool, string>(true, lstString[i]);
				}
			}
			return new Tuple<bool, string>(false, "");
		}
		public static Tuple<bool, string> HasSpace(string text)
		{
			if (text.IndexOfAny(new char[]
			{
				' ',
				'\t'
			}) > 0)
			{
				return new Tuple<bool, string>(true, text);
			}
			return new Tuple<bool, string>(false, "");
		}
	}
}
