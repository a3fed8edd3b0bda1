/*
 * ScriptableObject asset pairing an area number with its zone numbers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaData : ScriptableObject
{
    public int areaId;
    public List<int> zones;
}
