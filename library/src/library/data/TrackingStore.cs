/*
 * Keeps named integer counters in a static map that load fills from saved data and save copies
 * back out; booleans are stored as 0 or 1. Reads before load or reset return 0. Purchase writes
 * made before the map exists are buffered and merged in by restorePurchaseData, which must run
 * after load.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using library.render;

namespace library.data
{
	public class TrackingStore
	{
		static Dictionary<String, int> tracking;
		static Dictionary<String, int> purchasedData = new Dictionary<String, int>();
		
		public static bool loaded = false;
		
		/// <summary>
		/// Throws so that the class is used only through its static members.
		/// </summary>
		public TrackingStore()
		{
			throw new System.InvalidOperationException("Tracking store is a static class");
		}
		
		
		public static bool getBoolean(String name)
		{
			int val = getCounter(name);
			
			return (val != 0);
		}
		
		static bool hasTracking(String key)
		{
			return tracking.ContainsKey(key);
		}
		
		public static int getCounter(String name, int defaultVal = 0, bool storeDefault = false)
		{
			if (!loaded)
			{
				Debug.Log("cannot read values from trackingstore before it has been loaded");
				return 0;
			}
			
			if (!hasTracking(name))
			{
				// The default is stored only when it is non-zero and storeDefault is set;
				// otherwise it is just returned.
				if ((defaultVal != 0) && storeDefault)
					setCounter(name, defaultVal);
				
				return defaultVal;
			}
			
			return tracking[name];
		}
		
		public static int setCounter(String name, int val, bool isPurchase = false)
		{
			// Before load, purchase values are kept in purchasedData and other writes are dropped,
			// though the value is still returned.
			if (tracking == null)
			{
				if (!loaded && isPurchase)
				{
					Debug.Log("RESTORE PURCHASE:  " + name);
					purchasedData[name] = val;
				}
				return val;
			}
			 
			tracking[name] = val;
						
			return val;
		}
		
		public static int incrementCounter(String name, int val = 1, bool isPurchase = false)
		{
			int oldVal = getCounter(name);
			
			return setCounter(name, (oldVal + val), isPurchase);
		}
		
		public static void setBool(String name, bool val, bool isPurchase = false)
		{
			int intVal = 0;
			if (val)
				intVal = 1;
			
			setCounter(name, intVal, isPurchase);
		}
		
		public static bool getBool(String name)
		{
			int intVal = getCounter(name);
			
			return (intVal != 0);
		}
		
		public static void load(Dictionary<String, System.Object> data)
		{
			reset();
			
			if (data == null)
				return;
			
			foreach (KeyValuePair<String, System.Object> kvPair in data)
			{
				// Each value is parsed from its text, so a boxed long 5 or the string "5" both
				// load as 5, while "1.5" throws FormatException.
				tracking[kvPair.Key] = int.Parse(kvPair.Value.ToString());
			}
		}
		
		public static void restorePurchaseData()
		{
			if ((purchasedData == null) || (purchasedData.Count <= 0))
				return;
			
			Debug.Log("### PURCHASE DATA:");
			foreach (KeyValuePair<String, int> kvPair in purchasedData)
			{
				// Buffered purchases overwrite any loaded value of the same name; the buffer is
				// then emptied, so a second call changes nothing.
				tracking[kvPair.Key] = kvPair.Value;
				Debug.Log("### PURCHASE:  " + kvPair.Key);
				Debug.Log("### Value:" + tracking[kvPair.Key]);
			}
			
			purchasedData = new Dictionary<String, int>();
		}
		
		public static Dictionary<String, System.Object> save(bool modified)
		{
			Dictionary<String, System.Object> data = new Dictionary<String, System.Object>();
			
			if (tracking == null)
			{
				Debug.Log("Missing Tracking Store");
				return data;
			}
			
			foreach (KeyValuePair<String, int> kvPair in tracking)
			{
				data[kvPair.Key] = kvPair.Value;
			}
			
			return data;
		}
		
		public static void reset()
		{
			tracking = new Dictionary<String, int>();
			loaded = true;
		}
	}
}
