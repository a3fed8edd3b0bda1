/*
 * Builds a static table of A/B tests from parsed JSON and answers per-test value lookups, so init
 * must run before any query. For each test, init decides activity from account creation time, a
 * device-hash group and exclusion rules, and picks a segment index. Getters take the list under a
 * data field and return its entry at that segment, converted to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using library.sys;

namespace library.data
{
	public class TestHandler
	{
		/// <summary>
		/// segment indexes every data list; segments is the length of the longest one.
		/// </summary>
		class Test
		{
			public String name;
			public String description;
			
			public int control;
			public bool active;

			public int segment;
			public int segments;
			
			public Dictionary<String, object> data;
			public Dictionary<String, object> triggers;
			public Dictionary<String, object> tracking;
		}
		
		static Dictionary<String, Test> tests;
		
		public TestHandler()
		{
		}
		
		/// <summary>
		/// Replaces any earlier table. Each entry must be a dictionary with "description" and
		/// "control"; a missing key or wrong type throws and ends the whole load.
		/// </summary>
		public static void init(int accountCreated, Dictionary<String, System.Object> data)
		{
			tests = new Dictionary<String, Test>();
			
			foreach (String testName in data.Keys)
			{
				Test newTest = new Test();
				newTest.name = testName;
				
				System.Object o = data[testName];
				Dictionary<String, System.Object> testData = (Dictionary<String, System.Object>) o;
				newTest.description = (String) testData["description"];
				newTest.control = Convert.ToInt32(testData["control"]);
				
				// Without an override the player gets the control index.
				newTest.segment = newTest.control;
				
				bool isActive = true;
				
				if (testData.ContainsKey("active"))
					isActive = (bool) testData["active"];
				
				// Creation times before "after" or after "before" make the test inactive; a time
				// equal to a bound stays active.
				if ((isActive) && (testData.ContainsKey("after")))
				{
					
					String time = (String) testData["after"];
					int unixTime = getUnixTime(time);
					
					if (accountCreated < unixTime)
						isActive = false;
				} 
				
				if ((isActive) && (testData.ContainsKey("before")))
				{

					String time = (String) testData["before"];
					int unixTime = getUnixTime(time);
					
					if (unixTime < accountCreated)
						isActive = false;
				}

				// Active only if the player's group digit, 0 to 9, is listed; with groups [2,5]
				// group 5 passes.
				if ((isActive) && (testData.ContainsKey("groups")))
				{
					int pGroup = getPlayerGroup();
					
					List<System.Object> groups = (List<System.Object>) testData["groups"];
					
					bool inGroup = false;
					for (int i = 0; i < groups.Count; i++)
					{
						if (Convert.ToInt32(groups[i]) == pGroup)
						{
							inGroup = true;
							break;
						}
					}
					
					if (!inGroup)
						isActive = false;
				}
				
				if (testData.ContainsKey("segment"))
					newTest.segment = Convert.ToInt32(testData["segment"]);
				
				if (testData.ContainsKey("exclude"))
				{
					int excludeTime = 0;
					
					String excludeData = (String) testData["exclude"];
					if (excludeData.Equals("auto"))
						excludeTime = getUnixTime((String) testData["after"]);
					else
						excludeTime = getUnixTime((String) testData["exclude"]);
					
					// Earlier accounts are forced back to control and marked inactive, overriding
					// any segment value set above.
					if (accountCreated < excludeTime)
					{
						newTest.segment = newTest.control;
						isActive = false;
					}
				}
				
				newTest.active = isActive;
				
				if (testData.ContainsKey("data"))
				{
					Dictionary<String, System.Object> testConfig = (Dictionary<String, System.Object>) testData["data"];
			
					int segments = 0;
					
					// For {"price":[1,2,3],"name":"x"} segments is 3; non-list values are ignored.
					foreach (KeyValuePair<String, System.Object> kvPair in testConfig)
					{
						if ((kvPair.Value != null) && (kvPair.Value is List<System.Object>))
						{
							if (segments < ((List<System.Object>) kvPair.Value).Count)
								segments = ((List<System.Object>) kvPair.Value).Count;
						}
					}
					
					newTest.data = testConfig;
					newTest.segments = segments;
				}
				
				if (testData.ContainsKey("tracking"))
				{
					newTest.tracking = (Dictionary<String, object>) testData["tracking"];
				}

				if (testData.ContainsKey("trigger"))
				{
					newTest.triggers = (Dictionary<String, object>) testData["trigger"];
				}
				
				// Only tests with no platform or platform "mobile" are stored; the others are
				// absent to testPresent.
				bool onPlatform = true;
				if (testData.ContainsKey("platform"))
				{
					String testPlatform = (String) testData["platform"];
					if (!(testPlatform.Equals("mobile")))
						onPlatform = false; 
				}
				
				if (onPlatform)
					tests.Add(testName, newTest);
			}
		}
		
		static int getUnixTime(String time)
		{
			DateTime finish;
			// Returns whole seconds since the Unix epoch, so the day after it gives 86400; an
			// unparseable string gives 0.
			if (DateTime.TryParseExact(time, new String[] {"yyyy-MM-dd HH:mm", "yyyy-MM-dd"}, new CultureInfo("en-US"), DateTimeStyles.None, out finish))
			{
	        	DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, finish.Kind);
	        	long unixTime = Convert.ToInt64((finish - start).TotalSeconds);
	        	
	        	return ((int) unixTime);
			}
			
			return 0;
		}
	
		static int getPlayerGroup()
		{
			String deviceId = SystemParameters.getDeviceId();
			
			ulong hash = CalculateHash(deviceId);
			
			return (int) (hash % 10);
		}
		
		/// <summary>
		/// Adds each character code, then multiplies by a fixed factor; ulong arithmetic wraps
		/// modulo 2^64 in the default unchecked context, so the same id always yields the same
		/// group.
		/// </summary>
		static ulong CalculateHash(string read) 
		{
		    ulong hashedValue = 3074457345618258791ul;
		    
		    for (int i=0; i<read.Length; i++) 
		    {
		        hashedValue += read[i];
		        hashedValue *= 3074457345618258799ul;
		    }
		    return hashedValue;
		}		
		
		/// <summary>
		/// Throws NullReferenceException until init has created the table.
		/// </summary>
		public static bool testPresent(String testName)
		{
			return tests.ContainsKey(testName);
		}
		
		public static bool hasField(String testName, String field)
		{
			if (!testPresent(testName))
				return false;
			
			Test test = tests[testName];
			
			if (test.data == null)
				return false;
			
			return test.data.ContainsKey(field);
		}
		
		/// <summary>
		/// The field must hold a list with an entry at the segment index, or the cast or index
		/// throws; with segment 1 and [5,10] the result is 10. The active flag is not consulted.
		/// </summary>
		public static System.Object getObject(String testName, String field)
		{
			if (hasField(testName, field))
			{
				Test test = tests[testName];
				
				List<System.Object> list = (List<System.Object>) test.data[field];
				
				if (list == null)
					return null;
				
				return list[test.segment];
			}
			
			return null;
		}
		
		public static List<System.Object> getList(String testName, String field)
		{
			if (hasField(testName, field))
			{
				System.Object o = getObject(testName, field);
				
				return (List<System.Object>) o;
			}
			
			return null;
		}
		
		public static int getInt(String testName, String field)
		{
			if (hasField(testName, field))
			{
				System.Object o = getObject(testName, field);
				
				return Convert.ToInt32(o);
			}
			
			return 0;
		}
		
		public static bool getBoolean(String testName, String field)
		{
			if (hasField(testName, field))
			{
				System.Object o = getObject(testName, field);
				
				return Convert.ToBoolean(o);
			}
			
			return false;
		}
		
		/// <summary>
		/// A missing field gives null, but a null list entry gives an empty string from
		/// Convert.ToString.
		/// </summary>
		public static String getString(String testName, String field)
		{
			if (hasField(testName, field))
			{
				System.Object o = getObject(testName, field);
				
				return Convert.ToString(o);
			}
			
			return null;
		}
		
		public static Array getArray(String testName, String field)
		{
			if (hasField(testName, field))
			{
				System.Object o = getObject(testName, field);
				
				return ((List<System.Object>) o)?.ToArray();
			}
			
			return null;
		}
		
		public static void onEvent(String category, String action, String label, double value)
		{
		}
	}
}
