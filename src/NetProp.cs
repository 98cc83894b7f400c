/*
 * Drives one networked prop that players can carry. Apply takes host state: who holds it, where it
 * rests, whether it is open, and how many seconds until it goes home, which triggers one warning
 * flash. While held, Update places it in front of its carrier by the carrier's facing and sorts it
 * against the carrier; otherwise it sits at its rest position and sorts against the nearest
 * player. Solid colliders are off while held, and players standing inside it when it is dropped
 * pass through until they step out. The static helpers give carry and drop positions for a point
 * and direction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class NetProp : MonoBehaviour
{
    /// <summary>
    /// Units in front of the carrier.
    /// </summary>
    public const float HoldForward = 0.5f;
    private const float Ppu = 32f;
    /// <summary>
    /// Pixel drops are divided by Ppu; the side drop is 6/32 = 0.1875 units.
    /// </summary>
    private const float HoldDropPixelsSide = 6f;
    private const float HoldDropPixelsDown = 4f;
    private const float HoldDropPixelsUp = 13f;
    public const float HoldLift = 0f;

    public const float DropDistance = 0.8f;
    /// <summary>
    /// 22/32 = 0.6875 units below the drop point.
    /// </summary>
    private const float DropBelowPixels = 22f;

    private const int OrderInFront = 5;
    private const int OrderBehind = 3;

    /// <summary>
    /// homeIn is an int, so the flash starts at 1 or 0 seconds left; 2 does not trigger it.
    /// </summary>
    private const float WarnSeconds = 1.6f;
    private const int WarnFlashes = 7;

    public string id;
    public bool open;
    public string type = "";
    /// <summary>
    /// Empty means nobody holds it.
    /// </summary>
    public string heldBy = "";
    public bool carryable = true;

    private Collider2D grabZone;
    private Vector2 restPos;
    private SortingGroup sorting;
    private Collider2D[] solids;
    private SpriteFlash flash;
    private bool warned;
    private bool wasHeld;
    private float inZoneAt = -1f;
    /// <summary>
    /// Player colliders currently ignoring the solids after a drop.
    /// </summary>
    private readonly List<Collider2D> phasing = new List<Collider2D>();

    public bool Held { get { return !string.IsNullOrEmpty(heldBy); } }

    public bool HeldByMe { get { return heldBy == Globals.uid; } }

    public Collider2D SolidCollider
    {
        get
        {
            if (solids == null || solids.Length == 0) return null;
            return solids[0];
        }
    }

    public Collider2D GrabZone
    {
        // Falls back to the first solid collider when the prop has no trigger.
        get { return grabZone != null ? grabZone : SolidCollider; }
    }

    public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other == null || other.isTrigger || other.GetComponentInParent<Movement>() == null) return;
        inZoneAt = Time.time;
    }

    private void Awake()
    {
        sorting = GetComponent<SortingGroup>();
        if (sorting == null) sorting = gameObject.AddComponent<SortingGroup>();

        List<Collider2D> found = new List<Collider2D>();
        // Inactive children are included; the first trigger found becomes the grab zone and every
        // non-trigger is a solid.
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true))
        {
            if (c == null) continue;
            if (c.isTrigger)
            {
                if (grabZone == null) grabZone = c;
            }
            else
            {
                found.Add(c);
            }
        }
        solids = found.ToArray();

        Rigidbody2D r = GetComponent<Rigidbody2D>();
        if (r == null) r = gameObject.AddComponent<Rigidbody2D>();
        r.bodyType = RigidbodyType2D.Kinematic;
        r.sleepMode = RigidbodySleepMode2D.NeverSleep;

        if (GetComponent<GreyWhenDead>() == null) gameObject.AddComponent<GreyWhenDead>();
    }

    public void Apply(NetPropState s)
    {
        id = s.id;
        // A prop that is not carryable is never held; a null holder becomes empty.
        heldBy = carryable && s.heldBy != null ? s.heldBy : "";
        restPos = new Vector2(s.x, s.y);
        open = s.open == 1;
        Warn(s.homeIn);
    }

    private void Warn(int homeIn)
    {
        // A negative value resets the flag, so each countdown warns once.
        if (homeIn < 0)
        {
            warned = false;
            return;
        }
        if (warned || homeIn > WarnSeconds) return;
        warned = true;
        if (flash == null)
        {
            flash = GetComponent<SpriteFlash>();
            if (flash == null) flash = gameObject.AddComponent<SpriteFlash>();
        }
        flash.Play(WarnSeconds, WarnFlashes);
    }

    private void Update()
    {
        if (!carryable)
        {
            transform.position = new Vector3(restPos.x, restPos.y, 0f);
            SortAgainstPlayer();
            return;
        }

        // If the carrier cannot be found, the prop rests at restPos as if unheld.
        Transform carrier = Held ? CarrierTransform(heldBy) : null;
        if (carrier != null)
        {
            string dir = CarrierFacing(heldBy);
            transform.position = Carried(carrier.position, dir);
            // Order 4 is the default when the carrier has no SortingGroup; facing up draws the
            // prop behind the carrier, any other facing in front.
            int order = 4;
            SortingGroup group = carrier.GetComponent<SortingGroup>();
            if (group != null) order = group.sortingOrder;
            sorting.sortingOrder = dir == "up" ? order - 1 : order + 1;
        }
        else
        {
            transform.position = new Vector3(restPos.x, restPos.y, 0f);
            SortAgainstPlayer();
        }

        // Solids are off while held so they do not block the carrier.
        foreach (Collider2D solid in solids)
            if (solid != null) solid.enabled = !Held;

        // Runs on the frame the prop goes from held to unheld, after the solids are re-enabled
        // above.
        if (wasHeld && !Held) PhaseThroughAnyoneInside();
        wasHeld = Held;
        ReSolidifyWhoeverStepped();
    }

    private void SortAgainstPlayer()
    {
        Transform player = NetSync.instance != null ? NetSync.instance.ClosestPlayerTo(transform.position) : null;
        // In front at 5 when below the closest player, otherwise 3.
        sorting.sortingOrder = player != null && transform.position.y < player.position.y ? OrderInFront : OrderBehind;
    }

    private void PhaseThroughAnyoneInside()
    {
        // Pushes this frame's new position into physics before the overlap query.
        Physics2D.SyncTransforms();
        foreach (Collider2D solid in solids)
        {
            if (solid == null || !solid.enabled) continue;
            foreach (Collider2D other in Physics2D.OverlapBoxAll(solid.bounds.center, solid.bounds.size, 0f))
            {
                if (other == null || !NetEnemy.IsPlayerCollider(other) || phasing.Contains(other)) continue;
                Physics2D.IgnoreCollision(solid, other, true);
                phasing.Add(other);
            }
        }
    }

    private void ReSolidifyWhoeverStepped()
    {
        // Iterates backwards so RemoveAt skips nothing.
        for (int i = phasing.Count - 1; i >= 0; i--)
        {
            Collider2D other = phasing[i];
            if (other == null)
            {
                phasing.RemoveAt(i);
                continue;
            }

            bool inside = false;
            foreach (Collider2D solid in solids)
            {
                if (solid == null) continue;
                if (solid.Distance(other).isOverlapped)
                {
                    inside = true;
                    break;
                }
            }
            // Stays phasing while still overlapping any solid.
            if (inside) continue;

            foreach (Collider2D solid in solids)
                if (solid != null) Physics2D.IgnoreCollision(solid, other, false);
            phasing.RemoveAt(i);
        }
    }

    public static Vector2 Carried(Vector2 at, string dir)
    {
        float drop = HoldDropPixelsSide;
        if (dir == "up") drop = HoldDropPixelsUp;
        else if (dir == "down") drop = HoldDropPixelsDown;
        // At (0,0) facing "up": (0,0.5) plus up times (0 - 13/32) gives (0, 0.09375); facing
        // "right" gives (0.5, -0.1875).
        return at + Facing(dir) * HoldForward + Vector2.up * (HoldLift - drop / Ppu);
    }

    public static Vector2 DropPoint(Vector2 at, string dir)
    {
        // At (0,0) facing "down": (0,-0.8) minus (0,0.6875) gives (0,-1.4875).
        return at + Facing(dir) * DropDistance - Vector2.up * (DropBelowPixels / Ppu);
    }

    public static Vector2 Facing(string dir)
    {
        if (dir == "up") return Vector2.up;
        if (dir == "down") return Vector2.down;
        if (dir == "left") return Vector2.left;
        // Any other string, null included, maps to right.
        return Vector2.right;
    }

    public static Transform CarrierTransform(string uid)
    {
        if (uid == Globals.uid)
        {
            GameObject player = GameObject.Find("/Player");
            return player != null ? player.transform : null;
        }
        // Other players are resolved through NetSync; null when there is none.
        return NetSync.instance != null ? NetSync.instance.RemoteTransform(uid) : null;
    }

    public static string CarrierFacing(string uid)
    {
        if (uid == Globals.uid) return Movement.player_anim_direction;
        // "down" when there is no NetSync.
        return NetSync.instance != null ? NetSync.instance.RemoteFacing(uid) : "down";
    }
}
