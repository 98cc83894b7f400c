using UnityEngine;

/// <summary>
/// Drives an enemy towards whichever player it is locked onto during a fight.
///
/// This script runs on the host alone. Position is what the network carries
/// for enemies, so chasing here reduces to moving towards the player and
/// facing them; the guest sees the result through the synchronised position
/// and direction.
///
/// It gives up and calms down when the target is gone, dead, or further away
/// than <see cref="giveUpDistance"/>.
/// </summary>
public class EnemyChase : MonoBehaviour
{
    [Tooltip("Units per second while chasing.")]
    public float speed = 2.0f;

    [Tooltip("When the straight line into you is blocked, keep whichever single axis is still free so it hugs the wall instead of freezing. Untick for a slime that stops dead the instant anything is in the way.")]
    public bool slideAlongWalls = true;

    [Tooltip("Give up if the target gets this far away. 0 means never give up.")]
    public float giveUpDistance = 0f;

    NetEnemy enemy;
    string targetUid = "";
    Transform target;
    Collider2D body;
    ContactFilter2D solidsOnly;
    readonly RaycastHit2D[] castHits = new RaycastHit2D[8];

    void Awake()
    {
        enemy = GetComponent<NetEnemy>();
        body = GetComponent<Collider2D>();
        solidsOnly = new ContactFilter2D();
        solidsOnly.useTriggers = false;
    }

    void Update()
    {
        // Host only: the body has to move exactly once, which is the host.
        // A guest walking it too would fight the network's own position for it.
        if (NetSync.instance == null || !NetSync.instance.IsHost) return;

        // Asked every frame, not cached: NetEnemy is the thing that decides
        // when a chase is over.
        if (enemy == null || enemy.IsDead || !enemy.IsChasing) return;

        // An empty aggroUid means no target, so the chase ends here instead of looking up a player
        // with no id.
        if (enemy.aggroUid == "")
        {
            Calm();
            return;
        }

        // Re-find the transform only when the uid changes or the cached one
        // has been destroyed (the player left the scene).
        if (targetUid != enemy.aggroUid || target == null)
        {
            targetUid = enemy.aggroUid;
            target = NetSync.instance.FindPlayer(targetUid);
        }

        // Dead, fled, or gone: calm down rather than chase a ghost.
        if (target == null || !NetSync.instance.IsPlayerAlive(targetUid))
        {
            Calm();
            return;
        }

        Vector2 from = transform.position;
        Vector2 to = target.position;

        // Checked before facing or moving, so an enemy that has given up does not turn towards the
        // player on its last frame.
        if (giveUpDistance > 0f && Vector2.Distance(from, to) > giveUpDistance)
        {
            Calm();
            return;
        }

        // Always look like you're coming at them, even while the way is blocked.
        enemy.dir = Facing(to - from);

        // MoveTowards clamps to the target, so the final step never overshoots; at speed 2 and 60
        // fps the step is about 0.033 units.
        Vector2 wanted = Vector2.MoveTowards(from, to, speed * Time.deltaTime) - from;
        Vector2 ok = Allowed(wanted);
        // A zero step skips the position write and the physics sync for this frame.
        if (ok == Vector2.zero) return;

        transform.position = new Vector3(from.x + ok.x, from.y + ok.y, transform.position.z);

        // A Transform write is not seen by the physics world until it is
        // synced, so later overlap tests see this frame's position.
        Physics2D.SyncTransforms();
    }

    /// <summary>
    /// How far this enemy may go along the given step, using its real collider.
    /// Tested one axis at a time first, so a diagonal run into a wall still
    /// covers the ground on whichever axis is free instead of stopping cold.
    /// </summary>
    Vector2 Allowed(Vector2 wanted)
    {
        if (wanted == Vector2.zero || body == null) return wanted;

        // A step along one axis has nothing to split, so it either goes whole or not at all.
        bool single = Mathf.Approximately(wanted.x, 0f) || Mathf.Approximately(wanted.y, 0f);
        if (single) return Blocked(wanted) ? Vector2.zero : wanted;

        Vector2 xOnly = new Vector2(wanted.x, 0f);
        Vector2 yOnly = new Vector2(0f, wanted.y);
        bool canX = !Blocked(xOnly);
        bool canY = !Blocked(yOnly);

        // Both axes can be free while the diagonal corner is blocked, so the full step is tested
        // on its own too.
        if (canX && canY && !Blocked(wanted)) return wanted;
        if (!slideAlongWalls) return Vector2.zero;
        // X is tried first, so when both single axes are free but the diagonal is not, the enemy
        // slides horizontally.
        if (canX) return xOnly;
        if (canY) return yOnly;
        return Vector2.zero;
    }

    /// <summary>
    /// Whether shifting the body by this delta would run it into a wall.
    /// The enemy's own colliders and any player's collider count as nothing here.
    /// </summary>
    bool Blocked(Vector2 delta)
    {
        if (body == null || delta == Vector2.zero) return false;
        Vector2 dir = delta.normalized;

        Bounds b = body.bounds;
        // castHits holds eight results; any hits past that are not seen by the loop below.
        int n = Physics2D.BoxCast(b.center, b.size, 0f, dir, solidsOnly, castHits, delta.magnitude);
        for (int i = 0; i < n; i++)
        {
            Collider2D h = castHits[i].collider;
            if (h == null) continue;
            if (h.transform == transform || h.transform.IsChildOf(transform)) continue;
            if (NetEnemy.IsPlayerCollider(h)) continue;
            // Hits whose normal does not face against the motion are surfaces being moved away
            // from or along, such as a wall already touched, and must not stop the step.
            if (Vector2.Dot(dir, castHits[i].normal) > -0.001f) continue;
            return true;
        }
        return false;
    }

    void Calm()
    {
        // Setting state and clearing aggroUid on NetEnemy is what ends IsChasing, so the Update
        // checks stop this script on later frames.
        enemy.state = "idle";
        enemy.aggroUid = "";
        targetUid = "";
        target = null;
    }

    static string Facing(Vector2 v)
    {
        // Ties go to the vertical axis, so an exact diagonal faces up or down, and a zero vector
        // gives "down".
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
        {
            return v.x > 0f ? "right" : "left";
        }
        return v.y > 0f ? "up" : "down";
    }
}
