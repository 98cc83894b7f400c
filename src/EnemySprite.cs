using UnityEngine;

/// <summary>
/// Gives a free-roaming enemy a walking animation, drawn from a sliced charset
/// sheet (Resources/Charsets/enemies/&lt;spriteSet&gt;) with the frame for each
/// direction and step picked through Charset.Part.
///
/// The direction comes off the enemy's own <see cref="NetEnemy.dir"/>. The walk
/// cycle advances while the enemy is chasing or has actually moved, and is
/// briefly held across the gaps between network updates, because positions
/// arrive at a fixed rate and a step that lands between two of them would
/// otherwise stutter the animation.
///
/// Also does the depth sorting for the sprite against the player, so an enemy
/// in front of the player covers them and one behind is covered.
/// </summary>
public class EnemySprite : MonoBehaviour
{
    [Tooltip("Sheet name under Resources/Charsets/enemies/ - \"Slime\" loads Charsets/enemies/Slime.")]
    public string spriteSet = "Slime";

    [Tooltip("Leave empty to use the SpriteRenderer on this object or the first child.")]
    public SpriteRenderer target;

    [Tooltip("Seconds per step of the walk cycle.")]
    public float stepTime = 0.18f;

    [Header("Depth sorting")]
    [Tooltip("Order used when the enemy is ABOVE the player, so you walk in front of it.")]
    public int orderBehindPlayer = 3;

    [Tooltip("Order used when the enemy is BELOW the player, so it covers you.")]
    public int orderInFrontOfPlayer = 5;

    [Tooltip("How far apart in Y before the order flips. Same 0.5 the props use in AdjustLayerOrder, so enemies and scenery agree with each other.")]
    public float sortThreshold = 0.5f;

    [Tooltip("Where this enemy's feet are, in PIXELS up from the bottom of the sprite. Only used for depth sorting. Set it here instead of editing pivots - the real pivot can stay wherever the Sprite Editor put it.")]
    public float feetPixelsFromBottom = 6f;

    Sprite[] frames;
    NetEnemy enemy;
    Vector3 lastPos;
    float lastMoved = -999f;
    float walkTimer;
    Transform player;

    [Tooltip("Seconds the walk keeps drawing after the last movement, to bridge the gap between two network updates. A small multiple of the 0.06s send interval.")]
    public float walkHold = 0.12f;

    // Walk cycle steps; 1 is also the standing frame.
    static readonly int[] WalkCycle = { 0, 1, 2, 1 };

    void Start()
    {
        enemy = GetComponent<NetEnemy>();
        if (target == null) target = GetComponentInChildren<SpriteRenderer>();

        frames = Resources.LoadAll<Sprite>("Charsets/enemies/" + spriteSet);
        // Twelve is the fewest sprites Charset.Part can index; a short sheet only logs here and
        // Update then draws nothing.
        if (frames == null || frames.Length < 12)
        {
            Debug.LogError("[EnemySprite] Resources/Charsets/enemies/" + spriteSet
                + " needs 12 sliced sprites, found " + (frames == null ? 0 : frames.Length), this);
        }
        lastPos = transform.position;
    }

    void Update()
    {
        if (frames == null || frames.Length < 12 || target == null) return;

        // A tiny threshold so float noise from network smoothing does not count as movement.
        bool moved = (transform.position - lastPos).sqrMagnitude > 0.000001f;
        if (moved) lastMoved = Time.time;
        lastPos = transform.position;

        // On the host a chasing enemy is one that moves; on a guest the
        // movement arrives as network snapshots and `moved`/`lastMoved`
        // describe what the body did.
        bool chasing = enemy != null && enemy.IsChasing;

        // The walk keeps cycling for walkHold after the last move, so at 0.06s updates a 0.12s
        // hold covers one missed snapshot.
        bool stepping = chasing || (Time.time - lastMoved) < walkHold;
        if (moved || chasing) walkTimer += Time.deltaTime;
        else if (!stepping) walkTimer = 0f;

        // With stepTime 0.18, a walkTimer of 0.4 gives index 2, frame 2; when not stepping the
        // standing frame 1 is shown.
        int step = stepping ? WalkCycle[(int)(walkTimer / stepTime) % WalkCycle.Length] : Charset.Stand;

        string dir = enemy != null ? enemy.dir : "down";
        target.sprite = frames[Charset.Part(dir, step)];

        UpdateSorting();
    }

    void UpdateSorting()
    {
        if (player == null)
        {
            // The leading slash finds only a root object named Player; while none exists, sorting
            // is skipped and the last order stays.
            GameObject p = GameObject.Find("/Player");
            if (p == null) return;
            player = p.transform;
        }

        // The threshold makes the order flip only once the feet are clearly below the player, so
        // standing at nearly the same height leaves the enemy behind.
        bool below = FeetY() < player.position.y - sortThreshold;
        target.sortingOrder = below ? orderInFrontOfPlayer : orderBehindPlayer;
    }

    // Feet line in world units, from the sprite's own pivot, so it follows the
    // current frame.
    float FeetY()
    {
        Sprite s = target.sprite;
        if (s == null) return transform.position.y;
        // The pivot is measured in pixels from the sprite's bottom edge; with pivot y 16, feet 6
        // and 32 ppu the feet sit 0.3125 units below the position.
        return transform.position.y + (feetPixelsFromBottom - s.pivot.y) / s.pixelsPerUnit;
    }

}
