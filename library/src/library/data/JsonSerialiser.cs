/*
 * Converts between JSON text, or its UTF-8 bytes, and string-keyed dictionaries using MiniJSON;
 * the byte methods only add UTF-8 encoding around the string ones.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

namespace library.data
{
	public class JsonSerialiser
	{
		public JsonSerialiser ()
		{
		}
		
		public Dictionary<String, System.Object> deserialiseBytes(byte[] data)
		{
			String json = Encoding.UTF8.GetString(data);
			return deserialise(json);
		}
		
		public Dictionary<String, System.Object> deserialise(String json)
		{
			// The as cast gives null when the top-level JSON is not an object, for example
			// "[1,2]".
			Dictionary<String, System.Object> result = Json.Deserialize(json) as Dictionary<String, System.Object>;
			
			return result;
		}
		
		public String serialise(Dictionary<String, System.Object> data)
		{
			return Json.Serialize(data);
		}
		
		public byte[] serialiseToBytes(Dictionary<String, System.Object> data)
		{
			String json = serialise(data);
			byte[] result = Encoding.UTF8.GetBytes(json);
			
			return result;
		}
	}
}
