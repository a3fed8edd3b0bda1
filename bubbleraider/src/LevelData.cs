using UnityEngine;

/// <summary>
/// One level's description, loaded from the level's bundle as "level_" + levelId.
/// </summary>
public class LevelData : ScriptableObject
{
    public int levelId;
}
