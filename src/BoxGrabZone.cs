using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grab zone around a remote player, open only while that player is
/// boxed. The local player standing in it may pick them up.
/// </summary>
public class BoxGrabZone : MonoBehaviour
{
    public const float Reach = 0.9f;
    /// <summary>
    /// A touch counts for 0.2 s after the last trigger stay. This covers frames that have no
    /// physics step.
    /// </summary>
    const float Freshness = 0.2f;

    public static readonly List<BoxGrabZone> All = new List<BoxGrabZone>();

    public string Uid = "";
    public string HeldBy = "";
    public bool Boxed;

    CircleCollider2D zone;
    /// <summary>
    /// Starts far in the past, so PlayerInZone is false until the first touch.
    /// </summary>
    float touchedAt = -10f;

    public bool Grabbable => Boxed && string.IsNullOrEmpty(HeldBy);

    /// Whether the local player touched the zone a moment ago.
    public bool PlayerInZone => Time.time - touchedAt < Freshness;

    /// <summary>The body's middle, from its solid colliders.</summary>
    public Vector2 Centre
    {
        get
        {
            var colliders = GetComponents<Collider2D>();
            var bounds = new Bounds();
            var any = false;

            foreach (var col in colliders)
            {
                if (col == null || col.isTrigger)
                {
                    continue;
                }

                if (!any)
                {
                    // The first collider's bounds are taken as they are. new Bounds() sits at the
                    // origin, and growing it would pull the centre toward (0, 0).
                    bounds = col.bounds;
                    any = true;
                }
                else
                {
                    bounds.Encapsulate(col.bounds);
                }
            }

            return any ? (Vector2)bounds.center : (Vector2)transform.position;
        }
    }

    /// <summary>
    /// Copies the server's state of a player onto their remote avatar,
    /// adding the zone the first time.
    /// </summary>
    public static void Feed (RemotePlayerV2 remote, NetPlayer p)
    {
        if (remote == null)
        {
            return;
        }

        var grab = remote.GetComponent<BoxGrabZone>();
        if (grab == null)
        {
            grab = remote.gameObject.AddComponent<BoxGrabZone>();
        }

        grab.Uid = p.uid;
        grab.Boxed = p.boxed == 1;
        grab.HeldBy = p.heldBy == null ? "" : p.heldBy;

        if (grab.zone != null)
        {
            // zone stays null until Awake runs. The next Feed then applies Boxed.
            grab.zone.enabled = grab.Boxed;
        }
    }

    void Awake ()
    {
        All.Add(this);

        var child = new GameObject("BoxGrabZone");
        child.transform.SetParent(transform, false);

        zone = child.AddComponent<CircleCollider2D>();
        zone.isTrigger = true;
        zone.radius = Reach;
        zone.enabled = false;

        child.AddComponent<BoxGrabZoneTrigger>().owner = this;
    }

    void OnDestroy ()
    {
        All.Remove(this);
    }

    public void Touched (Collider2D other)
    {
        // Only solid bodies count, not other zones or triggers.
        if (other.isTrigger)
        {
            return;
        }

        // Only a body with Movement above it refreshes the touch.
        if (other.GetComponentInParent<Movement>() == null)
        {
            return;
        }

        touchedAt = Time.time;
    }
}
