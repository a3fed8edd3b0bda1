/*
 * A generic dictionary subclass adding only a parameterless constructor.
 */
using System.Collections.Generic;

public class CustomDictionary<TKey, TValue>  : Dictionary<TKey, TValue> 
{
	public CustomDictionary() {}
}
