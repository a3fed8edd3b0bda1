using System;
using System.Collections.Generic;

/// <summary>
/// Typed reads from the maps that JSON parsing gives.
/// </summary>
public static class DicHelper
{
	/// <summary>
	/// A number or numeric text under the key; the default when the key is absent.
	/// </summary>
	public static int getInt(Dictionary<string, object> dict, string key, int defaultVal)
	{
		if (dict == null || !dict.ContainsKey(key) || dict[key] == null)
			return defaultVal;
		
		return Convert.ToInt32(dict[key]);
	}
	
	public static string getString(this Dictionary<string, object> dict, string key)
	{
		if (!dict.ContainsKey(key))
			return null;
		
		return Convert.ToString(dict[key]);
	}
	
	/// <summary>
	/// The maps in the list under the key; null when the key is absent or holds no list.
	/// </summary>
	public static List<Dictionary<string, object>> getDictionaryListWithObject(this Dictionary<string, object> dict, string key)
	{
		if (!dict.ContainsKey(key) || !(dict[key] is List<object>))
			return null;
		
		List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
		foreach (object item in (List<object>)dict[key])
		{
			result.Add((Dictionary<string, object>)item);
		}
		return result;
	}
}
