using System;
using UnityEngine;

/// <summary>
/// An enemy shared by everyone on the map. The server keeps its hp, its death and respawn, and who
/// it is angry with; the host moves it (EnemyChase) and reports where it is, the others ease it
/// toward those reports. Dead, it is hidden until the server brings it back.
/// </summary>
public class NetEnemy : MonoBehaviour
{
    /// <summary>The enemy as the sync reply carries it, and as the host reports it back.</summary>
    [Serializable]
    public class State
    {
        public string id = "";
        public string sheet = "Slime";  // Charsets/enemies/<sheet>
        public float x;
        public float y;
        public string dir = "down";
        public string state = "idle";   // idle, chase or dead
        public string aggro = "";
        public int seq;                 // moves each time the server changes state or aggro
        public int hp;
        public int maxHp;
        public int atk;
        public int def;
        public int exp;
    }

    private const float Speed = 2f;
    private const float SnapDistance = 1.5f;

    public string id = "";
    public int atk;
    public int def;
    public int hp;
    public int exp;
    public string state = "idle";
    public string dir = "down";
    public string aggroUid = "";
    public int seq = -1;

    private Vector2 remote;
    private bool shown = true;

    public bool IsDead { get { return state == "dead"; } }
    public bool IsChasing { get { return state == "chase"; } }

    /// <summary>A player's body: this client's solid one, or another player's.</summary>
    public static bool IsPlayerCollider(Collider2D c)
    {
        if (c == null) return false;
        RemotePlayerV2 remote = c.GetComponentInParent<RemotePlayerV2>();
        if (remote != null) return c == remote.Body;
        return !c.isTrigger && c.GetComponentInParent<Movement>() != null;
    }

    public static NetEnemy Make(State s)
    {
        GameObject go = new GameObject("Enemy " + s.id);
        go.transform.position = new Vector3(s.x, s.y, 0f);
        // A trigger: players walk into it, and touching it while it chases is what hurts.
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.7f, 0.5f);
        box.isTrigger = true;
        GameObject body = new GameObject("Sprite");
        body.transform.SetParent(go.transform, false);
        body.AddComponent<SpriteRenderer>();
        NetEnemy e = go.AddComponent<NetEnemy>();
        go.AddComponent<EnemyChase>();
        go.AddComponent<EnemySprite>().spriteSet = s.sheet;
        go.AddComponent<SpriteFlash>();
        e.remote = new Vector2(s.x, s.y);
        return e;
    }

    public void Apply(State s, bool amHost)
    {
        id = s.id;
        atk = s.atk;
        def = s.def;
        exp = s.exp;
        remote = new Vector2(s.x, s.y);
        bool wasDead = IsDead;
        // The server's state is taken only when it has moved on, so the host's own calming down
        // stands until the server has it.
        if (s.seq != seq)
        {
            seq = s.seq;
            state = s.state;
            aggroUid = s.aggro == null ? "" : s.aggro;
            hp = s.hp;
            // Back from the dead, it starts again where the server put it.
            if (wasDead && !IsDead) transform.position = new Vector3(s.x, s.y, 0f);
            if (!wasDead && IsDead) Puff();
        }
        if (!amHost) dir = s.dir;
    }

    public State Report()
    {
        State s = new State();
        s.id = id;
        s.x = transform.position.x;
        s.y = transform.position.y;
        s.dir = dir;
        s.state = state;
        s.aggro = aggroUid;
        s.seq = seq;
        return s;
    }

    /// <summary>
    /// This client's hit, shown before the server has it: it turns on the attacker, and a blow
    /// that takes the last hp kills it.
    /// </summary>
    /// <returns>True when this blow killed it</returns>
    public bool Hurt(int damage, string attacker)
    {
        if (IsDead) return false;
        hp -= damage;
        SpriteFlash flash = GetComponent<SpriteFlash>();
        if (flash != null) flash.Play(0.3f, 2);
        if (hp > 0)
        {
            state = "chase";
            aggroUid = attacker;
            return false;
        }
        state = "dead";
        aggroUid = "";
        Puff();
        return true;
    }

    private void Puff()
    {
        DeathPuff.Play(transform.position, 0f, 0f);
    }

    private void Update()
    {
        if (shown == IsDead)
        {
            shown = !IsDead;
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true)) r.enabled = shown;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true)) c.enabled = shown;
        }
        // The host's EnemyChase moves it; everyone else follows the host's reports.
        if (IsDead || NetSync.instance == null || NetSync.instance.IsHost) return;
        Vector2 pos = transform.position;
        if (Vector2.Distance(pos, remote) > SnapDistance)
        {
            transform.position = new Vector3(remote.x, remote.y, 0f);
            return;
        }
        Vector2 next = Vector2.MoveTowards(pos, remote, Speed * 1.5f * Time.deltaTime);
        transform.position = new Vector3(next.x, next.y, 0f);
    }
}
