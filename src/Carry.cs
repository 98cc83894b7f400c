using UnityEngine;

/// <summary>
/// Lets a player take up something they are facing and put it down:
/// a loose item or a boxed player. The server decides who ends up
/// holding what.
/// </summary>
public class Carry : MonoBehaviour
{
    public const float SpeedFactor = 0.6f;

    public static string HeldId = "";
    public static bool Holding => !string.IsNullOrEmpty(HeldId);

    /// The uid of the player being carried, if any.
    public static string HeldPlayer = "";
    public static bool HoldingPlayer => !string.IsNullOrEmpty(HeldPlayer);
    public static bool HoldingAnything => Holding || HoldingPlayer;

    public static void SetHeld (string propId)
    {
        HeldId = propId == null ? "" : propId;
    }

    public static void SetHeldPlayer (string uid)
    {
        HeldPlayer = uid == null ? "" : uid;
    }

    /// <returns>True if E was meant for carrying rather than an attack</returns>
    public static bool TryUse ()
    {
        // Returns false, so E is not taken for carrying.
        if (!Globals.alive)
        {
            return false;
        }

        if (CarriedBody.Carried)
        {
            // A carried player cannot take anything up.
            return false;
        }

        // Order matters. A held prop is dropped first. Then a held player either goes through a
        // teleport or is dropped. Only after that is anything new taken up.
        if (Holding)
        {
            Drop();
            return true;
        }

        // A carried player goes through a teleport with his carrier.
        if (HoldingPlayer && Teleport.TryUse())
        {
            return true;
        }

        if (HoldingPlayer)
        {
            DropPlayer();
            return true;
        }

        // An item is taken before a player.
        var prop = Reachable();
        if (prop != null)
        {
            if (NetSync.instance != null)
            {
                // Nothing is marked held here, because the server decides who holds it. Without a
                // connection, E still counts as used and no swing follows.
                NetSync.instance.GrabProp(prop.id);
            }
            return true;
        }

        var boxed = ReachableBoxedPlayer();
        if (boxed != null)
        {
            if (NetSync.instance != null)
            {
                NetSync.instance.GrabPlayer(boxed.Uid);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Put down whatever is carried.
    /// </summary>
    public static void DropNow ()
    {
        if (Holding)
        {
            Drop();
        }

        if (HoldingPlayer)
        {
            DropPlayer();
        }
    }

    static void DropPlayer ()
    {
        if (NetSync.instance != null)
        {
            NetSync.instance.DropPlayer(HeldPlayer);
        }
        // Cleared locally even when there is no connection.
        HeldPlayer = "";
    }

    /// <summary>
    /// The nearest boxed player that nobody holds, whose zone the player
    /// stands in and who is not behind him.
    ///
    /// The distance is to the body's centre.
    /// </summary>
    static BoxGrabZone ReachableBoxedPlayer ()
    {
        var player = GameObject.Find("/Player");
        if (player == null)
        {
            return null;
        }

        var from = Centre(player);
        var look = Look(Movement.player_anim_direction);

        BoxGrabZone best = null;
        var bestDist = float.MaxValue;

        foreach (var zone in BoxGrabZone.All)
        {
            if (zone == null)
            {
                continue;
            }

            // Skips held or unboxed players, and those whose zone was not touched within the last
            // 0.2 s.
            if (!zone.Grabbable || !zone.PlayerInZone)
            {
                continue;
            }

            var there = zone.Centre;

            // Only in front, unless there is no facing at all.
            if (look != Vector2.zero
                && Vector2.Dot(look, there - from) <= 0f)
            {
                // A target exactly to the side is also skipped. Facing right, (1, 0)·(0, 1) = 0.
                continue;
            }

            var dist = Vector2.Distance(from, there);
            if (dist < bestDist)
            {
                bestDist = dist;
                best = zone;
            }
        }

        return best;
    }

    static void Drop ()
    {
        var player = GameObject.Find("/Player");
        // Without a player or a connection, the prop stays held.
        if (player == null || NetSync.instance == null)
        {
            return;
        }

        var at = NetProp.DropPoint(
            (Vector2)player.transform.position,
            Movement.player_anim_direction);

        // Placed from the player's position and facing, not from the prop's.
        NetSync.instance.DropProp(HeldId, at);
        HeldId = "";
    }

    /// <summary>
    /// The nearest prop that is carryable, loose, in the zone and in
    /// front of the player.
    ///
    /// The distance is to the prop's transform.
    /// </summary>
    static NetProp Reachable ()
    {
        var player = GameObject.Find("/Player");
        if (player == null || NetSync.instance == null)
        {
            return null;
        }

        var from = Centre(player);

        NetProp best = null;
        var bestDist = float.MaxValue;

        foreach (var prop in NetSync.instance.Props)
        {
            if (prop == null)
            {
                continue;
            }

            // Held and non-carryable props are never taken.
            if (!prop.carryable || prop.Held || !prop.PlayerInZone)
            {
                continue;
            }

            if (!Facing(from, prop))
            {
                continue;
            }

            var dist = Vector2.Distance(from,
                (Vector2)prop.transform.position);
            if (dist < bestDist)
            {
                bestDist = dist;
                best = prop;
            }
        }

        return best;
    }

    /// <summary>
    /// Whether the prop is in front of the player rather than behind him.
    ///
    /// The zone is a circle, so without this the whole rim counts as
    /// reach.
    /// </summary>
    static bool Facing (Vector2 from, NetProp prop)
    {
        var look = Look(Movement.player_anim_direction);
        if (look == Vector2.zero)
        {
            // No facing: accept anything in the zone.
            return true;
        }

        // The solid collider's centre is preferred, then the grab zone's centre, then the
        // transform.
        Collider2D point = prop.SolidCollider != null
            ? prop.SolidCollider
            : prop.GrabZone;

        var at = point != null
            ? (Vector2)point.bounds.center
            : (Vector2)prop.transform.position;

        // The test is strictly positive, so a prop level with the player, off to the side, is not
        // in front.
        return Vector2.Dot(look, at - from) > 0f;
    }

    static Vector2 Look (string dir)
    {
        if (dir == "up") return Vector2.up;
        if (dir == "down") return Vector2.down;
        if (dir == "left") return Vector2.left;
        if (dir == "right") return Vector2.right;
        // Any other string gives zero, which turns the facing test off.
        return Vector2.zero;
    }

    /// <summary>The player's middle, from his solid colliders.</summary>
    static Vector2 Centre (GameObject player)
    {
        var colliders = player.GetComponents<Collider2D>();
        // Filled from the first solid collider rather than grown from new Bounds(), which sits at
        // the origin. Falls back to the transform when there is no solid collider.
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
                bounds = col.bounds;
                any = true;
            }
            else
            {
                bounds.Encapsulate(col.bounds);
            }
        }

        return any ? (Vector2)bounds.center : (Vector2)player.transform.position;
    }
}
