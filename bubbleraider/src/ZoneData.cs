using UnityEngine;

/// <summary>
/// A zone's description, loaded from the level's bundle as "zone_" + the zone number.
/// </summary>
public class ZoneData : ScriptableObject
{
}
