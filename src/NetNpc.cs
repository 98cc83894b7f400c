/*
 * Drives one networked NPC. On the host it wanders in one-unit steps around a home point, never
 * choosing a step that ends beyond the leash radius from home, and rests between steps. On a
 * client it glides toward the position the host last reported and snaps there when it falls too
 * far behind. Apply takes state in and Report sends position and facing out. Each frame Update
 * moves the NPC, picks its facing, animates, sorts it against the player and toggles collision
 * with the player when the alive flag changes. A static registry and the static talking field let
 * TryUse open dialog with one NPC at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class NetNpc : MonoBehaviour
{
    /// <summary>
    /// Each rest between wander steps is drawn at random between RestMin and RestMax seconds.
    /// </summary>
    private const float RestMin = 2.5f;
    private const float RestMax = 6f;
    private const float StepDistance = 1f;
    private const float Speed = 1.4f;
    /// <summary>
    /// Distance under which Wander treats the target as reached.
    /// </summary>
    private const float Close = 0.05f;
    /// <summary>
    /// Seconds without movement before the standing frame replaces the walk cycle.
    /// </summary>
    private const float WalkHold = 0.2f;
    /// <summary>
    /// On a client, a gap larger than this makes Follow teleport instead of walk; a reported
    /// position 2 units away snaps at once.
    /// </summary>
    private const float SnapDistance = 1.5f;

    private Vector2 home;
    private Vector2 target;
    private Vector2 remote;      // a client's only: where the host said
    private float restUntil;
    private bool placed;
    /// <summary>
    /// Shared by every instance: the NPC currently spoken to, cleared by that NPC's own Update once
    /// Dialog closes.
    /// </summary>
    private static NetNpc talking;
    private bool ghosting;
    private SpriteRenderer body;
    private Sprite[] frames;
    private int step;
    private float stepAt;

    public string id = "";
    public string npcName = "";
    public float leash = 4f;
    public string homeDir = "down";
    public string[] lines = new string[0];
    private float lastMoved = -999f;
    private string facing = "down";
    /// <summary>
    /// Starts at -1 so the first Apply with any sheet number loads frames.
    /// </summary>
    private int sprite = -1;

    /// <summary>
    /// Enabled NPCs, kept by OnEnable and OnDisable, searched by TryUse.
    /// </summary>
    private static readonly List<NetNpc> all = new List<NetNpc>();

    public static string TalkingId
    {
        get
        {
            // Empty whenever no dialog is open, even before Update has cleared talking.
            if (talking != null && Dialog.Open) return talking.id;
            return "";
        }
    }

    private void OnEnable() { all.Add(this); }
    private void OnDisable() { all.Remove(this); }

    private void Awake()
    {
        // A kinematic body that never sleeps is what Blocked sweeps with rb.Cast.
        Rigidbody2D r = GetComponent<Rigidbody2D>();
        if (r == null) r = gameObject.AddComponent<Rigidbody2D>();
        r.bodyType = RigidbodyType2D.Kinematic;
        r.sleepMode = RigidbodySleepMode2D.NeverSleep;
        rb = r;
        // The cast filter counts solid colliders on every layer and skips triggers.
        solidOnly.useTriggers = false;
        solidOnly.useLayerMask = false;

        // Sort writes its order into this SortingGroup.
        if (GetComponent<SortingGroup>() == null) gameObject.AddComponent<SortingGroup>();

        body = GetComponentInChildren<SpriteRenderer>();
        if (body == null)
        {
            GameObject child = new GameObject("Body");
            child.transform.SetParent(transform, false);
            body = child.AddComponent<SpriteRenderer>();
        }
    }

    /// <summary>
    /// The sprite sheet is reloaded only when the sheet number changes, and name and dialog are
    /// taken only when full is 1, with dialog split on '|' into lines. The first call places the
    /// NPC at the reported spot and sets target there, so the host starts by resting.
    /// </summary>
    public void Apply(NetNpcState s, bool amHost)
    {
        id = s.id;
        leash = s.leash;
        home = new Vector2(s.homeX, s.homeY);
        if (Charset.IsDir(s.homeDir)) homeDir = s.homeDir;
        if (sprite != s.sprite)
        {
            sprite = s.sprite;
            frames = Resources.LoadAll<Sprite>("Charsets/npc/" + sprite);
            if (frames == null || frames.Length == 0)
                Debug.LogWarning("[NetNpc] " + s.id + " wants Charsets/npc/" + sprite + " and there is no such sheet - 1 to 100 exist.");
        }

        if (s.full == 1)
        {
            npcName = s.name;
            lines = string.IsNullOrEmpty(s.dialog) ? new string[0] : s.dialog.Split('|');
        }

        remote = new Vector2(s.x, s.y);

        if (!placed)
        {
            placed = true;
            transform.position = new Vector3(s.x, s.y, 0f);
            target = remote;
            restUntil = Time.time + Random.Range(RestMin, RestMax);
        }

        // A client takes the reported direction only once it has caught up; while moving, facing
        // comes from its own motion.
        if (!amHost && Vector2.Distance(transform.position, remote) < 0.001f) facing = s.dir;
    }

    /// <summary>
    /// Carries only id, position and facing; the other state fields are left unset.
    /// </summary>
    public NetNpcState Report()
    {
        NetNpcState s = new NetNpcState();
        s.id = id;
        s.x = transform.position.x;
        s.y = transform.position.y;
        s.dir = facing;
        return s;
    }

    private void Update()
    {
        bool amHost = NetSync.instance != null && NetSync.instance.IsHost;

        if (talking == this && !Dialog.Open)
        {
            talking = null;
            // The host pins target to where the NPC stands so it does not walk on to an older
            // goal.
            if (amHost) target = transform.position;
        }

        // Only the host holds an NPC still; clients keep following the reported position.
        bool hold = amHost && ((talking == this && Dialog.Open)
            || (NetSync.instance != null && NetSync.instance.BusyNpc(id)));

        Vector2 from = transform.position;
        if (!hold)
        {
            if (amHost) Wander(); else Follow();
        }
        // Displacement made this frame, used for facing and for lastMoved.
        Vector2 step = (Vector2)transform.position - from;

        if (talking == this && Dialog.Open)
        {
            GameObject player = GameObject.Find("/Player");
            if (player != null) Face((Vector2)player.transform.position - (Vector2)transform.position);
        }
        else if (leash <= 0f)
        {
            facing = homeDir;
        }
        else
        {
            Face(step);
        }
        if (step.sqrMagnitude > 0.0000001f) lastMoved = Time.time;
        Animate();
        Sort();
        Ghost();
    }

    private void Ghost()
    {
        // Acts only when the alive flag differs from what was last applied; ghosting is updated
        // after the player is found, so the change is retried until a player exists.
        if (ghosting == !Globals.alive) return;
        GameObject player = GameObject.Find("/Player");
        if (player == null) return;
        ghosting = !Globals.alive;

        foreach (Collider2D mine in GetComponentsInChildren<Collider2D>())
        {
            if (mine == null || mine.isTrigger) continue;
            foreach (Collider2D theirs in player.GetComponents<Collider2D>())
                if (theirs != null && !theirs.isTrigger) Physics2D.IgnoreCollision(mine, theirs, ghosting);
        }
    }

    /// <summary>
    /// Walks toward target and, if the next move is blocked, abandons it by making the current
    /// position the target. At the target it waits until restUntil, then picks a random direction.
    /// With home (0,0), leash 4 and position (4,0), choosing right gives (5,0), 5 units out, so the
    /// goal flips to (3,0).
    /// </summary>
    private void Wander()
    {
        Vector2 pos = transform.position;

        if (Vector2.Distance(pos, target) > Close)
        {
            Vector2 next = Vector2.MoveTowards(pos, target, Speed * Time.deltaTime);
            if (Blocked(next - pos))
            {
                target = pos;
                return;
            }
            transform.position = new Vector3(next.x, next.y, 0f);
            return;
        }

        if (Time.time < restUntil) return;
        // The rest is rerolled before the leash check, so a stationary NPC keeps rolling rests
        // without moving.
        restUntil = Time.time + Random.Range(RestMin, RestMax);

        if (leash <= 0f) return;

        Vector2[] steps = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        Vector2 step = steps[Random.Range(0, steps.Length)];

        Vector2 now = transform.position;
        Vector2 goal = now + step * StepDistance;
        if (Vector2.Distance(goal, home) > leash) goal = now - step * StepDistance;

        target = goal;
    }

    private void Follow()
    {
        Vector2 pos = transform.position;
        float gap = Vector2.Distance(pos, remote);
        if (gap < 0.001f) return;

        if (gap > SnapDistance)
        {
            transform.position = new Vector3(remote.x, remote.y, 0f);
            return;
        }
        Vector2 next = Vector2.MoveTowards(pos, remote, Speed * Time.deltaTime);
        // A blocked client stays put and retries next frame, since remote is unchanged.
        if (Blocked(next - pos)) return;
        transform.position = new Vector3(next.x, next.y, 0f);
    }

    /// <summary>
    /// At most four hits per cast are examined.
    /// </summary>
    private readonly RaycastHit2D[] hits = new RaycastHit2D[4];
    private ContactFilter2D solidOnly;
    private Rigidbody2D rb;

    private bool Blocked(Vector2 move)
    {
        // Without a body, or for a near-zero move, nothing counts as blocking.
        if (rb == null || move.sqrMagnitude < 0.000001f) return false;
        Vector2 direction = move.normalized;
        // Sweeps every collider on the body along the move for its full length.
        int n = rb.Cast(direction, solidOnly, hits, move.magnitude);
        for (int i = 0; i < n; i++)
        {
            // only a face turned towards the direction being walked is in it
            if (Vector2.Dot(direction, hits[i].normal) < 0f) return true;
        }
        return false;
    }

    private void Face(Vector2 move)
    {
        if (move.sqrMagnitude < 0.000001f) return;
        facing = Toward(move);
    }

    private static string Toward(Vector2 v)
    {
        // Ties go vertical: (1,1) gives "up", (1,-1) gives "down".
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) return v.x > 0f ? "right" : "left";
        return v.y > 0f ? "up" : "down";
    }

    private void Animate()
    {
        if (body == null) return;

        if (!Globals.alive)
        {
            body.enabled = false;
            return;
        }
        if (!body.enabled) body.enabled = true;

        if (frames == null || frames.Length == 0) return;

        // Idle for WalkHold seconds shows frame 1, the standing pose.
        if (Time.time - lastMoved >= WalkHold)
        {
            body.sprite = Frame(1);
            return;
        }

        // While walking, the frame advances every 0.18 seconds through 0, 1, 2.
        if (Time.time - stepAt > 0.18f)
        {
            stepAt = Time.time;
            step = (step + 1) % 3;
        }
        body.sprite = Frame(step);
    }

    private Sprite Frame(int which)
    {
        int part = Charset.Part(facing, Mathf.Clamp(which, 0, 2));
        // An index outside the sheet falls back to the first frame.
        return part < 0 || part >= frames.Length ? frames[0] : frames[part];
    }

    private void Sort()
    {
        SortingGroup group = GetComponent<SortingGroup>();
        if (group == null) return;
        GameObject player = GameObject.Find("/Player");
        if (player == null) return;
        // An NPC above the player draws at 3, behind; at or below, at 5, in front.
        group.sortingOrder = transform.position.y > player.transform.position.y ? 3 : 5;
    }

    private float inZoneAt = -1f;
    /// <summary>
    /// True for 0.15 seconds after the last stay event, so leaving the trigger expires within that
    /// window.
    /// </summary>
    public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Only solid colliders that belong to something with Movement count as the player.
        if (other == null || other.isTrigger || other.GetComponentInParent<Movement>() == null) return;
        inZoneAt = Time.time;
    }

    /// <summary>
    /// Returns false if dialog is already open. Otherwise picks the first registered NPC that has
    /// lines, has the player in its zone and lies in the direction the player faces from the
    /// player's feet. It marks that NPC as talking, stops it, turns it toward the player and shows
    /// its lines.
    /// </summary>
    public static bool TryUse()
    {
        if (Dialog.Open) return false;

        GameObject player = GameObject.Find("/Player");
        if (player == null) return false;
        Vector2 feet = Feet(player);

        string dir = Movement.player_anim_direction;
        NetNpc to = null;
        foreach (NetNpc npc in all)
        {
            if (npc == null || npc.lines.Length == 0 || !npc.PlayerInZone) continue;
            if (Toward(npc.Middle() - feet) != dir) continue;

            to = npc;
            break;
        }
        if (to == null) return false;

        talking = to;
        to.target = to.transform.position;   // held still while spoken to
        to.Face(feet - to.Middle());
        Dialog.Show(to.lines);
        return true;
    }

    /// <summary>
    /// Centre of the first solid collider found, or the transform position when there is none.
    /// </summary>
    public Vector2 Middle()
    {
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
        {
            if (c == null || c.isTrigger) continue;
            return c.bounds.center;
        }
        return transform.position;
    }

    /// <summary>
    /// Centre of the combined bounds of the solid colliders on the player root object.
    /// </summary>
    private static Vector2 Feet(GameObject player)
    {
        Bounds bounds = default(Bounds);
        bool found = false;
        foreach (Collider2D c in player.GetComponents<Collider2D>())
        {
            if (c == null || c.isTrigger) continue;
            if (!found)
            {
                bounds = c.bounds;
                found = true;
            }
            else
            {
                bounds.Encapsulate(c.bounds);
            }
        }
        if (!found) return player.transform.position;
        return bounds.center;
    }
}
