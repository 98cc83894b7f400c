using UnityEngine;

/// <summary>
/// Dropped by hand in a map: whether the map is a safe zone (no PvP hits, slow regeneration, the
/// PvP switch may be flipped there) and, optionally, the part of the map the camera may show.
/// </summary>
public class MapConfig : MonoBehaviour
{
    /// <summary>The config of the map now loaded, or null when the map has none.</summary>
    public static MapConfig Current;

    public bool safeZone;

    [Tooltip("Keeps the camera inside Camera Min / Camera Max instead of the whole floor.")]
    public bool limitCamera;
    public Vector2 cameraMin;
    public Vector2 cameraMax;

    void OnEnable() { Current = this; }

    void OnDisable()
    {
        // Only the config still current clears it, so the next map's is not wiped behind it.
        if (Current == this) Current = null;
    }

    /// <summary>The area the camera may show: the floor's bounds, narrowed to the set area.</summary>
    public Bounds CameraArea(Bounds floor)
    {
        if (!limitCamera) return floor;
        Vector3 min = Vector3.Max(floor.min, new Vector3(cameraMin.x, cameraMin.y, floor.min.z));
        Vector3 max = Vector3.Min(floor.max, new Vector3(cameraMax.x, cameraMax.y, floor.max.z));
        Bounds area = new Bounds();
        area.SetMinMax(min, max);
        return area;
    }
}
