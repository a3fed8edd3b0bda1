/*
 * Holds process-wide settings in two static maps, one of strings and one of string arrays, and
 * answers device, network and build questions from Unity. A value stored with setProperty is seen
 * by every later getProperty call, including the game id lookup.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace library.data
{
	public class SystemParameters
	{
		private static Dictionary<String, String> properties = new Dictionary<String, String>();
		private static Dictionary<String, String[]> propertieArrays = new Dictionary<String, String[]>();
	
		public static void setProperty(String key, String value)
		{
			if (properties.ContainsKey(key))
				properties[key] = value;
			else
				properties.Add(key, value);
		}
		
		public static void setPropertyArray(String key, String[] value)
		{
			if (propertieArrays.ContainsKey(key))
				propertieArrays[key] = value;
			else
				propertieArrays.Add(key, value);
		}
		
		public static String getSessionId()
		{
			// The session id is "test" followed by the install id, with a fixed fallback when the
			// id is null.
			String installId = getInstallId();
			
			if (installId == null)
				return "test1111";
			
			return "test" + installId;
		}
		
		public static bool isOnline()
		{
			// Only NotReachable counts as offline; carrier data and local network reachability
			// both count as online.
			return !(Application.internetReachability == NetworkReachability.NotReachable);
		}
		
		public static String getInstallId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		public static String getDeviceId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		public static bool isDebug()
		{
			return false;
		}
		
		public static int getPlatformId()
		{
			return 1;
		}
		
		public static int getGameId()
		{
			// Falls back to "0" when unset, giving 0; a stored value that is not an integer makes
			// int.Parse throw FormatException.
			String id = getProperty("game_id", "0");
			
			return int.Parse(id);
		}
		
		public static String getProperty(String key, String defaultVal = null)
		{
			String result = defaultVal;
			
			if (properties.ContainsKey(key))
				result = properties[key];
			
			return result;
		}
		
		public static String[] getPropertyArray(String key)
		{
			String[] result = null;
			
			if (propertieArrays.ContainsKey(key))
				result = propertieArrays[key];
			
			return result;
		}
		
		public static String getBuildInfo(String key)
		{
			try
			{
				// assets/buildinfo and you read at "buildinfo" (without ".txt")
				TextAsset file = Resources.Load("buildinfo") as TextAsset;	
			
				// A missing resource leaves file null; that exception, and an index past the last
				// field, are caught below and give an empty string. For text "a, b ,c" the
				// revision is "b".
				String line = file.text;
				String[] lines = line.Split(',');
				
				//timestamp
				//revision
				//path
				switch (key)
				{
					case "timestamp": return lines[0].Trim();
					case "revision": return lines[1].Trim();
					case "path": return lines[2].Trim();
					default: return String.Empty;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("error: " + e);
				return String.Empty;
			}
		}		
	}
}
