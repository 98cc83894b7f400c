using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Another player's avatar, made in code from the sync reply: it eases toward where he was last
/// reported, hands his skin, facing and walk to OtherPlayerSetup, shows his new chat lines as a
/// bubble and in the log, blinks when he is hurt, and rides in front of whoever carries him.
///
/// Sorting is a firm, global convention around the local player, who draws at 4: a character
/// further up the screen than him draws behind at 3, one further down in front at 5. Scenery that
/// must never cover a character keeps below 3.
/// </summary>
public class RemotePlayerV2 : MonoBehaviour
{
    private const float Speed = 8f;
    private const float SnapDistance = 3f;
    private const int LocalOrder = 4;
    private static readonly string[] Layers = { "Skeleton", "Body", "Hairstyle", "Weapon", "Head" };

    public string Uid = "";
    public int Missed;          // replies in a row that did not list him

    private NetPlayer last;
    private Vector2 target;
    private bool seen;
    private OtherPlayerSetup setup;
    private SortingGroup sorting;
    private BoxCollider2D body;
    private ChatBubble bubble;

    public bool Alive { get { return last == null || last.alive == 1; } }
    public bool Held { get { return last != null && !string.IsNullOrEmpty(last.heldBy); } }
    public bool Pvp { get { return last != null && last.pvp == 1; } }
    public int Defense { get { return last == null ? 0 : last.def; } }
    public string Facing { get { return last == null || !Charset.IsDir(last.dir) ? "down" : last.dir; } }
    public string Talking { get { return last == null || last.talk == null ? "" : last.talk; } }

    public static RemotePlayerV2 Make(NetPlayer p)
    {
        GameObject go = new GameObject("Remote " + p.nickname);
        go.transform.position = new Vector3(p.x, p.y, 0f);
        // Distinct orders, as the player's layers have; GroupAlpha hands them out again in its own order.
        for (int i = 0; i < Layers.Length; i++)
        {
            GameObject part = new GameObject(Layers[i]);
            part.transform.SetParent(go.transform, false);
            part.AddComponent<SpriteRenderer>().sortingOrder = i + 1;
        }
        go.AddComponent<SortingGroup>();
        go.AddComponent<GroupAlpha>();
        // A trigger: nobody is boxed in by a friend, and an NPC easing toward the host's report is
        // never stopped by where another screen drew him a moment ago.
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.6f, 0.4f);
        box.isTrigger = true;
        RemotePlayerV2 r = go.AddComponent<RemotePlayerV2>();
        r.Uid = p.uid;
        r.target = new Vector2(p.x, p.y);
        go.AddComponent<OtherPlayerSetup>();
        go.AddComponent<SpriteFlash>();
        return r;
    }

    private void Awake()
    {
        sorting = GetComponent<SortingGroup>();
        body = GetComponent<BoxCollider2D>();
    }

    public void Apply(NetPlayer p)
    {
        if (setup == null) setup = GetComponent<OtherPlayerSetup>();
        Vector2 moved = new Vector2(p.x, p.y) - target;
        target = new Vector2(p.x, p.y);

        setup.uid = p.uid;
        setup.nickname = p.nickname;
        setup.race = p.race;
        setup.skin_head = p.skin_head;
        setup.skin_hairstyle = p.skin_hairstyle;
        setup.skin_body = p.skin_body;
        setup.skin_weapon = p.skin_weapon;
        setup.g_pos_dir = p.dir;
        setup.g_pos_x = p.x;
        setup.g_pos_y = p.y;
        setup.boxed = p.boxed == 1;
        setup.attackFrame = p.attack;
        setup.player_anim_state = p.walk;
        // The walk frames come from the way he went since the last reply; walking into a wall
        // still steps toward his facing.
        if (p.walk == 1 && moved.sqrMagnitude < 0.000001f) moved = NetProp.Facing(p.dir);
        setup.horizontalInput = p.walk == 1 ? Sign(moved.x) : 0f;
        setup.verticalInput = p.walk == 1 ? Sign(moved.y) : 0f;

        // What he said or suffered before we first saw him is not news.
        if (seen && p.chatSeq != last.chatSeq && !string.IsNullOrEmpty(p.chat))
        {
            if (bubble == null) bubble = gameObject.AddComponent<ChatBubble>();
            bubble.Show(p.chat);
            Chat.Add(p.nickname + ": " + p.chat);
        }
        if (seen && p.hurtSeq != last.hurtSeq)
        {
            SpriteFlash flash = GetComponent<SpriteFlash>();
            flash.Refresh();
            flash.Play(p.hurtFor, 4);
        }
        if (!seen) transform.position = new Vector3(p.x, p.y, 0f);
        seen = true;
        last = p;
        Missed = 0;
    }

    private static float Sign(float v)
    {
        if (Mathf.Abs(v) < 0.001f) return 0f;
        return v > 0f ? 1f : -1f;
    }

    /// <summary>The body a swing can reach.</summary>
    public Collider2D Body { get { return body; } }

    private void Update()
    {
        CrateBody crate = GetComponent<CrateBody>();
        Transform carrier = Held ? NetProp.CarrierTransform(last.heldBy) : null;
        if (carrier != null)
        {
            // Held: drawn where his carrier holds things, behind him when he faces up.
            string dir = NetProp.CarrierFacing(last.heldBy);
            transform.position = carrier.position;
            if (crate != null) crate.HoldOffset = NetProp.Carried(Vector2.zero, dir);
            int order = LocalOrder;
            SortingGroup group = carrier.GetComponent<SortingGroup>();
            if (group != null) order = group.sortingOrder;
            sorting.sortingOrder = dir == "up" ? order - 1 : order + 1;
            return;
        }
        if (crate != null) crate.HoldOffset = Vector2.zero;

        Vector2 pos = transform.position;
        Vector2 next = Vector2.Distance(pos, target) > SnapDistance
            ? target : Vector2.MoveTowards(pos, target, Speed * Time.deltaTime);
        transform.position = new Vector3(next.x, next.y, 0f);

        GameObject player = GameObject.Find("/Player");
        if (player != null) sorting.sortingOrder = next.y > player.transform.position.y ? 3 : 5;
    }
}
