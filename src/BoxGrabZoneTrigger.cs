using UnityEngine;

/// <summary>
/// Passes contacts with the grab zone's trigger on to its owner.
/// </summary>
public class BoxGrabZoneTrigger : MonoBehaviour
{
    public BoxGrabZone owner;

    /// <summary>
    /// Fires on each physics step while something stays in the zone, keeping the owner's touch time
    /// fresh.
    /// </summary>
    void OnTriggerStay2D (Collider2D other)
    {
        if (owner != null)
        {
            owner.Touched(other);
        }
    }
}
