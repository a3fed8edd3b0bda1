using UnityEngine;

/// <summary>
/// The world map scene's objects that BAM lays the downloaded area maps into; set in the scene.
/// </summary>
public class MapHandle : MonoBehaviour
{
    public GameObject firstStockArea;
    public GameObject lastStockArea;
    public GameObject backgroundContainers;
    public GameObject uiBackground;
}
