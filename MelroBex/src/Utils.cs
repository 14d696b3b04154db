/*
 * Helpers for URL query strings: ParseQueryString decodes a query that starts with '?' into a
 * dictionary, and GetOrDefault reads an int from it.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MelroBex
{
	public class Utils
	{
		public static Dictionary<string, string> ParseQueryString(string query)
		{
			var dic = new Dictionary<string, string>();
			// Without a leading '?' the result is empty. "?a=1&b&a=x%3Dy&=z" gives a="x=y" (the
			// later key wins) and b="", and skips the empty key.
			if (query.StartsWith("?"))
			{
				query = query.Substring(1);
				foreach (var arg in query.Split('&'))
				{
					string[] keyval = arg.Split(new char[] { '=' }, 2);
					if (keyval[0].Length > 0)
					{
						dic[WebUtility.UrlDecode(keyval[0])] = keyval.Length == 2 ?
							WebUtility.UrlDecode(keyval[1]) : "";
					}
				}
			}
			return dic;
		}
		public static int GetOrDefault(Dictionary<string, string> d, string key, int defaultValue)
		{
			// A missing key or a value that is not an integer gives defaultValue.
			if (d.TryGetValue(key, out string value) && Int32.TryParse(value, out int number))
				return number;
			return defaultValue;
		}
	}
}
