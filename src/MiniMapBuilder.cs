using UnityEngine;

/// <summary>
/// The minimap, drawn by its own camera.
/// </summary>
public class MiniMapBuilder : MonoBehaviour
{
    public static MiniMapBuilder instance;
    public Camera MapCamera;

    void Awake()
    {
        instance = this;
    }
}
